// Game-server stand-in: the session packets that BanchoSession POSTs to the server's root, with the logins, statuses,
// chat channels and multiplayer matches kept in memory from what the clients send. A POST without a "token" header
// must hold a login (name, protocol version, status); its reply carries the user id and the session token. Every
// later POST carries packets (ushort kind, int length, payload) and is answered with the packets queued for that user.
// An unknown token gets 403, so the client logs in again; a user silent for 60 s is dropped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

internal static class GameServer
{
    // Packet kinds, as numbered by the client's RequestType.
    const ushort Login = 1, Logout = 2, SendStatus = 3, UserPresenceRequest = 5, SendMessage = 10, ChannelJoin = 11, ChannelLeave = 12,
        LobbyJoin = 20, LobbyPart = 21, MatchCreate = 22, MatchJoin = 23, MatchPart = 24, MatchChangeSlot = 25, MatchReady = 26,
        MatchNotReady = 27, MatchLock = 28, MatchChangeSettings = 29, MatchStart = 30, MatchScoreUpdate = 31, MatchComplete = 32,
        MatchChangeMods = 33, MatchLoadComplete = 34, MatchNoBeatmap = 35, MatchHasBeatmap = 36, MatchSkipRequest = 37,
        MatchChangeTeam = 38, MatchFailed = 39;
    const ushort LoginReply = 100, Permissions = 101, UserPresence = 102, UserQuit = 103, ServerMessage = 110, ChannelJoinSuccess = 111,
        ChannelAvailable = 112, ChannelRevoked = 113, MatchNew = 120, MatchUpdate = 121, MatchDisband = 122, MatchJoinSuccess = 123,
        MatchJoinFail = 124, MatchStarted = 125, MatchScore = 126, MatchAllPlayersLoaded = 127, MatchPlayerFailed = 128,
        MatchCompleted = 129, MatchSkip = 130;
    // Slot states (the client's SlotStatus flags) and teams.
    const byte Open = 1, Locked = 2, NotReady = 4, Ready = 8, NoMap = 16, Playing = 32, HasPlayer = 60;
    const byte Neutral = 0, Blue = 1, Red = 2;
    const int Slots = 8, FreeMod = 1;
    // The channel a match's players talk in; each match has its own members.
    internal const string MatchChannel = "#multiplayer";

    class User
    {
        public int Id;
        public string Name, Token;
        public byte Status;
        public DateTime LastSeen = DateTime.UtcNow;
        public bool InLobby;
        public Match Match;
        public readonly MemoryStream Outgoing = new MemoryStream();
    }

    class Match
    {
        public int Id, Mods, BeatmapId, HostId, Seed;
        public bool InProgress;
        public byte Type, Scoring, TeamType, Mode, Special;
        public string Name, Password, BeatmapName, Checksum;
        public int[] SlotId = new int[Slots], SlotMods = new int[Slots];
        public byte[] Status = new byte[Slots], Team = new byte[Slots];
        public bool[] Loaded = new bool[Slots], Completed = new bool[Slots], Skipped = new bool[Slots];

        public bool TeamMode => TeamType == 2 || TeamType == 3;
        public int SlotOf(int userId) => Array.IndexOf(SlotId, userId);
    }

    static readonly Dictionary<string, User> byToken = new Dictionary<string, User>();
    static readonly Dictionary<string, HashSet<User>> channels = new Dictionary<string, HashSet<User>>();
    static readonly List<Match> matches = new List<Match>();
    static int nextUserId = 2, nextMatchId = 1;
    // Names the server knows as tournament managers: their login grants the tournament bit (32) besides the normal one (1).
    internal static HashSet<string> TournamentManagers = new HashSet<string>();
    static readonly object sync = new object();

    internal static void Handle(HttpListenerContext context)
    {
        byte[] body;
        using (MemoryStream read = new MemoryStream())
        {
            context.Request.InputStream.CopyTo(read);
            body = read.ToArray();
        }
        byte[] reply;
        lock (sync)
        {
            dropSilentUsers();
            string token = context.Request.Headers["token"];
            User user;
            if (token == null)
                user = login(body);
            else if (!byToken.TryGetValue(token, out user))
            {
                context.Response.StatusCode = 403;
                return;
            }
            else
            {
                user.LastSeen = DateTime.UtcNow;
                BinaryReader reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
                while (reader.BaseStream.Position + 6 <= body.Length)
                {
                    ushort type = reader.ReadUInt16();
                    byte[] payload = reader.ReadBytes(reader.ReadInt32());
                    handle(user, type, payload, new BinaryReader(new MemoryStream(payload), Encoding.UTF8));
                }
            }
            reply = user.Outgoing.ToArray();
            user.Outgoing.SetLength(0);
        }
        context.Response.ContentType = "application/octet-stream";
        context.Response.ContentLength64 = reply.Length;
        context.Response.OutputStream.Write(reply, 0, reply.Length);
    }

