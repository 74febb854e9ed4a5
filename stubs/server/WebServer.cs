// Web endpoints stand-in: beatmap listing, download, online scores, error reports and beatmap submission, answered
// from a folder of beatmap sets (.osz/.zip/.osz2 archives or folders of .osu files) and from what clients send.
//   GET  /web/fenvivik-search.php?q=&m=&p=  -> total count, then one '|' line per set (q: words that must all appear in
//        artist, title, creator, tags or id; a 32-digit query is one of the client's hidden preset lists: all sets)
//   GET  /<download path>                   -> the main .osu of the set listed last, when that listing held one set
//   GET  /web/fenvivik-osz2-getscores.php?hash=&username= -> status line, rank, message, rating, own best, scores
//   POST /web/fenvivik-osz2-getscores.php?hash=  body "player|score|combo|300|100|50|miss|katu|geki|perfect|mods"
//        -> the player's place among the beatmap's scores
//   POST /web/fenvivik-error.php            JSON error report, printed and kept
//   POST /<submission path>?s=&u=           a set package (zip), saved in the folder as <set id>.osz2 and listed
//   GET  /<rank path><user>..<hash>          the user's place among the beatmap's scores (0: none), for the results screen
//   GET  /web/thumb/<set id>                the set's first image
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

internal static class WebServer
{
    // Paths the client builds from its hidden strings (StringTable.Lookup(id) is id.ToString("D32")).
    static readonly string DownloadPath = "/" + 1402589154.ToString("D32"), SubmitPath = "/" + 1402588678.ToString("D32"), RankPath = "/" + 1402504404.ToString("D32");
    const int PageSize = 100;

    internal sealed class Set
    {
        public int Id;
        public string Title = "", Artist = "", Creator = "", Tags = "", MainFile;
        public DateTime Date;
        public readonly List<int> Modes = new List<int>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, int> BeatmapIds = new Dictionary<string, int>();
        public string Name => Id + " " + Artist + " - " + Title;
    }

    internal static string Folder;
    static List<Set> lastListing = new List<Set>();
    /// <summary>
    /// Scores, like the error reports below, are held only in memory and are lost when the process
    /// exits, while the real score service keeps them.
    /// </summary>
    static readonly Dictionary<string, List<string[]>> scores = new Dictionary<string, List<string[]>>();
    static readonly List<string> errorReports = new List<string>();

    internal static bool Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        var query = request.QueryString;
        byte[] body = null;
        if (request.HttpMethod == "POST")
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

        string reply;
        if (path == "/web/fenvivik-search.php")
            reply = Search(query["q"] ?? "", query["m"], int.TryParse(query["p"], out int page) ? page : 0);
        else if (path.StartsWith(DownloadPath))
        {
            if (lastListing.Count != 1)
            {
                Console.WriteLine("download: the URL names no set and the last listing held " + lastListing.Count);
                context.Response.StatusCode = 404;
                return true;
            }
            Set set = lastListing[0];
            Console.WriteLine("download " + set.Name);
            Send(context, set.Files[set.MainFile]);
            return true;
        }
        else if (path == "/web/fenvivik-osz2-getscores.php")
            reply = body != null ? SubmitScore(query["hash"], Encoding.UTF8.GetString(body)) : Scores(query["hash"] ?? "", query["username"] ?? "");
        else if (path == "/web/fenvivik-error.php" && body != null)
        {
            lock (errorReports)
                errorReports.Add(Encoding.UTF8.GetString(body));
            Console.WriteLine("error report " + errorReports.Count + ": " + Encoding.UTF8.GetString(body));
            reply = "ok";
        }
        else if (path.StartsWith(RankPath))
        {
            // <user>, <password> and <beatmap hash> follow the three hidden parts of the address.
            string rest = path.Substring(RankPath.Length), user = rest.Split(new[] { 1402504441.ToString("D32") }, StringSplitOptions.None)[0];
            string hash = rest.Substring(rest.IndexOf(1402504431.ToString("D32")) + 32);
            lock (scores)
                reply = (scores.TryGetValue(hash, out var list) ? list.FindIndex(x => x[0] == user) + 1 : 0).ToString();
        }
        else if (path == SubmitPath && body != null)
            reply = Submit(body, int.TryParse(query["s"], out int setId) ? setId : 0, query["u"], "http://" + request.Url.Authority);
        else if (path.StartsWith("/web/thumb/"))
        {
            Set set = LoadSets().FirstOrDefault(s => "/web/thumb/" + s.Id == path);
            string image = set?.Files.Keys.FirstOrDefault(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
            if (image == null)
            {
                context.Response.StatusCode = 404;
                return true;
            }
            Send(context, set.Files[image]);
            return true;
        }
        else
            return false;
        Send(context, Encoding.UTF8.GetBytes(reply));
        return true;
    }

