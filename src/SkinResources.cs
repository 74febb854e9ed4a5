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

    /// <summary>
    /// Computed on first use of this class, so ConfigBindings must already be loaded or the root
    /// path is unavailable.
    /// </summary>
    internal static string SkinFolderPath = Path.Combine((string)ConfigBindings.SkinRootPath, StringTable.Lookup(1402490650));

    internal static Dictionary<string, Color> ColorsByName = new Dictionary<string, Color>();
    internal static Dictionary<string, Color> ComboColorLookup = new Dictionary<string, Color>();

    /// <summary>
    /// Four default combo colours; the remaining four slots hold transparent black and stand for
    /// unset entries.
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

    private static List<pTexture> loadedTextures = new List<pTexture>();

    /// <summary>
    /// Primary and highlight accents start with the same orange, 255,145,0.
    /// </summary>
    public static Color PrimaryAccentColor = new Color(255, 145, 0);
    public static Color SecondaryAccentColor = new Color(176, 102, 5);
    public static Color HighlightColor = new Color(255, 145, 0);
}
