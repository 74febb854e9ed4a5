/*
 * Deals names from a text file into columns, one name per click. Static settings read from a
 * config file beside the game give the number of columns and how many names each may hold.
 * Initialize checks its preconditions, loads the names and calls Prepare, which shuffles them and
 * builds the columns and the draw button whose clicks run drawNext.
 */
using System.Collections.Generic;
using System.IO;
using fenvivik.Helpers;

internal sealed partial class StartupChecker : ContainerComponent
{
    /// <summary>
    /// Built from the static Prepare() overload, which returns the config file's path.
    /// </summary>
    private static fenvivik_common.Helpers.pConfigManager cfg = new fenvivik_common.Helpers.pConfigManager(Prepare(), false);

    internal static float scaleFactor = 1.1f;
    /// <summary>
    /// The number of columns, default 4, passed through FactorialTable.Clamp with bounds 1 and 20.
    /// </summary>
    internal static int density = FactorialTable.Clamp(cfg.GetValue(StringTable.Lookup(1402529329), 4), 1, 20);
    /// <summary>
    /// Names per column, default 8, with bounds 2 and 26; drawNext stops once every column is full.
    /// </summary>
    int height = FactorialTable.Clamp(cfg.GetValue(StringTable.Lookup(1402529342), 8), 2, 26);

    readonly SpriteManager2 spriteManager = new SpriteManager2(true);
    List<string> names = new List<string>();
    List<KeyColumn> columns = new List<KeyColumn>();
    BeatmapTreeComponent treeView;
    int selectedIndex;
    ArrowSelector selector;

    bool pending = true;

    internal StartupChecker(fenvivik.GameBase c)
        : base(c)
    {
    }

    public override void Initialize()
    {
        // Each failing check here shows a message and ends the process.
        if (!ConfigBindings.EnableBgVideo || !ConfigBindings.EnableWarnings) { TopMostMessageBox.Show(StringTable.Lookup(1402529761)); fenvivik.FenvivikMain.KillCurrentProcess(); return; }
        int u = 10000;
        // Waits for the session by sleeping 50 ms at a time on this thread, at most 199 times,
        // about 10 seconds.
        while (!BanchoSession.IsReady && (u -= 50) > 0)
        { System.Threading.Thread.Sleep(50); }
        if (!BanchoSession.IsReady) { TopMostMessageBox.Show(StringTable.Lookup(1402529651)); fenvivik.FenvivikMain.KillCurrentProcess(); return; }
        if (!File.Exists(GetDataPath())) { TopMostMessageBox.Show(StringTable.Lookup(1402534111)); fenvivik.FenvivikMain.KillCurrentProcess(); return; }
        // Requires one permission bit; without it the process ends.
        if (((int)(fenvivik_common.Permissions)BanchoSession.Permissions & 32) == 0) { TopMostMessageBox.Show(StringTable.Lookup(1402534081)); fenvivik.FenvivikMain.KillCurrentProcess(); return; }

        // Names must be loaded before Prepare, which shuffles them and shows their count.
        LoadData();
        Prepare(true);
        base.Initialize();
    }

    public override void Update()
    {
        base.Update();
        treeView.Update();
    }

    public override void Draw()
    {
        base.Draw();

        treeView.Draw();
        spriteManager.Draw();
    }

    /// <summary>
    /// The drawings screen's config file; its presence starts the drawings screen.
    /// </summary>
    internal static string GetDrawingsFlagPath() => Path.Combine(fenvivik_common.Helpers.ConfigManagerCompact.BaseDirectory ?? string.Empty, @"drawings.cfg");

    static string Prepare() => GetDrawingsFlagPath();

    /// <summary>
    /// The names to draw, one a line.
    /// </summary>
    static string GetDataPath() => Path.Combine(fenvivik_common.Helpers.ConfigManagerCompact.BaseDirectory ?? string.Empty, @"drawings.txt");

    void LoadData()
    {
        names.Clear();
        // Lines are trimmed and blank ones dropped.
        foreach (string line in File.ReadAllLines(GetDataPath()))
            if (line.Trim().Length > 0)
                names.Add(line.Trim());
    }

    /// <summary>
    /// Lays out the empty groups and the draw button, which shows how many names are left;
    /// shuffle mixes the names first.
    /// </summary>
    void Prepare(bool shuffle)
    {
        if (shuffle)
        {
            System.Random random = new System.Random();
            // Fisher–Yates shuffle: each position from the end swaps with a random one at or
            // before it.
            for (int i = names.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                string name = names[i];
                names[i] = names[j];
                names[j] = name;
            }
        }
        columns.Clear();
        for (int i = 0; i < density; i++)
            columns.Add(new KeyColumn(spriteManager, i));
        selectedIndex = 0;
        // With no names the button does nothing from the start.
        pending = names.Count > 0;
        selector = new ArrowSelector(names.Count.ToString(), new Microsoft.Xna.Framework.Vector2(540f, 440f), new Microsoft.Xna.Framework.Vector2(90f, 20f), 1.02f, Microsoft.Xna.Framework.Graphics.Color.Orange, drawNext, true, false, null, true);
        spriteManager.Add<Sprite>(selector.Sprites);
        treeView = new BeatmapTreeComponent(fenvivik.GameBase.Instance);
    }

    /// <summary>
    /// Puts the next name into the next group in turn, until the names run out or every group
    /// holds height names.
    /// </summary>
    void drawNext(object sender, System.EventArgs e)
    {
        if (!pending)
            return;
        // Round robin: with 4 columns, the 1st, 5th and 9th names go to the first column.
        columns[selectedIndex % columns.Count].Add(names[0]);
        names.RemoveAt(0);
        selectedIndex++;
        // With 4 columns of 8 the draw stops after 32 names, even if more remain.
        pending = names.Count > 0 && selectedIndex < columns.Count * height;
        selector.Label.Text = names.Count.ToString();
        if (!pending)
            selector.Disable();
    }

    protected override void Dispose(bool disposing)
    {
        treeView?.Dispose();
        spriteManager.Dispose();
        base.Dispose(disposing);
    }
}
