/// <summary>
/// Banner style NotificationHub.Show hands to ErrorNotice; Normal is its default.
/// </summary>
internal enum NotificationStyle
{
    Normal,
    Highlight,
    Error
}