    static User login(byte[] body)
    {
        BinaryReader reader = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
        User user = new User();
        if (body.Length < 6 || reader.ReadUInt16() != Login)
            return user;
        reader.ReadInt32();
        string name = readString(reader);
        int protocol = reader.ReadInt32();
        user.Status = reader.ReadByte();
        if (string.IsNullOrEmpty(name))
        {
            Send(user, LoginReply, w => w.Write(-1));
            return user;
        }
        // The same name logging in again ends its old session.
        User old = byToken.Values.FirstOrDefault(u => u.Name == name);
        if (old != null)
            remove(old);
        user.Id = nextUserId++;
        user.Name = name;
        user.Token = Guid.NewGuid().ToString("N");
        byToken[user.Token] = user;
        Log("login " + name + " (id " + user.Id + ", protocol " + protocol + ")");
        Send(user, LoginReply, w => { w.Write(user.Id); writeString(w, user.Token); });
        Send(user, Permissions, w => w.Write(TournamentManagers.Contains(name) ? 1 | 32 : 1));
        foreach (KeyValuePair<string, HashSet<User>> channel in channels)
            if (channel.Key != MatchChannel)
                Send(user, ChannelAvailable, w => { writeString(w, channel.Key); writeString(w, string.Empty); w.Write((short)channel.Value.Count); });
        foreach (User other in byToken.Values)
            sendPresence(other, user);
        return user;
    }

    static void handle(User user, ushort type, byte[] payload, BinaryReader r)
    {
        Match match = user.Match;
        int slot = match?.SlotOf(user.Id) ?? -1;
        switch (type)
        {
            case Logout:
                remove(user);
                break;
            case SendStatus:
                user.Status = (byte)r.ReadInt32();
                foreach (User other in byToken.Values)
                    sendPresence(other, user);
                break;
            case UserPresenceRequest:
                int id = r.ReadInt32();
                foreach (User other in byToken.Values.Where(u => id == 0 || u.Id == id).ToList())
                    sendPresence(user, other);
                break;
            case SendMessage:
                message(user, readString(r), readString(r));
                break;
            case ChannelJoin:
                string join = readString(r);
                if (join == MatchChannel && match == null)
                {
                    Send(user, ChannelRevoked, w => writeString(w, join));
                    break;
                }
                if (!channels.TryGetValue(join, out HashSet<User> members))
                    channels[join] = members = new HashSet<User>();
                members.Add(user);
                Log(user.Name + " joined channel " + join);
                Send(user, ChannelJoinSuccess, w => writeString(w, join));
                break;
            case ChannelLeave:
                string leave = readString(r);
                if (channels.TryGetValue(leave, out HashSet<User> left))
                    left.Remove(user);
                break;
            case LobbyJoin:
                user.InLobby = true;
                Log(user.Name + " is in the lobby, " + matches.Count + " matches listed");
                foreach (Match m in matches)
                    sendMatch(user, MatchNew, m);
                break;
            case LobbyPart:
                user.InLobby = false;
                Log(user.Name + " left the lobby");
                break;
            case MatchCreate:
                partMatch(user);
                Match created = readMatch(r, new Match { Id = nextMatchId++, HostId = user.Id }, true);
                matches.Add(created);
                foreach (User lobby in byToken.Values.Where(u => u.InLobby))
                    sendMatch(lobby, MatchNew, created);
                Log(user.Name + " created match " + created.Id + " \"" + created.Name + "\"");
                joinMatch(user, created);
                break;
            case MatchJoin:
                int matchId = r.ReadInt32();
                string password = readString(r);
                Match wanted = matches.FirstOrDefault(m => m.Id == matchId);
                if (wanted == null || wanted == match || !string.IsNullOrEmpty(wanted.Password) && wanted.Password != password || Array.IndexOf(wanted.Status, Open) < 0)
                {
                    Log(user.Name + " could not join match " + matchId);
                    Send(user, MatchJoinFail);
                    break;
                }
                partMatch(user);
                joinMatch(user, wanted);
                break;
            case MatchPart:
                partMatch(user);
                break;
            default:
                if (slot >= 0)
                    inMatch(user, match, slot, type, payload, r);
                break;
        }
    }

