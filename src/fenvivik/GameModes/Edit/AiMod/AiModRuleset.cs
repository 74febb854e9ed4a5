/*
 * Rulesets gather findings into one shared list: Run clears it, lets the subclass's rules add
 * entries through Report, and returns that same list.
 */
using System.Collections.Generic;
using fenvivik.GameplayElements;
using fenvivik.GameplayElements.Beatmaps;

namespace fenvivik.GameModes.Edit.AiMod
{
    /// <summary>
    /// One group of checks; each run starts from an empty report list.
    /// </summary>
    public abstract class AiModRuleset
    {
        internal readonly List<AiReport> Reports = new List<AiReport>();

        public abstract AiModType Type { get; }

        protected abstract void RunAllRules(HitObjectManagerBase hitObjectManager);

        internal List<AiReport> Run(HitObjectManagerBase hitObjectManager)
        {
            // The list object is reused, so a list returned by an earlier Run is emptied here.
            Reports.Clear();
            RunAllRules(hitObjectManager);
            return Reports;
        }

        internal Beatmap GetBeatmap() => BeatmapManager.GetCurrent();

        /// <summary>
        /// Each report carries this ruleset's Type.
        /// </summary>
        protected void Report(int time, Severity severity, string message, BeenCorrectedDelegate corrected = null)
        {
            Reports.Add(new AiReport(Type, time, severity, message, corrected));
        }
    }
}
