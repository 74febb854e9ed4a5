using System;
using System.IO;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;

/// <summary>
/// An online user as the game server describes them: id, name, standing and what they do.
/// </summary>
internal class LobbyMatchData : ICloneable
{
    internal int UserId;
    internal string Name = string.Empty;
    internal long Score;
    internal int Rank;
    internal float Accuracy;
    internal int PlayCount;
    internal string location = string.Empty;
    internal bool friend;
    internal double TomStars;
    internal PlayModes PlayMode;
    internal Permissions Permissions;
    internal bStatus Status;
    internal string StatusText = string.Empty;
    internal DateTime LastSeen;

    internal LobbyMatchData(int userId)
    {
        UserId = userId;
    }

    internal LobbyMatchData(int userId, string name) : this(userId)
    {
        Name = name;
    }

    internal string GetDisplayName() => string.IsNullOrEmpty(Name) ? UserId.ToString() : Name;

    internal string GetUsername() => Name;

    public object Clone() => MemberwiseClone();

    internal DownloadSprite Avatar;
    internal int AvatarSize;

    /// <summary>
    /// Takes the sprite that shows this user's avatar at the given size.
    /// </summary>
    internal void SetAvatar(DownloadSprite avatar, int size)
    {
        Avatar = avatar;
        AvatarSize = size;
    }

    internal void ReadPresence(bUserPresence presence, DateTime lastSeen)
    {
        Name = presence.username;
        location = presence.location;
        Permissions = presence.permissions;
        PlayMode = presence.playMode;
        Rank = presence.rank;
        Score = presence.score;
        Accuracy = presence.accuracy;
        PlayCount = presence.playCount;
        Status = presence.status;
        StatusText = presence.statusText;
        LastSeen = lastSeen;
    }

    /// <summary>
    /// Folder of downloaded online images (avatars, previews), made when first asked for.
    /// </summary>
    internal static string GetCacheDirectory()
    {
        string folder = ConfigBindings.CacheFolder?.Value;
        if (string.IsNullOrEmpty(folder))
            folder = Path.Combine(fenvivik_common.Helpers.ConfigManagerCompact.BaseDirectory ?? string.Empty, @"Data");
        Directory.CreateDirectory(folder);
        return folder;
    }
}
