namespace fenvivik.GameModes.Edit.AiMod
{
    /// <summary>
    /// A fault found by a ruleset, at a time in the beatmap (-1 when it has none).
    /// </summary>
    public class AiReport
    {
        public readonly AiModType Type;
        public readonly int Time;
        public readonly Severity Severity;
        public readonly string Message;
        public readonly BeenCorrectedDelegate Corrected;

        public AiReport(AiModType type, int time, Severity severity, string message, BeenCorrectedDelegate corrected)
        {
            Type = type;
            Time = time;
            Severity = severity;
            Message = message;
            Corrected = corrected;
        }

        public override string ToString()
        {
            return (Time < 0 ? string.Empty : string.Format(@"{0:00}:{1:00}:{2:000} ", Time / 60000, Time / 1000 % 60, Time % 1000)) + Severity + @": " + Message;
        }
    }
}