    /// <summary>
    /// What a player sends about their match: slots, settings and the play.
    /// </summary>
    static void inMatch(User user, Match match, int slot, ushort type, byte[] payload, BinaryReader r)
    {
        bool host = match.HostId == user.Id;
        switch (type)
        {
            case MatchChangeSlot:
                int to = r.ReadInt32();
                if (match.InProgress || to < 0 || to >= Slots || match.Status[to] != Open)
                    return;
                match.SlotId[to] = user.Id;
                match.Status[to] = match.Status[slot];
                match.Team[to] = match.Team[slot];
                match.SlotMods[to] = match.SlotMods[slot];
                clearSlot(match, slot, Open);
                break;
            case MatchReady:
            case MatchNotReady:
                if (match.Status[slot] != (type == MatchReady ? NotReady : Ready))
                    return;
                match.Status[slot] = type == MatchReady ? Ready : NotReady;
                break;
            case MatchNoBeatmap:
            case MatchHasBeatmap:
                if (match.Status[slot] == Playing)
                    return;
                match.Status[slot] = type == MatchNoBeatmap ? NoMap : NotReady;
                break;
            case MatchLock:
                int target = r.ReadInt32();
                if (!host || target < 0 || target >= Slots || target == slot)
                    return;
                if (match.Status[target] == Locked)
                    match.Status[target] = Open;
                else if ((match.Status[target] & HasPlayer) != 0)
                {
                    // Locking a taken slot kicks its player, who is told the match is gone for them.
                    User kicked = byToken.Values.First(u => u.Id == match.SlotId[target]);
                    Log(user.Name + " kicked " + kicked.Name + " from match " + match.Id);
                    leaveMatch(kicked, Locked);
                    Send(kicked, MatchDisband, w => w.Write(match.Id));
                }
                else
                    match.Status[target] = Locked;
                break;
            case MatchChangeSettings:
                if (!host || match.InProgress)
                    return;
                string checksum = match.Checksum;
                bool wasTeamMode = match.TeamMode;
                readMatch(r, match, false);
                for (int i = 0; i < Slots; i++)
                {
                    if ((match.Status[i] & HasPlayer) == 0)
                        continue;
                    // Another beatmap takes the ready state away; team modes give everyone a team.
                    if (checksum != match.Checksum && match.Status[i] == Ready)
                        match.Status[i] = NotReady;
                    if (match.TeamMode != wasTeamMode)
                        match.Team[i] = match.TeamMode ? (i % 2 == 0 ? Blue : Red) : Neutral;
                    if ((match.Special & FreeMod) == 0)
                        match.SlotMods[i] = 0;
                }
                break;
            case MatchChangeMods:
                int mods = r.ReadInt32();
                if ((match.Special & FreeMod) != 0)
                    match.SlotMods[slot] = mods;
                else if (host)
                    match.Mods = mods;
                else
                    return;
                Log(user.Name + " set mods " + mods + " in match " + match.Id);
                break;
            case MatchChangeTeam:
                if (!match.TeamMode)
                    return;
                match.Team[slot] = match.Team[slot] == Blue ? Red : Blue;
                break;
            case MatchStart:
                if (!host || match.InProgress)
                    return;
                match.InProgress = true;
                for (int i = 0; i < Slots; i++)
                {
                    match.Loaded[i] = match.Completed[i] = match.Skipped[i] = false;
                    if (match.Status[i] == Ready || match.Status[i] == NotReady)
                        match.Status[i] = Playing;
                }
                Log("match " + match.Id + " started with " + match.Status.Count(s => s == Playing) + " players");
                foreach (User player in players(match))
                    sendMatch(player, MatchStarted, match);
                foreach (User lobby in byToken.Values.Where(u => u.InLobby))
                    sendMatch(lobby, MatchUpdate, match);
                return;
            case MatchLoadComplete:
                match.Loaded[slot] = true;
                if (allPlaying(match, match.Loaded))
                    foreach (User player in players(match))
                        Send(player, MatchAllPlayersLoaded);
                return;
            case MatchSkipRequest:
                match.Skipped[slot] = true;
                if (allPlaying(match, match.Skipped))
                    foreach (User player in players(match))
                        Send(player, MatchSkip);
                return;
            case MatchScoreUpdate:
                if (match.Status[slot] != Playing || payload.Length < 5)
                    return;
                // The frame's id is the sender's slot, as the scoreboards index it.
                payload[4] = (byte)slot;
                foreach (User player in players(match))
                    Send(player, MatchScore, w => w.Write(payload));
                return;
            case MatchFailed:
                Log(user.Name + " failed in match " + match.Id);
                foreach (User player in players(match))
                    Send(player, MatchPlayerFailed, w => w.Write(slot));
                return;
            case MatchComplete:
                if (match.Status[slot] != Playing)
                    return;
                match.Completed[slot] = true;
                Log(user.Name + " completed match " + match.Id);
                if (!allPlaying(match, match.Completed))
                    return;
                endPlay(match);
                break;
            default:
                return;
        }
        update(match);
    }

