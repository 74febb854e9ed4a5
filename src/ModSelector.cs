using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common;
using fenvivik_common.Helpers;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik.Input;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
internal sealed partial class ModSelector
{
    public ModSelector(Vector2 position, params Mods[] mods)
    {
        ModList = new List<Mods>(mods);
        foreach (Mods mTemp in mods)
        {
            // The icon texture name is the mod name in lower case after "selection-". Each
            // sprite's Variant keeps its mod value.
            Sprite mSprite = new Sprite(TextureLoader.Load("selection-" + mTemp.ToString().ToLower(), SkinSource.All, null), SpriteType.Back, Anchor.Centre, 0, position, 0.94f, true, Color.TransparentWhite, null);
            mSprite.Variant = (int)mTemp;
            mSprite.AddClickHandler(ModCache.ClickHandler ?? (ModCache.ClickHandler = new EventHandler(ModCache.Instance.lsf)));
            mSprite.AddHoverHandler(lsa);
            mSprite.IsClickable = true;
            // Outside Fenvivik mode, the mode-specific text is tried first. When that key is missing,
            // the parse throws, the text stays null, and the generic key is tried instead.
            if (Player.GetCurrentMode() != PlayModes.Fenvivik)
            {
                try
                {
                    mSprite.HoverText = LocalisationManager.GetString((FenvivikString)Enum.Parse(typeof(FenvivikString), "mod_" + mTemp.ToString() + "_m" + Player.GetCurrentMode().ToString()));
                }
                catch
                {
                }
            }
            if (mSprite.HoverText == null)
            {
                try
                {
                    mSprite.HoverText = LocalisationManager.GetString((FenvivikString)Enum.Parse(typeof(FenvivikString), "mod_" + mTemp.ToString()));
                }
                catch
                {
                }
            }
            ModSprites.Add(mSprite);
        }
        // The star is added last and starts hidden, so it is drawn above the mod icons.
        starSprite = new Sprite(TextureLoader.Load("star", SkinSource.Fenvivik, null), Anchor.Centre, position, 0.99f, true, Color.SkyBlue);
        starSprite.Opacity = 0;
        starSprite.Additive = true;
        ModSprites.Add(starSprite);
    }
    private Sprite starSprite;

    [Serializable]
    private sealed partial class ModCache
    {
        public static readonly ModCache Instance = new ModCache();
        public static EventHandler ClickHandler;
        public static Action<Sprite> ApplyModSprite;
    }

    internal List<Sprite> ModSprites = new List<Sprite>();
    public Mods ActiveMods;
    internal List<Mods> ModList;
    internal EventHandler SelectionChanged;

    private sealed class ModHolder
    {
        public Mods Mod;
    }
}
