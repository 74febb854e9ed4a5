using fenvivik;

namespace fenvivik_common.Helpers
{
    /// <summary>
    /// The Discord rich presence client. It is never initialised here, so it stays unconnected
    /// until something connects it.
    /// </summary>
    public static class DiscordRPC
    {
        public static readonly global::DiscordRPC.DiscordRpcClient rpcClient = new global::DiscordRPC.DiscordRpcClient(FenvivikMain.appUserModelId);
    }
}
