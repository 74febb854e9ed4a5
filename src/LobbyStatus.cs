/// <summary>
/// Where the user is in multiplayer: not in it, setting up a match, or playing one.
/// </summary>
internal enum LobbyStatus
{
    Hidden,
    Setup,
    Playing
}
