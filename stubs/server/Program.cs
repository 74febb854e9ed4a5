// Updater web stand-in: serves on 127.0.0.1:<port> what CommonUpdater asks for, from a release folder.
// Usage: mono server.exe <port> [release folder] [beatmap folder] [tournament managers, comma-separated]. For a
// stream, the release folder's subfolder of that name is used when present, else the folder itself. POSTs to the root
// go to the game server (GameServer.cs), the beatmap and score endpoints to WebServer.cs.
//   GET /web/check-updates.php?action=check&stream=S  -> one "path<TAB>md5<TAB>size" line per file
//   GET /web/check-updates.php?action=get&stream=S&file=P -> the file's bytes
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

internal static class Program
{
    private static string root;

    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: server.exe <port> [release folder] [beatmap folder] [tournament managers, comma-separated]");
            return 2;
        }

        root = Path.GetFullPath(args.Length > 1 ? args[1] : "release");
        WebServer.Folder = Path.GetFullPath(args.Length > 2 ? args[2] : "beatmaps");
        Directory.CreateDirectory(WebServer.Folder);
        if (args.Length > 3)
            GameServer.TournamentManagers.UnionWith(args[3].Split(','));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0] + ", serving " + root + " and the beatmaps of " + WebServer.Folder);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        var query = context.Request.QueryString;
        if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/")
        {
            GameServer.Handle(context);
            return;
        }
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);

        if (context.Request.Url.AbsolutePath != "/web/check-updates.php")
        {
            if (!WebServer.Handle(context))
                context.Response.StatusCode = 404;
            return;
        }

        string folder = StreamFolder(query["stream"]);
        byte[] body;
        switch (query["action"])
        {
            case "check":
                StringBuilder list = new StringBuilder();
                if (Directory.Exists(folder))
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        list.Append(file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
                            .Append('\t').Append(Md5(data)).Append('\t').Append(data.Length).Append('\n');
                    }
                body = Encoding.UTF8.GetBytes(list.ToString());
                break;
            case "get":
                string path = Path.GetFullPath(Path.Combine(folder, query["file"] ?? string.Empty));
                if (!path.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.ReadAllBytes(path);
                break;
            default:
                context.Response.StatusCode = 400;
                return;
        }

        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    private static string StreamFolder(string stream)
    {
        if (!string.IsNullOrEmpty(stream) && stream.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && stream != "..")
        {
            string sub = Path.Combine(root, stream);
            if (Directory.Exists(sub))
                return sub;
        }
        return root;
    }

    private static string Md5(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            StringBuilder sb = new StringBuilder(32);
            foreach (byte b in md5.ComputeHash(data))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
