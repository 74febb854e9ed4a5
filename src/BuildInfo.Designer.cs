using System;
using System.Reflection;
using fenvivik_common.Updater;

internal static class BuildInfo
{
    internal static Assembly executingAssembly;
    internal static byte[] magicBytes;
    internal static int buildStamp;
    internal static string releaseSuffix;
    internal static ReleaseStream releaseStream;
    private static string token;
    internal static string versionLabel;
    internal static string primaryLookupKey;
    internal static string secondaryLookupKey;
    internal static string tertiaryLookupKey;
    internal static int majorVersion;
    internal static int minorVersion;

    static BuildInfo()
    {
        executingAssembly = Assembly.GetExecutingAssembly();
        magicBytes = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        buildStamp = 20121008;
        releaseSuffix = String.Empty;
        releaseStream = ReleaseStream.WebTest;
        primaryLookupKey = StringTable.Lookup(1402554263);
        secondaryLookupKey = StringTable.Lookup(1402554240);

        foreach (AssemblyMetadataAttribute attribute in executingAssembly.GetCustomAttributes<AssemblyMetadataAttribute>())
        {
            string key = attribute.Key;
            if (key == StringTable.Lookup(1402554281))
            {
                int major;
                if (int.TryParse(attribute.Value, out major))
                    majorVersion = major;
            }
            else if (key == StringTable.Lookup(1402554199))
            {
                int minor;
                if (int.TryParse(attribute.Value, out minor))
                    minorVersion = minor;
            }
        }
    }

    /// <summary>
    /// The web server's base address, ending in a slash, from the ServerUrl setting; a local
    /// server when the setting is empty.
    /// </summary>
    internal static string GetWebUrl()
    {
        string url = ConfigBindings.ServerUrl?.Value;
        if (string.IsNullOrEmpty(url))
            url = "http://127.0.0.1:13380/";
        return url.EndsWith("/") ? url : url + "/";
    }

    internal static string GetApiEndpoint() => GetWebUrl();
}