    static void endPlay(Match match)
    {
        foreach (User player in players(match).Where(u => match.Status[match.SlotOf(u.Id)] == Playing))
            Send(player, MatchCompleted);
        match.InProgress = false;
        for (int i = 0; i < Slots; i++)
            if (match.Status[i] == Playing)
                match.Status[i] = NotReady;
        Log("match " + match.Id + " complete");
    }

    static bool allPlaying(Match match, bool[] done)
    {
        for (int i = 0; i < Slots; i++)
            if (match.Status[i] == Playing && !done[i])
                return false;
        return true;
    }

    static void joinMatch(User user, Match match)
    {
        int slot = Array.IndexOf(match.Status, Open);
        match.SlotId[slot] = user.Id;
        match.Status[slot] = NotReady;
        match.Team[slot] = match.TeamMode ? (players(match).Count(u => match.Team[match.SlotOf(u.Id)] == Blue) > players(match).Count(u => match.Team[match.SlotOf(u.Id)] == Red) ? Red : Blue) : Neutral;
        user.Match = match;
        Log(user.Name + " joined match " + match.Id + " in slot " + slot);
        sendMatch(user, MatchJoinSuccess, match);
        if (!channels.TryGetValue(MatchChannel, out HashSet<User> members))
            channels[MatchChannel] = members = new HashSet<User>();
        members.Add(user);
        Send(user, ChannelJoinSuccess, w => writeString(w, MatchChannel));
        update(match);
    }

    static void partMatch(User user)
    {
        Match match = user.Match;
        if (match == null)
            return;
        Log(user.Name + " left match " + match.Id);
        leaveMatch(user, Open);
    }

    /// <summary>
    /// Takes the user out of their match, leaving the slot in the given state; the host's part goes to the next
    /// player, and the last one out disbands the match.
    /// </summary>
    static void leaveMatch(User user, byte slotState)
    {
        Match match = user.Match;
        user.Match = null;
        if (channels.TryGetValue(MatchChannel, out HashSet<User> members))
            members.Remove(user);
        Send(user, ChannelRevoked, w => writeString(w, MatchChannel));
        clearSlot(match, match.SlotOf(user.Id), slotState);
        List<User> left = players(match);
        if (left.Count == 0)
        {
            matches.Remove(match);
            Log("match " + match.Id + " disbanded");
            foreach (User other in byToken.Values.Where(u => u.InLobby || u == user))
                Send(other, MatchDisband, w => w.Write(match.Id));
            return;
        }
        if (match.HostId == user.Id)
            match.HostId = left[0].Id;
        // A player gone mid-play no longer holds the others back.
        if (match.InProgress && allPlaying(match, match.Loaded))
            foreach (User player in left)
                Send(player, MatchAllPlayersLoaded);
        if (match.InProgress && match.Status.Contains(Playing) && allPlaying(match, match.Completed))
            endPlay(match);
        update(match);
    }

    static void clearSlot(Match match, int slot, byte state)
    {
        match.SlotId[slot] = -1;
        match.Status[slot] = state;
        match.Team[slot] = Neutral;
        match.SlotMods[slot] = 0;
        match.Loaded[slot] = match.Completed[slot] = match.Skipped[slot] = false;
    }

    static List<User> players(Match match) => byToken.Values.Where(u => u.Match == match).ToList();

    /// <summary>
    /// The match's players and the lobby hear of every change.
    /// </summary>
    static void update(Match match)
    {
        foreach (User user in byToken.Values.Where(u => u.Match == match || u.InLobby))
            sendMatch(user, MatchUpdate, match);
    }

