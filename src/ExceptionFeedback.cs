using System;
using Newtonsoft.Json;

/// <summary>
/// An error report: the exception's type and text, when it happened, and a note on where.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
internal class ExceptionFeedback
{
    [JsonProperty]
    public string Feedback;

    [JsonProperty]
    public string Type;

    [JsonProperty]
    public string Exception;

    [JsonProperty]
    public DateTime Time = DateTime.UtcNow;

    internal ExceptionFeedback()
    {
    }

    internal ExceptionFeedback(Exception e)
    {
        Type = e?.GetType().FullName;
        Exception = e?.ToString();
    }
}
