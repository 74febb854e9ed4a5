/*
 * One button that cycles through a list of mods. Every mod gets a sprite at the same position, and
 * only the active one is visible and clickable; when none is active, the first one shows dimmed. A
 * click on any of them calls Cycle through a shared static handler, which advances ActiveMods,
 * refreshes the sprites and raises SelectionChanged.
 */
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
            // The texture name is "selection-" plus the mod name in lower case, and each sprite
            // starts fully transparent until UpdateSprites fades one in.
            Sprite mSprite = new Sprite(TextureLoader.Load("selection-" + mTemp.ToString().ToLower(), SkinSource.All, null), SpriteType.Back, Anchor.Centre, 0, position, 0.94f, true, Color.TransparentWhite, null);
            // Variant stores the mod's value; UpdateSprites matches against it to decide which
            // sprite shows.
            mSprite.Variant = (int)mTemp;
            // The handler delegate is made once and cached in a static field, so all selectors
            // share it.
            mSprite.AddClickHandler(ModCache.ClickHandler ?? (ModCache.ClickHandler = new EventHandler(ModCache.Instance.OnModClick)));
            mSprite.AddHoverHandler(OnModHover);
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
        starSprite = new Sprite(TextureLoader.Load("star", SkinSource.Fenvivik, null), Anchor.Centre, position, 0.99f, true, Color.SkyBlue);
        starSprite.Opacity = 0;
        starSprite.Additive = true;
        // The star sprite lives in the same list, and UpdateSprites skips it when matching mods.
        ModSprites.Add(starSprite);
    }
    private Sprite starSprite;

    [Serializable]
    private sealed partial class ModCache
    {
        public static readonly ModCache Instance = new ModCache();
        public static EventHandler ClickHandler;
        public static Action<Sprite> ApplyModSprite;

        internal void OnModClick(object sender, EventArgs e)
        {
            // A sender whose Parent is not a ModSelector is ignored.
            ModSelector selector = ((Sprite)sender).Parent as ModSelector;
            if (selector != null)
                selector.Cycle();
        }
    }

    internal List<Sprite> ModSprites = new List<Sprite>();
    public Mods ActiveMods;
    internal List<Mods> ModList;
    internal EventHandler SelectionChanged;

    private sealed class ModHolder
    {
        public Mods Mod;
    }

    /// <summary>
    /// A click moves to the next mod of the list; after the last one the selector is off again.
    /// </summary>
    internal void Cycle()
    {
        // With ModList [A, B]: None gives index -1 and picks A, A picks B, and B gives index 2,
        // which is not below 2, so it goes back to None. A mod missing from the list also gives -1
        // and restarts at A.
        int index = ActiveMods == Mods.None ? -1 : ModList.IndexOf(ActiveMods);
        ActiveMods = index + 1 < ModList.Count ? ModList[index + 1] : Mods.None;
        UpdateSprites();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The active mod's icon shows fully with the star behind it; when off, the first icon shows dimmed.
    /// </summary>
    internal void UpdateSprites()
    {
        foreach (Sprite s in ModSprites)
        {
            if (s == starSprite)
                continue;
            // When nothing is active the first listed mod's sprite stays shown, so ModList needs
            // at least one entry here.
            bool shown = ActiveMods == Mods.None ? s.Variant == (int)ModList[0] : s.Variant == (int)ActiveMods;
            s.Tint = Color.White;
            s.FadeTo(shown ? (ActiveMods == Mods.None ? 0.5f : 1f) : 0f, 100, EasingType.None);
            s.IsClickable = shown;
        }
        starSprite.FadeTo(ActiveMods == Mods.None ? 0f : 0.6f, 100, EasingType.None);
    }

    private void OnModHover(object sender, EventArgs e)
    {
        Sprite sprite = (Sprite)sender;
        // Hovering pops the sprite to 110% and eases it back to full size over 200 ms.
        sprite.Transformations.Add(new Transformation(TransformType.Scale, 1.1f, 1f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 200, EasingType.Out));
    }
}
