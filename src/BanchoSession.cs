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
    static int lastPingTime;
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
    static ConcurrentQueue<Request> requestQueue = new ConcurrentQueue<Request>();
    static int retryDelay = 3000;
    static bool allowReconnect = true;
    internal static Obfuscated<fenvivik_common.Permissions> Permissions = (Obfuscated<fenvivik_common.Permissions>)fenvivik_common.Permissions.None;
    internal static int TimeoutMs = 80000;
    static bBuffer receiveBuffer = new bBuffer(new byte[32768], 0, 32768);
    static bool acceptsPackets = true;
    internal static Dictionary<int, LobbyMatchData> UsersById = new Dictionary<int, LobbyMatchData>(16384);
    internal static List<LobbyMatchData> Users = new List<LobbyMatchData>(16384);
    static bool needsUserList = true;
    static SerializationWriter writer = new SerializationWriter(new MemoryStream());
    static int maxPacketSize = 8192;
    static bool useCompression = true;

    static async Task ConnectionLoop(CancellationToken token)
    {
        // Resets both state and connection before the first pass so the loop starts from a known
        // state.
        resetState();
        resetConnection();

        while (!token.IsCancellationRequested)
        {
            // When offline or without a network, the session is dropped once, while it is ready.
            if (IsOffline || !GameBase.HasNetworkConnection())
            {
                GameBase.OnlineIndicator.SetConnected(false);
                if (IsReady)
                    disconnect(true);
            }
            else if (ForceReconnect || GameBase.Time - lastResponseTime > TimeoutMs)
            {
                if (IsReady)
                    showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                resetConnection();
            }

            // While not ready it polls every 50 ms, or every 1 s when offline, without sending.
            if (!IsReady)
            {
                await Task.Delay(!GameBase.HasNetworkConnection() || IsOffline ? 1000 : 50, token);
                continue;
            }

            // A requested disconnect skips send and receive for this pass.
            if (disconnectRequested)
            {
                disconnect();
                continue;
            }

            prepareRequest();

            try
            {
                send(false);
                receive();
            }
            catch (Exception e)
            {
                // Marks failure first, so each branch below acts on a failed session.
                markFailed(true);

                HttpWebResponse response = (e as WebException)?.Response as HttpWebResponse;
                // A non-HTTP error is treated as OK and falls to the default branch.
                HttpStatusCode status = response == null ? HttpStatusCode.OK : response.StatusCode;

                switch (status)
                {
                    case HttpStatusCode.Forbidden:
                        showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                        break;
                    // Status 520 is dropped without a message or backoff, but is still logged
                    // below.
                    case (HttpStatusCode)520:
                        break;
                    default:
                        // Socket and web errors retry without a message; other errors raise the
                        // delay by 1.5x up to 120 s, e.g. 3000 to 4500 to 6750.
                        if (!(e is SocketException) && !(e is WebException))
                        {
                            Logger.Log($"{StringTable.Lookup(1402544115)}{e}", LoggingTarget.Runtime, LogLevel.Important);
                            showConnectionError(LocalisationManager.GetString(FenvivikString.BanchoSession_ConnectionFailed), retryDelay);
                            retryDelay = Math.Min(120000, (int)(retryDelay * 1.5));
                        }
                        break;
                }

                Logger.Log($"{StringTable.Lookup(1402544022)}{e}", LoggingTarget.Network, LogLevel.Important);

                // After a failure, waits 500 ms before the usual 20 ms pause.
                await Task.Delay(500, token);
            }

            // Paces each successful pass at about 20 ms.
            await Task.Delay(20, token);
        }
    }

    /// <summary>
    /// Holds hooks for connect, disconnect, ping and timeout events.
    /// </summary>
    private static class EventHooks
    {
        public static VoidDelegate OnConnect;
        public static VoidDelegate OnDisconnect;
        public static VoidDelegate OnPing;
        public static VoidDelegate OnTimeout;
    }
}
