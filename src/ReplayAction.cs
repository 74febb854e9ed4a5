/// <summary>
/// What a spectated frame reports besides input: a new song, a skip, the end, a fail, a pause.
/// </summary>
internal enum ReplayAction
{
    Standard,
    NewSong,
    Skip,
    Completion,
    Fail,
    Pause,
    Unpause,
    SongSelect
}
