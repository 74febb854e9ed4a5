/*
 * Exercises the multiplayer client from three angles: the byte layout of requests, matches and
 * presence packets; lobby and match screens driven in process through their static state; and full
 * exchanges against a separately launched server process. Server starts that process under mono,
 * collects its standard output lines under a lock and polls them for text, while Session logs in
 * over HTTP and posts batches of framed requests. Each Session keeps only the packets of its
 * latest reply, so every Has or Read refers to the Send just before it. Tests that change static
 * fields restore or dispose them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using fenvivik_common;
using fenvivik_common.Bancho.Objects;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;
using Xunit;

public class OnlineTests
{
    /// <summary>The match screen of a new match, opened and updated once, as its host or as a guest.</summary>
    static LobbyMode OpenMatchScreen(bool host)
    {
        // Both statics are set before the screen is built, initialized and updated, and this
        // helper does not reset them, so each caller must dispose the screen and later tests see
        // whatever room was left here.
        LobbyMode.CurrentRoom = new MultiplayerMatch(NewMatch());
        LobbyMode.isLocalHost = host;
        LobbyMode screen = new LobbyMode(null);
        screen.Initialize();
        screen.Update();
        return screen;
    }

    /// <summary>
    /// The tests below rely on this fixture's password being "secret" and its seed being 42, and
    /// the non-empty password is what makes the lobby row ask for it.
    /// </summary>
    static bMatch NewMatch() => new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.TeamVs, PlayModes.Fenvivik, "game", "secret", 4, "map", "hash", 7, Mods.None, 1, MultiSpecialModes.None, 42);

    [Fact]
    public void RequestIsTypeLengthPayload()
    {
        MemoryStream stream = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(stream);
        new Request(RequestType.Client_MatchChangeSlot, 3).WriteTo(writer);
        // Flush before taking the stream's bytes so nothing written stays in the writer.
        writer.Flush();
        SerializationReader reader = new SerializationReader(new MemoryStream(stream.ToArray()));
        Assert.Equal((ushort)RequestType.Client_MatchChangeSlot, reader.ReadUInt16());
        // A single int argument gives a 4-byte payload, so the frame reads as type, then length 4,
        // then the value 3.
        Assert.Equal(4, reader.ReadInt32());
        Assert.Equal(3, reader.ReadInt32());
    }

    [Fact]
    public void MatchRoundTripsAndKeepsSlotRules()
    {
        bMatch match = NewMatch();
        // SendPassword is set so the password survives the round trip; the next test shows it is
        // blanked without this flag.
        match.SendPassword = true;
        match.slotId[0] = 1;
        match.slotStatus[0] = SlotStatus.Ready;
        match.slotTeam[0] = SlotTeams.Blue;
        match.slotId[2] = 5;
        match.slotStatus[2] = SlotStatus.NotReady;
        match.slotTeam[2] = SlotTeams.Blue;
        MemoryStream stream = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(stream);
        match.WriteToStream(writer);
        writer.Flush();
        bMatch read = new bMatch(new SerializationReader(new MemoryStream(stream.ToArray())));
        Assert.Equal("secret", read.gamePassword);
        Assert.Equal(42, read.Seed);
        // The counts are rebuilt from the slot arrays after reading: two used slots (0 and 2), and
        // one ready slot, since only slot 0 is Ready.
        Assert.Equal(2, read.slotUsedCount);
        Assert.Equal(1, read.slotReadyCount);
        Assert.Equal(4, read.slotOpenCount);
        Assert.Equal(SlotStatus.Locked, read.slotStatus[5]);
        Assert.Equal(2, read.findPlayerFromId(5));
        // Both players sit on Blue, so teams are not valid; moving slot 2 to Red makes them valid.
        Assert.False(read.HasValidTeams);
        read.slotTeam[2] = SlotTeams.Red;
        Assert.True(read.HasValidTeams);
    }

    [Fact]
    public void MatchWrittenForTheLobbyHidesItsPassword()
    {
        bMatch match = NewMatch();
        MemoryStream stream = new MemoryStream();
        SerializationWriter writer = new SerializationWriter(stream);
        match.WriteToStream(writer);
        writer.Flush();
        // Without SendPassword the reader gets an empty string, not null.
        Assert.Equal(string.Empty, new bMatch(new SerializationReader(new MemoryStream(stream.ToArray()))).gamePassword);
    }

    [Fact]
    public void LobbyRowAsksForTheMatchPasswordBeforeJoining()
    {
        // Clicking a row whose match has a password must open exactly one MultiplayerMatchPanel in
        // the static FadeOverlay.Open list.
        fenvivik.Online.Drawable.LobbyMatch row = new fenvivik.Online.Drawable.LobbyMatch(NewMatch());
        row.DrawAt(Microsoft.Xna.Framework.Vector2.Zero);
        row.drawables[0].Click();
        FadeOverlay panel = Assert.IsType<MultiplayerMatchPanel>(Assert.Single(FadeOverlay.Open));
        panel.Dispose();
        // The list is static and shared, so it is cleared after the panel is disposed; otherwise
        // the Assert.Empty below would still see the first panel.
        FadeOverlay.Open.Clear();
        row = new fenvivik.Online.Drawable.LobbyMatch(new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.TeamVs, PlayModes.Fenvivik, "game", string.Empty, 4, "map", "hash", 7, Mods.None, 1, MultiSpecialModes.None, 42));
        row.DrawAt(Microsoft.Xna.Framework.Vector2.Zero);
        row.drawables[0].Click();
        Assert.Empty(FadeOverlay.Open);
    }

    [Fact]
    public void PresencePacketKeepsNullAndEmptyStringsApart()
    {
        // location is null and statusText is empty so the round trip must keep the two apart, and
        // 1L << 40 lies beyond the int range, so it checks that the score is written as 64 bits.
        UserPresencePacket packet = new UserPresencePacket { presence = new bUserPresence { userId = 9, username = "bob", location = null, statusText = string.Empty, status = bStatus.Multiplayer, score = 1L << 40 }, lastSeen = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
        UserPresencePacket read = new UserPresencePacket();
        read.ReadFromStream(new SerializationReader(new MemoryStream(Request.Serialize(packet.WriteToStream))));
        Assert.Equal("bob", read.presence.username);
        Assert.Null(read.presence.location);
        Assert.Equal(string.Empty, read.presence.statusText);
        Assert.Equal(bStatus.Multiplayer, read.presence.status);
        Assert.Equal(1L << 40, read.presence.score);
        // DateTime equality compares ticks only, so this checks the instant, not the Kind.
        Assert.Equal(packet.lastSeen, read.lastSeen);
    }

    /// <summary>
    /// The game logs in to the stand-in with its configured name, and logs in again after the server
    /// was stopped and started.
    /// </summary>
    [Fact]
    public void GameLogsInAndReconnectsWhenTheServerReturns()
    {
        string folder = GameProcess.NewGameFolder();
        int port = StartTests.FreePort();
        // The config in a fresh folder points the game at the free port, and the server is started
        // before the game, so it is already listening when the game first tries to log in.
        File.WriteAllText(Path.Combine(folder, "fenvivik.cfg"), "UserName = carol\nServerUrl = http://127.0.0.1:" + port + "\n");
        using (Server server = new Server(port))
        using (Process game = GameProcess.Start(folder, StringTable.Lookup(1402587321)))
        {
            try
            {
                // Restart clears the collected log, so the second wait can only match a new login
                // made after the server came back.
                Assert.True(server.WaitFor("login carol", 60000), "the game did not log in");
                server.Restart();
                Assert.True(server.WaitFor("login carol", 30000), "the game did not log in again");
            }
            finally
            {
                // The windows are closed first for a normal exit; the game is killed only if it is
                // still running after 20 seconds.
                GameProcess.CloseWindows(game);
                if (!game.WaitForExit(20000))
                    game.Kill();
            }
        }
    }

    /// <summary>
    /// A match made by one player is listed in the other's lobby, joined, readied, started, played with the
    /// scores relayed and completed; locking a taken slot kicks its player.
    /// </summary>
    [Fact]
    public void MatchIsListedJoinedStartedAndCompleted()
    {
        using (Server server = new Server(StartTests.FreePort()))
        {
            // Bob joins the lobby so that later polls bring him Server_MatchNew for Alice's match.
            Session alice = new Session(server.Url, "alice"), bob = new Session(server.Url, "bob");
            bob.Send(new Request(RequestType.Client_LobbyJoin));
            bMatch created = new bMatch(MatchTypes.Standard, MatchScoringTypes.Score, MatchTeamTypes.HeadToHead, PlayModes.Fenvivik, "alice's game", string.Empty, bMatch.MAX_PLAYERS, "map", "hash", 3, Mods.None, alice.Id, MultiSpecialModes.None, 5) { SendPassword = true };
            // Send returns the session itself, so Read chains onto the reply to this very post.
            bMatch match = new bMatch(alice.Send(new Request(RequestType.Client_MatchCreate, created)).Read(RequestType.Server_MatchJoinSuccess));
            Assert.Equal(alice.Id, match.slotId[0]);
            Assert.Equal(SlotStatus.NotReady, match.slotStatus[0]);

            // A Send with no requests posts an empty body and serves as a poll for the packets
            // queued for that user.
            Assert.Equal("alice's game", new bMatch(bob.Send().Read(RequestType.Server_MatchNew)).gameName);
            // The join payload is the match id followed by the password, empty here to match the
            // empty password of the created match.
            match = new bMatch(bob.Send(new Request(RequestType.Client_MatchJoin, Request.Serialize(w => { w.Write(match.matchId); w.Write(string.Empty); }))).Read(RequestType.Server_MatchJoinSuccess));
            Assert.Equal(bob.Id, match.slotId[1]);
            // Moving onto a taken or locked slot is refused; an open one is taken.
            bob.Send(new Request(RequestType.Client_MatchChangeSlot, 0));
            // Slot 0 belongs to Alice, so Bob's move is refused and he stays in slot 1; last: true
            // takes the newest update when a reply holds several.
            Assert.Equal(1, new bMatch(alice.Send().Read(RequestType.Server_MatchUpdate, true)).findPlayerFromId(bob.Id));
            // Slot 4 is open, so Bob moves there and slot 1 goes back to Open.
            match = new bMatch(bob.Send(new Request(RequestType.Client_MatchChangeSlot, 4)).Read(RequestType.Server_MatchUpdate, true));
            Assert.Equal(4, match.findPlayerFromId(bob.Id));
            Assert.Equal(SlotStatus.Open, match.slotStatus[1]);

            alice.Send(new Request(RequestType.Client_MatchReady));
            match = new bMatch(bob.Send(new Request(RequestType.Client_MatchReady)).Read(RequestType.Server_MatchUpdate, true));
            Assert.Equal(2, match.slotReadyCount);
            alice.Send(new Request(RequestType.Client_MatchStart));
            match = new bMatch(bob.Send().Read(RequestType.Server_MatchStart));
            Assert.True(match.inProgress);
            Assert.Equal(SlotStatus.Playing, match.slotStatus[0]);
            Assert.Equal(SlotStatus.Playing, match.slotStatus[4]);

            alice.Send(new Request(RequestType.Client_MatchLoadComplete));
            // Only Alice has loaded at this point, so her poll must not carry the all-loaded
            // packet; it comes after Bob loads as well.
            Assert.False(alice.Send().Has(RequestType.Server_MatchAllPlayersLoaded));
            bob.Send(new Request(RequestType.Client_MatchLoadComplete));
            Assert.True(alice.Send().Has(RequestType.Server_MatchAllPlayersLoaded));
            bob.Send(new Request(RequestType.Client_MatchScoreUpdate, new bScoreFrame { TotalScore = 12345, MaxCombo = 7 }));
            bScoreFrame frame = new bScoreFrame(alice.Send().Read(RequestType.Server_MatchScoreUpdate));
            Assert.Equal(12345, frame.TotalScore);
            // The frame reaches Alice tagged with id 4, which is Bob's slot, rather than his user
            // id.
            Assert.Equal(4, frame.id);
            alice.Send(new Request(RequestType.Client_MatchComplete));
            Assert.False(alice.Send().Has(RequestType.Server_MatchComplete));
            bob.Send(new Request(RequestType.Client_MatchComplete));
            // Has and Read below both look at this one reply; another Send between them would
            // replace the received packets.
            alice.Send();
            Assert.True(alice.Has(RequestType.Server_MatchComplete));
            match = new bMatch(alice.Read(RequestType.Server_MatchUpdate, true));
            Assert.False(match.inProgress);
            // Once both players have completed, the match is no longer in progress and Bob's slot
            // drops from Playing back to NotReady.
            Assert.Equal(SlotStatus.NotReady, match.slotStatus[4]);

            // Locking slot 4 while Bob holds it removes him: he is sent a disband carrying the
            // match id, and findPlayerFromId gives -1 for him.
            match = new bMatch(alice.Send(new Request(RequestType.Client_MatchLock, 4)).Read(RequestType.Server_MatchUpdate, true));
            Assert.Equal(match.matchId, bob.Send().Read(RequestType.Server_MatchDisband).ReadInt32());
            Assert.Equal(SlotStatus.Locked, match.slotStatus[4]);
            Assert.Equal(-1, match.findPlayerFromId(bob.Id));
        }
    }

    /// <summary>
    /// A message to a channel reaches its other member and comes back to its sender.
    /// </summary>
    [Fact]
    public void ChannelMessageReachesTheOtherMemberAndTheSender()
    {
        using (Server server = new Server(StartTests.FreePort()))
        {
            Session alice = new Session(server.Url, "alice"), bob = new Session(server.Url, "bob");
            string channel = StringTable.Lookup(1402550670);
            // The join reply carries the channel name back as its first string.
            Assert.Equal(channel, alice.Send(new Request(RequestType.Client_ChannelJoin, channel)).Read(RequestType.Server_ChannelJoinSuccess).ReadString());
            bob.Send(new Request(RequestType.Client_ChannelJoin, channel));
            alice.Send(new Request(RequestType.Client_SendMessage, Request.Serialize(w => { w.Write(channel); w.Write("see https://example.com/a"); })));
            // Bob is polled, while Alice's received packets are still those from her SendMessage
            // post, so the loop shows the sender gets her own message in that same reply.
            foreach (Session session in new[] { bob.Send(), alice })
            {
                // A relayed message reads as sender name, sender id, channel, then text, in that
                // order.
                SerializationReader message = session.Read(RequestType.Server_SendMessage);
                Assert.Equal("alice", message.ReadString());
                Assert.Equal(alice.Id, message.ReadInt32());
                Assert.Equal(channel, message.ReadString());
                Assert.Equal("see https://example.com/a", message.ReadString());
            }
        }
    }

    /// <summary>
    /// The chat's packet handler closes the match channel that the server revokes when the player leaves the
    /// match, and keeps the main channel.
    /// </summary>
    [Fact]
    public void LeavingAMatchClosesItsChannelAndKeepsTheMainOne()
    {
        // The private static handler is called by reflection, and the static channel list is saved
        // and emptied so the counts below start from zero.
        System.Reflection.MethodInfo onPacket = typeof(PlayfieldState).GetMethod("onPacket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        List<ChatChannel> open = new List<ChatChannel>(PlayfieldState.Channels2);
        PlayfieldState.Channels2.Clear();
        try
        {
            using (Server server = new Server(StartTests.FreePort()))
            {
                Session alice = new Session(server.Url, "alice"), bob = new Session(server.Url, "bob");
                string main = StringTable.Lookup(1402550670);
                bMatch match = new bMatch(alice.Send(new Request(RequestType.Client_MatchCreate, NewMatch())).Read(RequestType.Server_MatchJoinSuccess));
                // Server replies are passed to the handler directly, as if the game had received
                // them; Bob's match-join reply carries a ChannelJoinSuccess for the match channel,
                // which makes the count 2.
                onPacket.Invoke(null, new object[] { RequestType.Server_ChannelJoinSuccess, bob.Send(new Request(RequestType.Client_ChannelJoin, main)).Read(RequestType.Server_ChannelJoinSuccess) });
                onPacket.Invoke(null, new object[] { RequestType.Server_ChannelJoinSuccess, bob.Send(new Request(RequestType.Client_MatchJoin, Request.Serialize(w => { w.Write(match.matchId); w.Write(string.Empty); }))).Read(RequestType.Server_ChannelJoinSuccess) });
                Assert.Equal(2, PlayfieldState.Channels2.Count);
                // The reply to leaving the match carries a ChannelRevoked, and the handler must
                // drop that channel while leaving the main one in place.
                onPacket.Invoke(null, new object[] { RequestType.Server_ChannelRevoked, bob.Send(new Request(RequestType.Client_MatchPart)).Read(RequestType.Server_ChannelRevoked) });
                Assert.Equal(main, Assert.Single(PlayfieldState.Channels2).Name);
            }
        }
        finally
        {
            PlayfieldState.Channels2.Clear();
            PlayfieldState.Channels2.AddRange(open);
        }
    }

    /// <summary>
    /// Escape on the match screen leaves the match, also for its host, whose match-name box has the focus.
    /// </summary>
    [Fact]
    public void HostLeavesTheMatchScreenWithEscape()
    {
        LobbyMode screen = OpenMatchScreen(true);
        try
        {
            // OnKeyDown returns true when Escape is handled, even though the host's name box holds
            // the focus.
            Assert.True(KeyboardHandler.OnKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape));
            KeyboardHandler.OnKeyUp(Microsoft.Xna.Framework.Input.Keys.Escape);
            Assert.Null(LobbyMode.CurrentRoom);
            Assert.Equal(fenvivik.FenvivikModes.Lobby, fenvivik.GameBase.QueuedMode);
        }
        finally
        {
            // Disposed in finally so the screen is released even when an assertion fails.
            screen.Dispose();
        }
    }

    /// <summary>
    /// The host clicks the match-name box, which the screen marks focused as it opens, types a name and sends it
    /// with Enter.
    /// </summary>
    [Fact]
    public void HostRenamesTheMatchFromItsNameBox()
    {
        LobbyMode screen = OpenMatchScreen(true);
        try
        {
            // The private field is read by reflection; the test then drives it as the match-name
            // box.
            TextBox2 box = (TextBox2)typeof(LobbyMode).GetField("chatbox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screen);
            box.Frame.Click();
            Assert.True(box.Input.IsFocused, "the click did not give the box the keyboard");
            box.Input.InnerTextBox.Text = "renamed";
            // Control.OnKeyDown is protected, so it is invoked by reflection to deliver Enter to
            // the inner WinForms box without a real key message.
            typeof(System.Windows.Forms.Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box.Input.InnerTextBox, new object[] { new System.Windows.Forms.KeyEventArgs(System.Windows.Forms.Keys.Enter) });
            Assert.Equal("renamed", LobbyMode.CurrentRoom.gameName);
            // The session's private static queue is read to see what would be sent; ToArray takes
            // a snapshot of the concurrent queue.
            var queue = (System.Collections.Concurrent.ConcurrentQueue<Request>)typeof(BanchoSession).GetField("requestQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // FindLast picks the most recent settings change, since earlier tests may have queued
            // requests of the same kind.
            Request sent = Array.FindLast(queue.ToArray(), r => r.Type == RequestType.Client_MatchChangeSettings);
            Assert.NotNull(sent);
            Assert.Equal("renamed", new bMatch(new SerializationReader(new MemoryStream(sent.Payload))).gameName);
        }
        finally
        {
            screen.Dispose();
        }
    }

    /// <summary>
    /// With the chat open over the match screen, Escape is left to the chat and the player stays in the match.
    /// </summary>
    [Fact]
    public void EscapeWithTheChatOpenKeepsTheMatch()
    {
        // The private static input mode is switched to Chat so that Escape belongs to the chat
        // instead of the match screen.
        System.Reflection.FieldInfo mode = typeof(PlayfieldState).GetField("currentMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        LobbyMode screen = OpenMatchScreen(false);
        MultiplayerMatch room = LobbyMode.CurrentRoom;
        try
        {
            mode.SetValue(null, ControlMode.Chat);
            KeyboardHandler.OnKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape);
            KeyboardHandler.OnKeyUp(Microsoft.Xna.Framework.Input.Keys.Escape);
            // Assert.Same checks that the room is the same instance, not merely an equal one.
            Assert.Same(room, LobbyMode.CurrentRoom);
        }
        finally
        {
            // The mode is put back to None whether or not the assertion passed.
            mode.SetValue(null, ControlMode.None);
            screen.Dispose();
        }
    }

    /// <summary>
    /// The stand-in server run as its README command runs it, with its log read line by line.
    /// </summary>
    internal sealed class Server : IDisposable
    {
        readonly int port;
        readonly string arguments;
        Process process;
        /// <summary>
        /// Filled by the output callback on another thread and scanned by WaitFor, so every access
        /// takes this lock.
        /// </summary>
        readonly List<string> lines = new List<string>();
        internal string Url => "http://127.0.0.1:" + port;

        internal Server(int port, string arguments = "")
        {
            this.port = port;
            this.arguments = arguments;
            Restart();
        }

        internal void Restart()
        {
            // The previous process is killed first so the port is free, and the log is cleared so
            // old "listening" or "login" lines cannot satisfy a later wait.
            Dispose();
            lock (lines)
                lines.Clear();
            // The arguments are appended right after the port with no separator, so a non-empty
            // value needs its own leading space.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.exe") + "\" " + port + arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // The handler is attached before reading begins; a null line, as at end of output, is
            // stored as an empty string.
            process.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data ?? string.Empty); };
            process.BeginOutputReadLine();
            // The constructor and Restart fail the test if the server does not report listening
            // within 20 seconds.
            Assert.True(WaitFor("listening", 20000));
        }

        internal bool WaitFor(string text, int milliseconds)
        {
            // Polls every 100 ms for a substring in any line logged since the last restart, and
            // returns false on timeout instead of throwing.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                lock (lines)
                    if (lines.Exists(l => l.Contains(text)))
                        return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            // An exited or never-started process is left alone, so Restart can call this before
            // the first start and Dispose can run more than once.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// One logged-in user posting packets as BanchoSession does and keeping the packets of the last reply.
    /// </summary>
    sealed class Session
    {
        readonly string url, token;
        internal readonly int Id;
        /// <summary>
        /// Replaced on every Send, so it holds only the packets of the most recent reply.
        /// </summary>
        List<KeyValuePair<RequestType, byte[]>> received;

        internal Session(string url, string name)
        {
            this.url = url;
            // The token is still null here, so the login post goes without the token header.
            Send(new Request(RequestType.Client_Login, Request.Serialize(w => { w.Write(name); w.Write(19); w.Write((byte)0); })));
            SerializationReader reply = Read(RequestType.Server_LoginReply);
            // The login reply starts with the user id followed by the token string that later
            // posts send in a header.
            Id = reply.ReadInt32();
            token = reply.ReadString();
        }

        internal Session Send(params Request[] requests)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            if (token != null)
                request.Headers["token"] = token;
            // All requests are framed back to back in one body; with no requests the body is empty
            // and the post only polls.
            byte[] body = Request.Serialize(w => { foreach (Request r in requests) r.WriteTo(w); });
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            received = new List<KeyValuePair<RequestType, byte[]>>();
            using (WebResponse response = request.GetResponse())
            {
                // Exactly ContentLength bytes are read from the response into memory before
                // parsing.
                SerializationReader reader = new SerializationReader(new MemoryStream(new BinaryReader(response.GetResponseStream()).ReadBytes((int)response.ContentLength)));
                // Each frame is a ushort type, an int32 length and that many payload bytes, read
                // until the buffer ends.
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    RequestType type = (RequestType)reader.ReadUInt16();
                    received.Add(new KeyValuePair<RequestType, byte[]>(type, reader.ReadBytes(reader.ReadInt32())));
                }
            }
            return this;
        }

        internal bool Has(RequestType type) => received.Exists(p => p.Key == type);

        /// <summary>
        /// The first (or last) packet of that kind in the last reply.
        /// </summary>
        internal SerializationReader Read(RequestType type, bool last = false)
        {
            // The test fails if the reply has no packet of that kind; each call returns a fresh
            // reader, so a payload can be read more than once.
            List<KeyValuePair<RequestType, byte[]>> found = received.FindAll(p => p.Key == type);
            Assert.NotEmpty(found);
            return new SerializationReader(new MemoryStream((last ? found[found.Count - 1] : found[0]).Value));
        }
    }
}
