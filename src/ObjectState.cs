/// <summary>
/// Where a mania note is in its life: waiting, being held, or judged.
/// </summary>
internal enum ObjectState
{
    Waiting,
    Active,
    Held,
    Released,
    Finished
}