    static void Send(HttpListenerContext context, byte[] data)
    {
        context.Response.ContentLength64 = data.Length;
        context.Response.OutputStream.Write(data, 0, data.Length);
    }

    internal static string Search(string q, string mode, int page)
    {
        string[] words = q.Length == 32 && q.All(char.IsDigit) ? new string[0] : q.ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        List<Set> found = LoadSets().Where(s => words.All((s.Id + " " + s.Artist + " " + s.Title + " " + s.Creator + " " + s.Tags).ToLowerInvariant().Contains)
            && (!int.TryParse(mode, out int m) || m < 0 || s.Modes.Contains(m))).OrderByDescending(s => s.Date).ToList();
        lastListing = found;
        Console.WriteLine("search \"" + q + "\": " + found.Count + " sets");
        StringBuilder sb = new StringBuilder().Append(found.Count).Append('\n');
        foreach (Set s in found.Skip(page * PageSize).Take(PageSize))
        {
            int plays = s.Files.Keys.Where(f => f.EndsWith(".osu")).Sum(f => scores.TryGetValue(Md5(s.Files[f]), out var l) ? l.Count : 0);
            sb.Append(string.Join("|", s.Name.Replace('|', ' ') + ".osu", s.Title, s.Artist, s.Creator, "0", "0", s.Date.ToString("yyyy-MM-dd"), s.Id, plays, "0", "0", "0", "", s.Tags.Replace(' ', ','))).Append('\n');
        }
        return sb.ToString();
    }

    static string SubmitScore(string hash, string line)
    {
        string[] f = line.Trim().Split('|');
        if (string.IsNullOrEmpty(hash) || f.Length != 11 || !f.Skip(1).All(v => int.TryParse(v, out _)))
            return "error: a score is player|score|combo|300|100|50|miss|katu|geki|perfect|mods";
        lock (scores)
        {
            if (!scores.TryGetValue(hash, out var list))
                scores[hash] = list = new List<string[]>();
            string[] old = list.FirstOrDefault(s => s[0] == f[0]);
            if (old == null || long.Parse(old[1]) < long.Parse(f[1]))
            {
                list.Remove(old);
                list.Add(f.Concat(new[] { DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() }).ToArray());
            }
            list.Sort((a, b) => long.Parse(b[1]).CompareTo(long.Parse(a[1])));
        }
        Console.WriteLine("score " + f[0] + " " + f[1] + " on " + hash);
        lock (scores)
            return (scores[hash].FindIndex(s => s[0] == f[0]) + 1).ToString();
    }

    internal static string Scores(string hash, string user)
    {
        int setId = 0, beatmapId = 0;
        bool known = false;
        foreach (Set s in LoadSets())
            foreach (var file in s.Files.Where(x => x.Key.EndsWith(".osu") && Md5(x.Value) == hash))
            {
                known = true;
                setId = s.Id;
                beatmapId = s.BeatmapIds[file.Key];
            }
        List<string[]> list;
        lock (scores)
            list = scores.TryGetValue(hash, out var l) ? l.ToList() : new List<string[]>();
        if (!known && list.Count == 0)
            return "error|false";
        Func<string[], int, string> format = (s, i) => string.Join("|", s.Take(11)) + "|" + (i + 1) + "|" + s[11];
        int own = list.FindIndex(s => s[0] == user);
        StringBuilder sb = new StringBuilder("0|true|" + setId + "|" + beatmapId + "|" + list.Count + "\n" + (own + 1) + "\n\n0\n");
        sb.Append(own < 0 ? "" : format(list[own], own)).Append('\n');
        for (int i = 0; i < list.Count; i++)
            sb.Append(format(list[i], i)).Append('\n');
        return sb.ToString();
    }

