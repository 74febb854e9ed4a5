/*
 * Keeps a client session with a server by HTTP polling. Start runs a background loop that logs in
 * with the configured user. The loop then batches queued requests into one POST body, sends it
 * with the session token and parses the packets in the reply. Login replies and permissions are
 * handled on the loop's thread. Other packets are scheduled onto the game thread, where user-list
 * changes run before listeners see the packet. Readiness lives in shared static flags changed by
 * setReady, markFailed and showConnectionError, and a timeout on lastResponseTime drives
 * re-logins. Users and UsersById are guarded by locking Users.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using fenvivik;
using fenvivik.Helpers;
using fenvivik_common;
using fenvivik_common.Bancho;
using fenvivik_common.Bancho.Requests;
using fenvivik_common.Helpers;

internal static partial class BanchoSession
{
    static string username;
    internal static bool IsConnected;
    public static bool IsReady;
    public static bool IsRunning;
    internal static bool ForceReconnect;
    /// <summary>
    /// Game time of the last successful send; prepareRequest adds a ping once this is at least 1000
    /// ms old and nothing else is queued.
    /// </summary>
    static int lastPingTime;
    /// <summary>
    /// Game time of the last reply or login attempt. The loop re-logs once it is more than
    /// TimeoutMs behind, and the failure handlers back-date it so that the wait shrinks to the
    /// retry delay.
    /// </summary>
    static int lastResponseTime;
    internal static bool IsPaused;
    static int bytesPending;
    static int readOffset;
    static RequestType lastRequestType;
    internal static long LastPacketId;
    static bool sendPending;
    static bool hasQueuedRequests;
    internal static long NextPacketId;
    static bStatus currentStatus;
    static Task connectionTask;
    internal static DateTime LastSeen;
    internal static int PacketLimit;
    internal static bool IsLegacyClient;
    static EventHandler statusHandler;
    static VoidDelegate onConnected;
    static VoidDelegate onDisconnected;
    static string loginToken;
    static CancellationTokenSource cancellationSource;
    internal static bool IsOffline;
    static int reconnectCount;
    static Stream responseStream;
    static string endpoint;
    internal static int PacketsSent;
    internal static int PacketsReceived;
    static int pendingCount;
    static RequestType queuedRequestType;
    static bool disconnectRequested;
    static bool restartRequested;
    static Sprite statusIcon;
    static bool iconVisible;
    public static int ErrorCount;
    static bool wasConnected;
    static bool notifiedFailure;

    public static string[] Tokens = new string[0];
    static List<string> tokenList = new List<string>(Tokens);
    static Dictionary<string, List<string>> channelUsers = new Dictionary<string, List<string>>();
    static bool firstConnect = true;
    public static int LoginAttempts = 0;
    static bool loginPending = false;
    static bool loginFailed = false;
    /// <summary>
    /// Requests waiting for the next exchange; it is filled both from scheduled game-thread code
    /// and from the loop itself.
    /// </summary>
    static ConcurrentQueue<Request> requestQueue = new ConcurrentQueue<Request>();
    /// <summary>
    /// Wait in ms before the next login after a failure. It returns to 3000 after a successful
    /// login and grows by half, up to 120000, after an unexpected error.
    /// </summary>
    static int retryDelay = 3000;
    static bool allowReconnect = true;
    /// <summary>
    /// No permissions until a Server_Permissions packet arrives.
    /// </summary>
    internal static Obfuscated<fenvivik_common.Permissions> Permissions = (Obfuscated<fenvivik_common.Permissions>)fenvivik_common.Permissions.None;
    /// <summary>
    /// With no reply for this many ms, the loop drops the session and logs in again.
    /// </summary>
    internal static int TimeoutMs = 80000;
    static bBuffer receiveBuffer = new bBuffer(new byte[32768], 0, 32768);
    static bool acceptsPackets = true;
    /// <summary>
    /// Known users by id and as a list; both are changed only while holding the lock on Users.
    /// </summary>
    internal static Dictionary<int, LobbyMatchData> UsersById = new Dictionary<int, LobbyMatchData>(16384);
    internal static List<LobbyMatchData> Users = new List<LobbyMatchData>(16384);
    static bool needsUserList = true;
    /// <summary>
    /// One shared buffer for every outgoing body; login, logout and prepareRequest each clear it
    /// before writing, so a body holds only one exchange's packets.
    /// </summary>
    static SerializationWriter writer = new SerializationWriter(new MemoryStream());
    /// <summary>
    /// Size limit checked before each queued request is added, so the request that crosses it is
    /// still written.
    /// </summary>
    static int maxPacketSize = 8192;
    static bool useCompression = true;

    /// <summary>
    /// Runs until the token is cancelled. Each pass checks connectivity and the timeout, waits
    /// while the session is not ready, and honours a requested disconnect. Otherwise it makes one
    /// exchange: prepareRequest, send, receive.
    /// </summary>
    static async Task ConnectionLoop(CancellationToken token)
    {
        // Clears users, queue and packet ids once, before the first login.
        resetState();
        resetConnection();

        while (!token.IsCancellationRequested)
        {
            // Offline or without network, the session is dropped as lost, so no logout is
            // attempted.
            if (IsOffline || !GameBase.HasNetworkConnection())
            {
                GameBase.OnlineIndicator.SetConnected(false);
                if (IsReady)
                    disconnect(true);
            }
            else if (ForceReconnect || GameBase.Time - lastResponseTime > TimeoutMs)
            {
                // The error is shown only when a live session times out; resetConnection then
                // tries a fresh login.
                if (IsReady)
                    showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                resetConnection();
            }

            if (!IsReady)
            {
                // Polls slowly (1 s) while offline and quickly (50 ms) while waiting for a login
                // retry.
                await Task.Delay(!GameBase.HasNetworkConnection() || IsOffline ? 1000 : 50, token);
                continue;
            }

            if (disconnectRequested)
            {
                disconnect();
                continue;
            }

            // A body is built every pass; send skips the POST when prepareRequest left sendPending
            // false.
            prepareRequest();

            try
            {
                send(false);
                receive();
            }
            catch (Exception e)
            {
                // notify true tells the connection listeners at once that the session is gone.
                markFailed(true);

                // Only HTTP errors carry a status; any other exception counts as OK and falls to
                // the default case.
                HttpWebResponse response = (e as WebException)?.Response as HttpWebResponse;
                HttpStatusCode status = response == null ? HttpStatusCode.OK : response.StatusCode;

                switch (status)
                {
                    case HttpStatusCode.Forbidden:
                        showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                        break;
                    // A 520 reply is only logged, with no message to the user.
                    case (HttpStatusCode)520:
                        break;
                    default:
                        // Socket and web errors stay silent here. Other exceptions are shown and
                        // lengthen the retry delay: 3000, then 4500, then 6750, and so on, capped
                        // at 120000 ms.
                        if (!(e is SocketException) && !(e is WebException))
                        {
                            Logger.Log($"{StringTable.Lookup(1402544115)}{e}", LoggingTarget.Runtime, LogLevel.Important);
                            showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                            retryDelay = Math.Min(120000, (int)(retryDelay * 1.5));
                        }
                        break;
                }

                Logger.Log($"{StringTable.Lookup(1402544022)}{e}", LoggingTarget.Network, LogLevel.Important);

                // An extra pause after a failure, before the next pass.
                await Task.Delay(500, token);
            }

            await Task.Delay(20, token);
        }
    }

    /// <summary>
    /// Starts the connection loop on a worker; called once at game start.
    /// </summary>
    internal static void Start()
    {
        // A second call leaves the running loop alone.
        if (connectionTask != null)
            return;
        cancellationSource = new CancellationTokenSource();
        connectionTask = Task.Run(() => ConnectionLoop(cancellationSource.Token));
    }

    /// <summary>
    /// Stops the loop and says goodbye to the server, as the game closes.
    /// </summary>
    internal static void Disconnect()
    {
        // allowReconnect false keeps resetConnection from logging in again if a pass is still
        // running after the cancel.
        cancellationSource?.Cancel();
        allowReconnect = false;
        // A logout is attempted only from a ready session.
        if (IsReady)
            disconnect();
    }

    /// <summary>
    /// Forgets everything learned from the server: users, channel members, unsent requests and
    /// packet counters. needsUserList makes the next body ask for presence again.
    /// </summary>
    static void resetState()
    {
        lock (Users)
        {
            Users.Clear();
            UsersById.Clear();
        }
        channelUsers.Clear();
        while (requestQueue.TryDequeue(out _))
        {
        }
        LastPacketId = NextPacketId = 0;
        needsUserList = true;
        disconnectRequested = false;
    }

    /// <summary>
    /// Drops the old session and logs in again with the configured user; a failure leaves the
    /// session not ready and lets the loop try again after the retry delay.
    /// </summary>
    static void resetConnection()
    {
        ForceReconnect = false;
        setReady(false);
        loginToken = null;
        // Restarts the timeout clock; without it, an early return below would let the loop call
        // this again on its very next pass.
        lastResponseTime = GameBase.Time;
        if (IsOffline || !allowReconnect || !GameBase.HasNetworkConnection())
            return;

        endpoint = ConfigBindings.ServerUrl?.Value;
        // Local server when none is configured.
        if (string.IsNullOrEmpty(endpoint))
            endpoint = @"http://127.0.0.1:13380";
        username = ConfigBindings.UserName?.Value;
        // Falls back to the operating system's account name.
        if (string.IsNullOrEmpty(username))
            username = Environment.UserName;

        try
        {
            loginPending = true;
            LoginAttempts++;
            // The login goes out alone; clearing the shared body keeps queued packets out of it.
            writer.BaseStream.SetLength(0);
            // Login payload: user name, protocol version, then the current status as one byte.
            new Request(RequestType.Client_Login, Request.Serialize(w => { w.Write(username); w.Write(FenvivikCommon.ProtocolVersion); w.Write((byte)currentStatus); })).WriteTo(writer);
            // force sends even though sendPending is false. receive then handles Server_LoginReply
            // on this thread, which is what sets loginToken before the check below.
            send(true);
            receive();
            // A reply without a positive user id leaves loginToken null, and that counts as a
            // failure.
            loginFailed = loginToken == null;
        }
        catch (Exception e)
        {
            loginFailed = true;
            Logger.Log($"{StringTable.Lookup(1402544022)}{e.Message}", LoggingTarget.Network, LogLevel.Verbose);
        }
        loginPending = false;

        if (loginFailed)
        {
            // notify false changes the flags without scheduling listeners; setReady(false) at the
            // top of this method already reported the change.
            markFailed(false);
            return;
        }

        retryDelay = 3000;
        ErrorCount = 0;
        // Counts re-logins after the first: 0 on the first success, then 1, 2 and so on.
        reconnectCount = firstConnect ? 0 : reconnectCount + 1;
        firstConnect = false;
        setReady(true);
        // The current status is sent again after every login.
        Queue(new Request(RequestType.Client_SendStatus, (int)currentStatus));
    }

    /// <summary>
    /// Sets all three readiness flags together. Only on a real change does it schedule the
    /// indicator update, the connect or disconnect handlers and the status handler on the game
    /// thread. wasConnected records that a session existed, so showConnectionError will show its
    /// message.
    /// </summary>
    static void setReady(bool ready)
    {
        bool changed = IsReady != ready;
        IsReady = IsRunning = IsConnected = ready;
        if (ready)
            LastSeen = DateTime.Now;
        if (!changed)
            return;
        wasConnected |= ready;
        GameBase.Scheduler.Add(() =>
        {
            GameBase.OnlineIndicator.SetConnected(IsReady);
            (ready ? onConnected : onDisconnected)?.Invoke();
            statusHandler?.Invoke(null, EventArgs.Empty);
        });
    }

    /// <summary>
    /// A failed exchange: the session is no longer ready, its pending reply is dropped and the
    /// next login waits for the retry delay; notify tells the listeners at once.
    /// </summary>
    static void markFailed(bool notify)
    {
        ErrorCount++;
        responseStream = null;
        // Back-dates the clock so the loop's timeout check passes after retryDelay. With TimeoutMs
        // 80000 and retryDelay 3000, the value is now − 77000, so a new login comes about 3000 ms
        // later.
        lastResponseTime = GameBase.Time - TimeoutMs + retryDelay;
        if (notify)
            setReady(false);
        else
            IsReady = IsRunning = IsConnected = false;
    }

    /// <summary>
    /// Shows the error once per lost session and retries after the delay.
    /// </summary>
    static void showConnectionError(string message, int delay)
    {
        // The same back-dating as markFailed, using the given delay.
        lastResponseTime = GameBase.Time - TimeoutMs + delay;
        setReady(false);
        // wasConnected is cleared after the first message, so repeated failures stay quiet until a
        // login succeeds again.
        if (!wasConnected)
            return;
        wasConnected = false;
        GameBase.Scheduler.Add(() => NotificationHub.Show(message));
    }

    /// <summary>
    /// Ends the session; unless the connection is already gone the server is told first.
    /// </summary>
    static void disconnect(bool lost = false)
    {
        // Cleared first so the loop does not call this again on its next pass.
        disconnectRequested = false;
        // A lost connection, or one that never logged in, gets no logout.
        if (!lost && loginToken != null)
        {
            try
            {
                // The logout is sent alone, over the cleared shared body.
                writer.BaseStream.SetLength(0);
                new Request(RequestType.Client_Logout).WriteTo(writer);
                send(true);
            }
            catch (Exception e)
            {
                Logger.Log($"{StringTable.Lookup(1402544022)}{e.Message}", LoggingTarget.Network, LogLevel.Verbose);
            }
        }
        loginToken = null;
        setReady(false);
    }

    /// <summary>
    /// Queued requests go out on the loop's next passes, in order, batched by prepareRequest.
    /// </summary>
    internal static void Queue(Request request)
    {
        requestQueue.Enqueue(request);
        hasQueuedRequests = true;
    }

    /// <summary>
    /// Moves queued packets into the outgoing body; with nothing queued a ping goes out every
    /// second so the server's packets still arrive.
    /// </summary>
    static void prepareRequest()
    {
        writer.BaseStream.SetLength(0);
        pendingCount = 0;
        // The first body after resetState asks for presence with argument 0.
        if (needsUserList)
        {
            needsUserList = false;
            Queue(new Request(RequestType.Client_UserPresenceRequest, 0));
        }
        // Example with the 8192 limit: a 5000-byte body still takes the next request, even if that
        // request brings it past 8192; the rest wait for later passes.
        while (writer.BaseStream.Length < maxPacketSize && requestQueue.TryDequeue(out Request request))
        {
            request.WriteTo(writer);
            lastRequestType = request.Type;
            pendingCount++;
        }
        // Tracks whether anything is left over for the next pass.
        hasQueuedRequests = !requestQueue.IsEmpty;
        // A ping goes out only when nothing was queued and the last send is at least 1000 ms old.
        if (pendingCount == 0 && GameBase.Time - lastPingTime >= 1000)
        {
            new Request(RequestType.Client_Ping).WriteTo(writer);
            pendingCount++;
        }
        sendPending = pendingCount > 0;
    }

    /// <summary>
    /// Posts the outgoing body with the session token; the reply stream is kept for receive.
    /// </summary>
    static void send(bool force)
    {
        // Skipped when prepareRequest found nothing to send, unless forced, as login and logout
        // are.
        if (!sendPending && !force)
            return;
        // Flushes so every buffered write is in the MemoryStream before ToArray.
        writer.Flush();
        byte[] body = ((MemoryStream)writer.BaseStream).ToArray();

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endpoint);
        request.Method = @"POST";
        // 10 s limit; a timeout or HTTP error is thrown to the caller, which treats it as a failed
        // exchange.
        request.Timeout = 10000;
        request.ContentType = @"application/octet-stream";
        if (loginToken != null)
            request.Headers[@"token"] = loginToken;
        using (Stream stream = request.GetRequestStream())
            stream.Write(body, 0, body.Length);

        // The whole reply is copied into memory and the response closed before any parsing.
        HttpWebResponse response = (HttpWebResponse)request.GetResponse();
        MemoryStream reply = new MemoryStream();
        using (Stream stream = response.GetResponseStream())
            stream.CopyTo(reply);
        response.Close();
        reply.Position = 0;
        responseStream = reply;
        // Any successful send resets the ping clock, so pings stop while real requests flow.
        lastPingTime = GameBase.Time;
        sendPending = false;
        PacketsSent += pendingCount;
        bytesPending = body.Length;
    }

    /// <summary>
    /// Reads every packet of the last reply and hands each to the game thread.
    /// </summary>
    static void receive()
    {
        // Takes and clears the reply so that each reply is parsed once.
        Stream stream = responseStream;
        responseStream = null;
        if (stream == null)
            return;
        // Any reply counts as a sign of life and restarts the timeout clock.
        lastResponseTime = GameBase.Time;
        LastSeen = DateTime.Now;

        SerializationReader reader = new SerializationReader(stream);
        readOffset = 0;
        // Each packet is a 2-byte type, a 4-byte length, then the payload; reading stops when
        // fewer than 6 bytes remain. A 20-byte reply holding one 10-byte payload reads 16 bytes,
        // then stops, since 16 + 6 > 20.
        while (stream.Position + 6 <= stream.Length)
        {
            RequestType type = (RequestType)reader.ReadUInt16();
            int length = reader.ReadInt32();
            byte[] payload = reader.ReadBytes(length);
            readOffset += 6 + length;
            PacketsReceived++;
            // Every packet is counted, including those dropped below.
            LastPacketId = ++NextPacketId;
            // While acceptsPackets is false, packets are counted but not handled.
            if (acceptsPackets)
                handle(type, payload);
        }
    }

    internal delegate void PacketHandler(RequestType type, SerializationReader reader);

    /// <summary>
    /// Screens listening to the server's packets; they are called on the game thread.
    /// </summary>
    internal static event PacketHandler PacketReceived;

    /// <summary>
    /// Login replies and permissions are applied at once on the calling thread, because
    /// resetConnection checks loginToken right after receive. Every other packet is scheduled onto
    /// the game thread and read there from a fresh stream over the same payload.
    /// </summary>
    static void handle(RequestType type, byte[] payload)
    {
        SerializationReader reader = new SerializationReader(new MemoryStream(payload));
        switch (type)
        {
            case RequestType.Server_LoginReply:
                int userId = reader.ReadInt32();
                // A positive user id is followed by the token; zero or a negative id means refusal
                // and leaves loginToken null.
                loginToken = userId > 0 ? reader.ReadString() : null;
                if (loginToken != null)
                {
                    GameBase.User.UserId = userId;
                    GameBase.User.Name = username;
                    // The local user is stored under its own id, so presence packets for that id
                    // update GameBase.User.
                    lock (Users)
                        UsersById[userId] = GameBase.User;
                }
                return;
            case RequestType.Server_Permissions:
                Permissions = (fenvivik_common.Permissions)reader.ReadInt32();
                return;
        }

        GameBase.Scheduler.Add(() =>
        {
            SerializationReader gameReader = new SerializationReader(new MemoryStream(payload));
            switch (type)
            {
                case RequestType.Server_UserPresence:
                    UserPresencePacket packet = new UserPresencePacket();
                    packet.ReadFromStream(gameReader);
                    // With create true, an unknown user is added and its presence requested.
                    GetUserStats(packet.presence.userId, true).ReadPresence(packet.presence, packet.lastSeen);
                    break;
                case RequestType.Server_UserQuit:
                    int quitId = gameReader.ReadInt32();
                    lock (Users)
                    {
                        // The local user is never removed from the lists.
                        if (UsersById.TryGetValue(quitId, out LobbyMatchData user) && user != GameBase.User)
                        {
                            UsersById.Remove(quitId);
                            Users.Remove(user);
                        }
                    }
                    break;
            }
            // Each listener reads the packet from its start.
            if (PacketReceived != null)
                foreach (PacketHandler listener in PacketReceived.GetInvocationList())
                {
                    gameReader.BaseStream.Position = 0;
                    listener(type, gameReader);
                }
        });
    }

    /// <summary>
    /// The known user of an id; with create, an unknown id gets a new entry whose presence is
    /// asked of the server.
    /// </summary>
    internal static LobbyMatchData GetUserStats(int userId, bool create)
    {
        lock (Users)
        {
            // Without create, an unknown id returns null.
            if (UsersById.TryGetValue(userId, out LobbyMatchData user) || !create)
                return user;
            user = new LobbyMatchData(userId);
            UsersById[userId] = user;
            Users.Add(user);
        }
        // The presence request is queued after the lock is released.
        Queue(new Request(RequestType.Client_UserPresenceRequest, userId));
        return UsersById[userId];
    }

    /// <summary>
    /// Tells the server what the user is doing; unchanged states are sent only when forced.
    /// </summary>
    internal static void UpdateStatus(bStatus status, bool force)
    {
        if (status == currentStatus && !force)
            return;
        currentStatus = status;
        GameBase.User.Status = status;
        // While not ready, the status is only stored; resetConnection sends it after the next
        // login.
        if (IsReady)
            Queue(new Request(RequestType.Client_SendStatus, (int)status));
    }

    /// <summary>
    /// Leaving gameplay puts the user back to idle.
    /// </summary>
    internal static void SetIdleStatus() => UpdateStatus(bStatus.Idle, false);

    internal static void AddStatusHandler(EventHandler handler) => statusHandler += handler;

    internal static void RemoveStatusHandler(EventHandler handler) => statusHandler -= handler;

    /// <summary>
    /// The same handler is added for both connect and disconnect, so it runs on every readiness
    /// change; IsReady tells which one it was.
    /// </summary>
    internal static void AddConnectionHandler(VoidDelegate handler)
    {
        onConnected += handler;
        onDisconnected += handler;
    }

    internal static void RemoveConnectionHandler(VoidDelegate handler)
    {
        onConnected -= handler;
        onDisconnected -= handler;
    }

    private static class EventHooks
    {
        public static VoidDelegate OnConnect;
        public static VoidDelegate OnDisconnect;
        public static VoidDelegate OnPing;
        public static VoidDelegate OnTimeout;
    }
}
