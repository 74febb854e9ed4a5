/// <summary>
/// What the keyboard is for at the moment: nothing special, play, or the chat box.
/// </summary>
internal enum ControlMode
{
    None,
    Playing,
    Chat
}
