internal enum RoomState
{
    /// <summary>
    /// Room states with implicit values 0 to 4 in declaration order.
    /// </summary>
    Initialising,
    Idle,
    WaitingForClients,
    Playing,
    Ranking
}
