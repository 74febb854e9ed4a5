using System;

/// <summary>
/// The game server the client talks to, as the configured address names it.
/// </summary>
internal static class PelmerelHelper
{
    internal sealed class Server
    {
        internal string ServerName;
        internal string Url;
    }

    internal static Server CurrentServer
    {
        get
        {
            string url = ConfigBindings.ServerUrl?.Value;
            Uri uri;
            return new Server { Url = url, ServerName = Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out uri) ? uri.Host : string.Empty };
        }
    }
}
