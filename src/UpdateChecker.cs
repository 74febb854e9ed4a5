/*
 * Holds check settings: enabled by default, with a 300000 ms (5 minute) interval, plus a server
 * list, a callback slot and a task field. defaultServers seeds one host-and-path entry from the
 * string table.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed class UpdateChecker
{
    internal delegate void ServerCallback(ServerEntry entry);

    internal bool IsEnabled = true;
    internal int IntervalMs = 300000;

    private ServerCallback callback;

    private List<ServerEntry> servers = new List<ServerEntry>();
    private Task checkTask;

    internal sealed class ServerEntry
    {
        public string Host;
        public string Path;
    }

    private static List<ServerEntry> defaultServers = new List<ServerEntry> { new ServerEntry { Host = StringTable.Lookup(1402560768), Path = StringTable.Lookup(1402560820) } };

    private sealed class ProcessHolder
    {
        public System.Diagnostics.Process ChildProcess;
    }
}
