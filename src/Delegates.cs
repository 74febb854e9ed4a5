/// <summary>
/// Shared callback signatures for value changes, plain callbacks, sender notifications, downloads
/// and presence packets.
/// </summary>
internal delegate void ValueChangedHandler(double value);
internal delegate void Callback();
internal delegate void ObjectCallback(object sender);
internal delegate void ObjectFlagCallback(object sender, bool flag);
internal delegate void BeatmapCallback(FileDownloader downloader);
internal delegate void ItemCallback(UserPresencePacket packet);