    static string Submit(byte[] package, int setId, string user, string host)
    {
        Set set;
        using (ZipArchive zip = new ZipArchive(new MemoryStream(package)))
            set = Read(zip.Entries.Where(e => e.Name.Length > 0).ToDictionary(e => e.FullName, e => { using (MemoryStream ms = new MemoryStream()) { e.Open().CopyTo(ms); return ms.ToArray(); } }), DateTime.Now);
        if (set.MainFile == null)
            return "0\n\nthe package holds no beatmap";
        if (setId <= 0)
            setId = LoadSets().Select(s => s.Id).DefaultIfEmpty(0).Max() + 1;
        File.WriteAllBytes(Path.Combine(Folder, setId + ".osz2"), package);
        Console.WriteLine("submitted set " + setId + " by " + user + ": " + set.Artist + " - " + set.Title);
        return setId + "\n" + host + "/web/fenvivik-search.php?q=" + setId + "\n" + set.Files.Keys.Count(f => f.EndsWith(".osu")) + " difficulties submitted as set " + setId;
    }

    /// <summary>
    /// The folder's sets as they are now; ids from BeatmapSetID, else a numeric name, else after the highest id.
    /// </summary>
    internal static List<Set> LoadSets()
    {
        List<Set> sets = new List<Set>();
        if (Folder == null || !Directory.Exists(Folder))
            return sets;
        foreach (string entry in Directory.GetFileSystemEntries(Folder).OrderBy(e => e, StringComparer.Ordinal))
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            try
            {
                if (Directory.Exists(entry))
                    foreach (string f in Directory.GetFiles(entry, "*", SearchOption.AllDirectories))
                        files[f.Substring(entry.Length + 1).Replace('\\', '/')] = File.ReadAllBytes(f);
                else if (new[] { ".osz", ".osz2", ".zip" }.Contains(Path.GetExtension(entry).ToLowerInvariant()))
                    using (ZipArchive zip = ZipFile.OpenRead(entry))
                        foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.Name.Length > 0))
                            using (MemoryStream ms = new MemoryStream())
                            {
                                e.Open().CopyTo(ms);
                                files[e.FullName] = ms.ToArray();
                            }
            }
            catch (InvalidDataException)
            {
                continue;
            }
            Set set = Read(files, File.GetLastWriteTime(entry));
            if (set.MainFile == null)
                continue;
            if (set.Id <= 0)
                int.TryParse(Path.GetFileNameWithoutExtension(entry), out set.Id);
            sets.Add(set);
        }
        int next = sets.Select(s => s.Id).DefaultIfEmpty(0).Max();
        foreach (Set s in sets.Where(s => s.Id <= 0))
            s.Id = ++next;
        return sets;
    }

    static Set Read(Dictionary<string, byte[]> files, DateTime date)
    {
        Set set = new Set { Date = date };
        foreach (var file in files.OrderBy(f => f.Key, StringComparer.Ordinal))
        {
            set.Files[file.Key] = file.Value;
            if (!file.Key.EndsWith(".osu", StringComparison.OrdinalIgnoreCase))
                continue;
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(file.Value).Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !values.ContainsKey(line.Remove(colon).Trim()))
                    values[line.Remove(colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            Func<string, string> get = k => values.TryGetValue(k, out string v) ? v : "";
            int.TryParse(get("BeatmapID"), out int beatmapId);
            set.BeatmapIds[file.Key] = beatmapId;
            set.Modes.Add(int.TryParse(get("Mode"), out int mode) ? mode : 0);
            if (set.MainFile != null)
                continue;
            set.MainFile = file.Key;
            set.Title = get("Title");
            set.Artist = get("Artist");
            set.Creator = get("Creator");
            set.Tags = get("Tags");
            int.TryParse(get("BeatmapSetID"), out set.Id);
        }
        return set;
    }

    internal static string Md5(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
            return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
    }
}
