/// <summary>
/// Four states numbered zero to three, with Waiting as the default value.
/// </summary>
internal enum SpinnerState
{
    Waiting,
    Spinning,
    Cleared,
    Finished
}
