/// <summary>
/// Playback state of an audio channel: stopped, playing or paused.
/// </summary>
internal enum AudioStatus
{
    Stopped,
    Playing,
    Paused
}