    static void message(User user, string target, string text)
    {
        if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(text))
            return;
        Log(user.Name + " -> " + target + ": " + text);
        IEnumerable<User> to;
        if (target == MatchChannel)
            to = user.Match == null ? new List<User>() : players(user.Match);
        else if (channels.TryGetValue(target, out HashSet<User> members) && members.Contains(user))
            to = members.ToList();
        else
            to = byToken.Values.Where(u => u.Name == target).ToList();
        foreach (User other in to)
            Send(other, ServerMessage, w => { writeString(w, user.Name); w.Write(user.Id); writeString(w, target); writeString(w, text); });
    }

    static void remove(User user)
    {
        partMatch(user);
        foreach (HashSet<User> members in channels.Values)
            members.Remove(user);
        byToken.Remove(user.Token);
        Log("logout " + user.Name);
        foreach (User other in byToken.Values)
            Send(other, UserQuit, w => w.Write(user.Id));
    }

    static void dropSilentUsers()
    {
        foreach (User user in byToken.Values.Where(u => DateTime.UtcNow - u.LastSeen > TimeSpan.FromSeconds(60)).ToList())
            remove(user);
    }

    /// <summary>
    /// A user's presence (the client's bUserPresence) followed by when they were last seen.
    /// </summary>
    static void sendPresence(User to, User about) => Send(to, UserPresence, w =>
    {
        w.Write(about.Id);
        writeString(w, about.Name);
        writeString(w, string.Empty);
        w.Write((byte)0);
        w.Write((byte)0);
        w.Write(0);
        w.Write(0L);
        w.Write(0f);
        w.Write(0);
        w.Write(about.Status);
        writeString(w, string.Empty);
        w.Write(about.LastSeen.Ticks);
    });

    /// <summary>
    /// A match as the client's bMatch reads it; the password reaches only the match's own players, the lobby learns
    /// only that there is one.
    /// </summary>
    static void sendMatch(User to, ushort type, Match m) => Send(to, type, w =>
    {
        w.Write(m.Id);
        w.Write(m.InProgress);
        w.Write(m.Type);
        w.Write(m.Mods);
        writeString(w, m.Name);
        writeString(w, string.IsNullOrEmpty(m.Password) || to.Match == m ? m.Password : "*");
        writeString(w, m.BeatmapName);
        w.Write(m.BeatmapId);
        writeString(w, m.Checksum);
        w.Write(m.Status);
        w.Write(m.Team);
        foreach (int id in m.SlotId)
            w.Write(id);
        w.Write(m.HostId);
        w.Write(m.Mode);
        w.Write(m.Scoring);
        w.Write(m.TeamType);
        w.Write(m.Special);
        foreach (int mods in m.SlotMods)
            w.Write(mods);
        w.Write(m.Seed);
    });

    /// <summary>
    /// Takes a match's settings from what a client wrote; its id, slots and host stay the server's.
    /// </summary>
    static Match readMatch(BinaryReader r, Match m, bool created)
    {
        r.ReadInt32();
        r.ReadBoolean();
        m.Type = r.ReadByte();
        m.Mods = r.ReadInt32();
        m.Name = readString(r);
        m.Password = readString(r);
        m.BeatmapName = readString(r);
        m.BeatmapId = r.ReadInt32();
        m.Checksum = readString(r);
        byte[] status = r.ReadBytes(Slots);
        r.ReadBytes(Slots + Slots * 4 + 4);
        m.Mode = r.ReadByte();
        m.Scoring = r.ReadByte();
        m.TeamType = r.ReadByte();
        m.Special = r.ReadByte();
        r.ReadBytes(Slots * 4);
        m.Seed = r.ReadInt32();
        // A new match takes its open and locked slots from the creator.
        for (int i = 0; i < Slots && created; i++)
        {
            m.SlotId[i] = -1;
            m.Status[i] = status[i] == Locked && i > 0 ? Locked : Open;
        }
        return m;
    }

    static void Send(User to, ushort type, Action<BinaryWriter> write = null)
    {
        MemoryStream payload = new MemoryStream();
        BinaryWriter w = new BinaryWriter(payload, Encoding.UTF8);
        write?.Invoke(w);
        w.Flush();
        BinaryWriter output = new BinaryWriter(to.Outgoing, Encoding.UTF8);
        output.Write(type);
        output.Write((int)payload.Length);
        output.Write(payload.ToArray());
        output.Flush();
    }

    // Strings carry a presence byte: 0 for none, 11 before a length-prefixed UTF-8 string.
    static string readString(BinaryReader r) => r.ReadByte() == 0 ? null : r.ReadString();

    static void writeString(BinaryWriter w, string s)
    {
        if (s == null)
        {
            w.Write((byte)0);
            return;
        }
        w.Write((byte)11);
        w.Write(s);
    }

    static void Log(string line) => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
}
