/*
 * Tracks the selected skin. The static constructor loads the skin named in the config bindings
 * and, whenever that setting changes, reloads it and then tells the game. LoadSkin reads the
 * skin's settings file, fills the combo colours from it with built-in fallbacks, points
 * SkinFolderPath at the skin's folder and reloads textures. The version and colour queries all
 * read DefaultSkin, which LoadSkin sets on every call.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik_common.Helpers;

internal static class SkinResources
{
    private static VoidDelegate onSkinChanged;
    private static VoidDelegate onSkinLoaded;
    internal static SkinFenvivik DefaultSkin;
    internal static SkinFenvivik ActiveSkin;
    internal static List<string> SkinNames;
    internal static IColourGradient SkinLoader;
    private static HitObjectManager hitObjectManager;
    internal static pTexture CurrentTexture;
    public static bool EnableSkinCache;
    public static bool EnableSkinDebug;

    internal static string SkinFolderPath = Path.Combine((string)ConfigBindings.SkinRootPath, StringTable.Lookup(1402490650));

    internal static Dictionary<string, Color> ColorsByName = new Dictionary<string, Color>();
    internal static Dictionary<string, Color> ComboColorLookup = new Dictionary<string, Color>();

    /// <summary>
    /// Eight combo slots: four built-in colours, then four transparent black ones. LoadSkin
    /// overwrites them in place.
    /// </summary>
    internal static Color[] ComboColors = new Color[]
    {
        new Color(255, 192, 0),
        new Color(0, 202, 0),
        new Color(18, 124, 255),
        new Color(242, 24, 57),
        new Color(0, 0, 0, 0),
        new Color(0, 0, 0, 0),
        new Color(0, 0, 0, 0),
        new Color(0, 0, 0, 0)
    };
    /// <summary>
    /// The snapshot is taken when the class is initialised, before LoadSkin writes into
    /// ComboColors, so the fallbacks stay the built-in colours after any skin change.
    /// </summary>
    private static readonly Color[] defaultComboColors = (Color[])ComboColors.Clone();

    private static List<pTexture> loadedTextures = new List<pTexture>();

    public static Color PrimaryAccentColor = new Color(255, 145, 0);
    public static Color SecondaryAccentColor = new Color(176, 102, 5);
    public static Color HighlightColor = new Color(255, 145, 0);

    /// <summary>
    /// The folder holding one folder per skin; SkinFolderPath moves to the chosen skin's folder.
    /// </summary>
    internal static readonly string SkinsRoot = SkinFolderPath;

    static SkinResources()
    {
        LoadSkin(ConfigBindings.SelectedSkinName.Value);
        // The skin is reloaded before the game is notified, so the game sees the new skin.
        ConfigBindings.SelectedSkinName.ValueChanged += (s, e) =>
        {
            LoadSkin(ConfigBindings.SelectedSkinName.Value);
            fenvivik.GameBase.OnSkinChanged();
        };
    }

    internal static void EnsureLoaded()
    {
        // Loads only when no skin has been set yet.
        if (DefaultSkin == null)
            LoadSkin(ConfigBindings.SelectedSkinName.Value);
    }

    /// <summary>
    /// The names of the skin folders, sorted.
    /// </summary>
    internal static List<string> GetSkinNames()
    {
        // The list is rebuilt on every call. A missing root folder yields an empty list, and names
        // are sorted by ordinal comparison ignoring case.
        SkinNames = new List<string>();
        if (Directory.Exists(SkinsRoot))
            foreach (string folder in Directory.GetDirectories(SkinsRoot))
                SkinNames.Add(Path.GetFileName(folder));
        SkinNames.Sort(System.StringComparer.OrdinalIgnoreCase);
        return SkinNames;
    }

    /// <summary>
    /// Reads the named skin's skin.ini (no name or no file gives the built-in settings) and points
    /// texture loading at its folder.
    /// </summary>
    internal static void LoadSkin(string name)
    {
        SkinFenvivik skin = new SkinFenvivik { Version = SkinFenvivik.LatestVersion };
        // An empty or null name points at the root itself, which skips reading below and keeps the
        // built-in skin at LatestVersion. A name such as "Foo" looks for Foo/skin.ini under the
        // root.
        string folder = string.IsNullOrEmpty(name) ? SkinsRoot : Path.Combine(SkinsRoot, name);
        string ini = Path.Combine(folder, "skin.ini");
        if (folder != SkinsRoot && File.Exists(ini))
        {
            try
            {
                // A skin read from file is not preset to LatestVersion, unlike the built-in one.
                skin = new SkinFenvivik();
                skin.LoadFile(ini);
            }
            catch (IOException e)
            {
                Logger.Log("Skin " + name + " could not be read: " + e.Message, LoggingTarget.Runtime, LogLevel.Important);
            }
        }
        DefaultSkin = ActiveSkin = skin;
        SkinFolderPath = folder;
        for (int i = 0; i < ComboColors.Length; i++)
        {
            Color c;
            // Keys "Combo1" to "Combo8" fill slots 0 to 7. A skin that defines only Combo1 and
            // Combo2 keeps slots 2 to 7 from the built-in colours.
            ComboColors[i] = skin.Colours.TryGetValue("Combo" + (i + 1), out c) ? c : defaultComboColors[i];
        }
        // Textures are reloaded only after SkinFolderPath has moved. The loaded callback runs last
        // and is skipped when nothing is subscribed.
        TextureLoader.Reload(false);
        onSkinLoaded?.Invoke();
    }

    /// <summary>
    /// These tests split skins at version 2. IsWidescreen, UseNewLayout and SkinVersionAtLeast2 are
    /// true from 2 upward, and the other three only below 2. Each one needs DefaultSkin to be set.
    /// </summary>
    internal static bool IsWidescreen() => DefaultSkin.Version >= 2;

    internal static bool NeedsScoreOffset() => DefaultSkin.Version < 2;

    internal static bool UseCompactLayout() => DefaultSkin.Version < 2;

    internal static bool HasFixedArrowRotation() => DefaultSkin.Version < 2;

    internal static bool UseNewLayout() => DefaultSkin.Version >= 2;

    internal static bool SkinVersionAtLeast2() => DefaultSkin.Version >= 2;

    /// <summary>
    /// The skin's accent colour, when it sets one.
    /// </summary>
    internal static Color GetAccentColour()
    {
        Color c;
        return DefaultSkin.Colours.TryGetValue("Accent", out c) ? c : PrimaryAccentColor;
    }

    /// <summary>
    /// A colour of the skin by name, white when the skin leaves it out or it is not wanted.
    /// </summary>
    internal static Color GetSkinColour(string name, bool fromSkin)
    {
        Color c;
        // When fromSkin is false the lookup is skipped and white is returned.
        return fromSkin && DefaultSkin.Colours.TryGetValue(name, out c) ? c : Color.White;
    }
}
