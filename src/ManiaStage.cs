/*
 * Builds a mania playfield stage and, when the skin splits stages, a chain of further stages
 * linked through nextStage. The constructor creates the sprite layers and skin sprites, fits a
 * width scale so the first stage stays on screen, and creates its ManiaColumn objects. It then
 * builds the next stage to its right and appends that stage's columns, so the first stage's
 * Columns lists every column. A headless stage skips all sprites and keeps only the layout and
 * columns. Vertical positions come from a 480-high layout through ScaleY, mirrored on upside-down
 * skins.
 */
using System.Collections.Generic;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed partial class ManiaStage : IEnumerable<ManiaStage>, System.IDisposable
{
    private int startColumn;
    private int stageNumber;
    private ManiaStage nextStage;
    internal SkinMania skin;
    internal SpriteManager2 backgroundSprites;
    internal SpriteManager2 overlaySprites;
    internal SpriteManager2 effectSprites;
    internal SpriteManager2 hitAreaSprites;
    internal ArrowPairIntro hitLighting;
    private Sprite stageRight;
    private Sprite stageHint;
    private AnimatedSprite2 stageBottom;
    private Sprite judgementLine;
    private Sprite warningRight;
    private AnimatedSprite2 hitBurst;
    private Sprite hiddenCover;
    private Sprite hiddenFade;
    internal float stageWidth;
    private float widthScale;
    private bool pendingRefresh;
    private bool hiddenActive;
    private bool warningVisible;
    private float scrollOffset;
    private float heightScale;
    private float lastTop;
    /// <summary>
    /// Index n holds the Key n mod for n from 1 to 9; index 0 is null and GetKeyCount starts at 1,
    /// so it is never read.
    /// </summary>
    private static System.Nullable<fenvivik_common.Mods>[] modsCache;
    /// <summary>
    /// Frame textures for each of the six note keys, filled in the constructor.
    /// </summary>
    private Dictionary<string, fenvivik.Graphics.pTexture[]> noteTextures = new Dictionary<string, fenvivik.Graphics.pTexture[]>(6);
    internal List<ManiaColumn> columns = new List<ManiaColumn>();

    internal ManiaStage(SkinMania skin, bool headless = false, float offset = 0f, float height = 480f, float left = float.NaN, float widthScale = 1f, int stageIndex = 0, int firstColumn = 0)
    {
        // Height, stage number and first column are stored first because GetTop, ScaleY,
        // GetStageIndex and GetColumnCount read them below.
        this.SetHeadless(headless);
        this.SetHeight(height);
        this.skin = skin;
        stageNumber = stageIndex;
        this.SetStartColumn(firstColumn);

        Sprite border;
        bool hidden;
        float totalWidth;
        int column;
        int columnIndex;

        if (!headless)
        {
            backgroundSprites = new SpriteManager2(true);
            overlaySprites = new SpriteManager2(true);
            effectSprites = new SpriteManager2(true);
            hitAreaSprites = new SpriteManager2(true);

            stageHint = new Sprite(skin.GetTexture(StringTable.Lookup(1402506413), StringTable.Lookup(1402506333), GetSkinSource()), SpriteType.Stage, Anchor.CentreLeft, Origin2.Gameplay, new Vector2(0f, GetHitPosition()), 0.62f, true, Color.White, null);
            stageHint.Opacity = 0.9f;
            stageHint.Size = new Vector2(0f, 0.9f);
            stageHint.Scale = 1.6026f;
            stageHint.SetFlipVertical(IsFlipped());
            backgroundSprites.Add(stageHint);

            border = new Sprite(skin.GetTexture(StringTable.Lookup(1402506310), StringTable.Lookup(1402506358), GetSkinSource()), SpriteType.Stage, Anchor.TopRight, Origin2.Gameplay, new Vector2(0.05f, GetTop()), 0.8f, true, Color.White, null);
            // The panel border is stretched so its texture height spans the stage height.
            border.Size = new Vector2(GetPanelWidth(), GetHeight() / border.TextureHeight * 1.6f);
            overlaySprites.Add(border);

            stageRight = new Sprite(skin.GetTexture(StringTable.Lookup(1402506271), StringTable.Lookup(1402506254), GetSkinSource()), SpriteType.Stage, Anchor.TopLeft, Origin2.Gameplay, new Vector2(0.05f, GetTop()), 0.8f, true, Color.White, null);
            stageRight.Size = new Vector2(GetPanelWidth(), GetHeight() / stageRight.TextureHeight * 1.6f);
            overlaySprites.Add(stageRight);

            fenvivik.Graphics.pTexture[] bottomTextures = skin.GetTextures(StringTable.Lookup(1402506294), StringTable.Lookup(1402506276), GetSkinSource());
            // A skin without bottom frames gets no stageBottom; the layout code below checks it
            // for null.
            if (bottomTextures != null && bottomTextures.Length != 0)
            {
                stageBottom = new AnimatedSprite2(bottomTextures, SpriteType.Stage, FlipAnchor(Anchor.BottomCentre), Origin2.Gameplay, new Vector2(0f, GetBottomOffset()), 0.94f, true, Color.White);
                stageBottom.SetFrameDelay(16.66666603088379);
                stageBottom.Scale = 1.6f;
                effectSprites.Add(stageBottom);
            }

            if (skin.JudgementLine)
            {
                judgementLine = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Stage, FlipAnchor(Anchor.TopLeft), Origin2.Gameplay, new Vector2(0f, GetHitPosition()), 0.62f, true, skin.GetColour(StringTable.Lookup(1402506699)), null);
                judgementLine.Opacity = 0.9f;
                judgementLine.Size = new Vector2(0f, 0.7f);
                judgementLine.Scale = 1.6026f;
                backgroundSprites.Add(judgementLine);
            }

            // The two edge sprites share one texture turned a quarter turn in opposite directions;
            // each is stretched so the texture width spans the stage height.
            border = new Sprite(TextureLoader.Load(StringTable.Lookup(1402506125), SkinSource.Fenvivik, null), SpriteType.Stage, Anchor.BottomRight, Origin2.Gameplay, new Vector2(0f, GetTop()), 0.5f, true, Color.TransparentWhite, null);
            border.Rotation = -1.5707964f;
            border.Size = new Vector2(GetHeight() / border.TextureWidth, 0.27f) * 1.6f;
            overlaySprites.Add(border);

            warningRight = new Sprite(TextureLoader.Load(StringTable.Lookup(1402506125), SkinSource.Fenvivik, null), SpriteType.Stage, Anchor.BottomLeft, Origin2.Gameplay, new Vector2(0f, GetTop()), 0.5f, true, Color.TransparentWhite, null);
            warningRight.Rotation = 1.5707964f;
            warningRight.Size = new Vector2(GetHeight() / warningRight.TextureWidth, 0.27f) * 1.6f;
            overlaySprites.Add(warningRight);

            hitBurst = new AnimatedSprite2((fenvivik.Graphics.pTexture[])null, SpriteType.Stage, Anchor.Centre, Origin2.Gameplay, new Vector2(0f, ScaleY(skin.ScorePosition)), 0.998f, true, Color.White);
            hitBurst.SetFrameDelay(50d);
            effectSprites.Add(hitBurst);

            foreach (string key in new string[] { StringTable.Lookup(1402489514), StringTable.Lookup(1402532432), StringTable.Lookup(1402532442), StringTable.Lookup(1402532476), StringTable.Lookup(1402532516), StringTable.Lookup(1402532423) })
            {
                // Dictionary.Add throws if two of the looked-up keys come out equal.
                noteTextures.Add(key, skin.GetTextures(StringTable.Lookup(1402520975) + key, StringTable.Lookup(1402532376) + key, GetSkinSource()));
            }

            // Cover sprites exist only under Hidden or FadeIn; hidden tells the two mods apart.
            if (HasAutoPlayMod())
            {
                hidden = ModState.HasMod((fenvivik_common.Mods)Player.CurrentHitObjectManager.ActiveMods, fenvivik_common.Mods.Hidden);
                fenvivik.Graphics.pTexture fadeTexture = TextureLoader.Load(StringTable.Lookup(1402506743), SkinSource.Fenvivik, null);
                // A missing fade texture sends the game back to the menu.
                if (fadeTexture == null)
                {
                    fenvivik.GameBase.ChangeMode(fenvivik.FenvivikModes.Menu, false);
                }
                // With Hidden both sprites are anchored at the hit position and the fade sits 100
                // units beyond it. With FadeIn they are anchored at the screen edge, 0 or 480.
                // Anchors and direction swap on an upside-down stage.
                if (IsFlipped())
                {
                    hiddenCover = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Stage, hidden ? Anchor.TopLeft : Anchor.BottomLeft, Origin2.Gameplay, new Vector2(0f, hidden ? GetHitPosition() : 480f), 0.81f, true, Color.Black, null);
                    hiddenFade = new Sprite(fadeTexture, SpriteType.Stage, hidden ? Anchor.TopLeft : Anchor.BottomLeft, Origin2.Gameplay, new Vector2(0f, hidden ? GetHitPosition() + 100f : 200f), 0.81f, true, Color.TransparentWhite, null);
                }
                else
                {
                    hiddenCover = new Sprite(fenvivik.GameBase.WhitePixel, SpriteType.Stage, hidden ? Anchor.BottomLeft : Anchor.TopLeft, Origin2.Gameplay, new Vector2(0f, hidden ? GetHitPosition() : 0f), 0.81f, true, Color.Black, null);
                    hiddenFade = new Sprite(fadeTexture, SpriteType.Stage, hidden ? Anchor.BottomLeft : Anchor.TopLeft, Origin2.Gameplay, new Vector2(0f, hidden ? GetHitPosition() - 100f : 100f), 0.81f, true, Color.TransparentWhite, null);
                }
                effectSprites.Add(hiddenCover);
                effectSprites.Add(hiddenFade);
            }
        }

        // NaN, the default, takes the skin's ColumnStart; later stages in the chain receive a
        // computed left.
        this.SetLeft(float.IsNaN(left) ? skin.ColumnStart : left);
        this.SetOriginX(offset);

        // Only the first stage of a visible chain fits its width to the window. Window 640, left
        // 300, ColumnRight 100 and columns totalling 400 give rightEdge 300 + 400 + 100 = 800,
        // overflow 160 and widthScale 240 / 400 = 0.6.
        if (!headless && firstColumn == 0)
        {
            float leftSpace = System.Math.Min(GetLeft(), fenvivik.GameBase.Window.GetWidth() - skin.ColumnRight);
            float rightSpace = System.Math.Min(skin.ColumnRight, fenvivik.GameBase.Window.GetWidth() - GetLeft());
            this.SetLeft(leftSpace);
            totalWidth = 0f;
            for (column = 0; column < skin.Columns; column++)
            {
                totalWidth += skin.ColumnWidth[column] + (column > 0 ? skin.ColumnSpacing[column - 1] : 0f);
            }
            totalWidth += skin.ResolveSplitStages() && GetStageIndex() != -1 ? skin.StageSeparation : 0f;
            float rightEdge = GetLeft() + totalWidth + rightSpace;
            float overflow = System.Math.Max(0f, rightEdge - fenvivik.GameBase.Window.GetWidth());
            widthScale = (totalWidth - overflow) / totalWidth;
        }
        // For the first stage this is the fitted scale; later stages get it passed in, so every
        // stage in a chain shares one scale.
        this.widthScale = widthScale;

        for (columnIndex = firstColumn; columnIndex < firstColumn + GetColumnCount(); columnIndex++)
        {
            // Each stage creates only its own column range, starting at firstColumn.
            columns.Add(new ManiaColumn(this, columnIndex, widthScale));
        }

        if (!headless)
        {
            // Clips the hit area sprites to the stage's rectangle.
            hitAreaSprites.SetClipRectangle(new fenvivik.Graphics.Primitives.RectangleF(GetLeft(), GetTop(), stageWidth, GetHeight()));
            hitAreaSprites.IsBusy = true;
        }

        if (!headless)
        {
            // Sprites anchored on the right move right by stageWidth, and centred ones by half of
            // it.
            stageHint.Size.X = stageWidth / stageHint.TextureWidth;
            stageRight.Velocity.X += stageWidth;
            if (stageBottom != null)
            {
                stageBottom.Velocity.X += stageWidth / 2f;
            }
            if (judgementLine != null)
            {
                judgementLine.Size.X = stageWidth;
            }
            warningRight.Velocity.X += stageWidth;
            hitBurst.Velocity.X += stageWidth / 2f;
            if (SkinResources.DefaultSkin.Version >= 2.4 || GetPanelWidth() < 1f)
            {
                hitBurst.Size = Vector2.One * GetScale();
            }
            if (HasAutoPlayMod())
            {
                bool hiddenMod = ModState.HasMod((fenvivik_common.Mods)Player.CurrentHitObjectManager.ActiveMods, fenvivik_common.Mods.Hidden);
                hiddenCover.Size = new Vector2(stageWidth * 1.6f, 160f);
                hiddenCover.Opacity = 0f;
                hiddenFade.Size = new Vector2(stageWidth * 1.6f, 0.72f);
                // The fade is flipped when Hidden and the upside-down setting agree, both on or
                // both off.
                if (!hiddenMod && !IsFlipped() || hiddenMod && IsFlipped())
                {
                    hiddenFade.SetFlipVertical(true);
                }
                hiddenFade.Opacity = 0f;
            }
            // Only the last stage creates hitLighting; earlier stages take it from their next
            // stage, so the whole chain shares one.
            if (GetStageIndex() == -1)
            {
                hitLighting = new ArrowPairIntro(this);
            }
        }

        if (GetStageIndex() != -1)
        {
            // The next stage starts after this one plus the scaled separation: left 100,
            // stageWidth 200, separation 40 and scale 0.5 give 320.
            left = GetLeft() + stageWidth + skin.StageSeparation * widthScale;
            this.SetNextStage(new ManiaStage(skin, headless, offset, height, left, widthScale, stageIndex + 1, firstColumn + GetColumnCount()));
            // The first stage's list then holds all columns in order, since each later stage has
            // already appended its own successors.
            columns.AddRange(GetNextStage().columns);
            hitLighting = GetNextStage().hitLighting;
        }
        RefreshLayout();
    }

    /// <summary>
    /// Builds a headless stage with a skin sized to the key count from the beatmap and mods.
    /// </summary>
    internal ManiaStage(HitObjectManager hitObjectManager)
        : this(new SkinMania(GetKeyCount(hitObjectManager.Beatmap, (fenvivik_common.Mods)hitObjectManager.ActiveMods)), true, 0f, 480f, float.NaN, 1f, 0, 0)
    {
    }

    static ManiaStage()
    {
        InitializeStatics();
    }

    public void Dispose()
    {
        DisposeResources(true);
        System.GC.SuppressFinalize(this);
    }

    public IEnumerator<ManiaStage> GetEnumerator()
    {
        // Yields this stage and then each later stage in the chain.
        ManiaStage stage = this;
        while (stage != null)
        {
            yield return stage;
            stage = stage.GetNextStage();
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private bool headless;
    private float height = 480f;
    private float left;
    private float originX;

    private void SetHeadless(bool headless) => this.headless = headless;
    private void SetOriginX(float offset) => originX = offset;
    /// <summary>
    /// heightScale is height over 480; a height of 360 gives 0.75 and a top of 120.
    /// </summary>
    private void SetHeight(float height)
    {
        this.height = height;
        heightScale = height / 480f;
    }
    private void SetStartColumn(int firstColumn) => startColumn = firstColumn;
    private void SetNextStage(ManiaStage next) => nextStage = next;
    private void SetLeft(float left) => this.left = left;

    internal float GetLeft() => left;
    internal float GetX() => originX;
    /// <summary>
    /// A stage shorter than the screen sits at its bottom.
    /// </summary>
    internal float GetTop() => 480f - height;
    internal float GetHeight() => height;
    internal float GetPanelWidth() => widthScale;
    internal float GetScaleFactor() => heightScale;
    internal float GetScale() => widthScale * heightScale;
    /// <summary>
    /// True for a headless stage.
    /// </summary>
    internal bool IsHidden() => headless;
    internal bool IsFlipped() => skin.UpsideDown;
    internal SkinSource GetSkinSource() => SkinSource.Skin | SkinSource.Fenvivik;
    internal ManiaStage GetNextStage() => nextStage;
    /// <summary>
    /// The next stage, whose enumeration covers it and every later stage; null on the last stage.
    /// </summary>
    internal IEnumerable<ManiaStage> GetSubStages() => nextStage;
    internal List<ManiaColumn> Columns => columns;

    /// <summary>
    /// A y of the 480-high skin layout on this stage, mirrored when the stage is upside down.
    /// </summary>
    internal float ScaleY(float y) => GetTop() + (IsFlipped() ? 480f - y : y) * heightScale;
    /// <summary>
    /// With height 240 the top is 240 and the scale 0.5, so a skin y of 400 maps to 440, or to 280
    /// when flipped.
    /// </summary>
    internal float GetHitPosition() => ScaleY(skin.HitPosition);
    internal float GetKeyPosition() => ScaleY(480f);
    private float GetBottomOffset() => ScaleY(480f);

    /// <summary>
    /// Top and bottom anchors swap on an upside-down stage.
    /// </summary>
    internal Anchor FlipAnchor(Anchor anchor)
    {
        if (!IsFlipped())
            return anchor;
        switch (anchor)
        {
            case Anchor.TopLeft: return Anchor.BottomLeft;
            case Anchor.TopCentre: return Anchor.BottomCentre;
            case Anchor.TopRight: return Anchor.BottomRight;
            case Anchor.BottomLeft: return Anchor.TopLeft;
            case Anchor.BottomCentre: return Anchor.TopCentre;
            case Anchor.BottomRight: return Anchor.TopRight;
        }
        return anchor;
    }

    /// <summary>
    /// Split stages make a chain of two, else one.
    /// </summary>
    private int StageCount() => skin.ResolveSplitStages() ? 2 : 1;

    /// <summary>
    /// This stage's number in the chain, or -1 for the last stage.
    /// </summary>
    private int GetStageIndex() => stageNumber < StageCount() - 1 ? stageNumber : -1;

    /// <summary>
    /// Split stages share the columns, the first taking the odd one.
    /// </summary>
    private int GetColumnCount()
    {
        // Seven split columns give 4 to the first stage and 3 to the second.
        int count = StageCount();
        return count == 1 ? skin.Columns : stageNumber == 0 ? (skin.Columns + 1) / 2 : skin.Columns / 2;
    }

    /// <summary>
    /// True when Hidden or FadeIn is active.
    /// </summary>
    private bool HasAutoPlayMod()
    {
        fenvivik_common.Mods mods = (fenvivik_common.Mods)Player.CurrentHitObjectManager.ActiveMods;
        return ModState.HasMod(mods, fenvivik_common.Mods.Hidden) || ModState.HasMod(mods, fenvivik_common.Mods.FadeIn);
    }

    private void RefreshLayout()
    {
        lastTop = GetTop();
        pendingRefresh = false;
    }

    /// <summary>
    /// The key count a beatmap plays with: a key mod wins, then a mania map's circle size, else 4 to 7 keys from a converted map's circle size.
    /// </summary>
    internal static int GetKeyCount(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap, fenvivik_common.Mods mods = fenvivik_common.Mods.None)
    {
        // The lowest key mod present wins: Key7 in the mods returns 7.
        for (int keys = 1; keys < modsCache.Length; keys++)
        {
            if (ModState.HasMod(mods, modsCache[keys].Value))
                return keys;
        }
        // Math.Round rounds halves to even, so a circle size of 4.5 gives 4.
        int size = (int)System.Math.Round(beatmap.DifficultyCircleSize);
        if (beatmap.GetPlayMode() == fenvivik_common.PlayModes.FenvivikMania)
            return System.Math.Max(1, System.Math.Min(size, 18));
        // A converted map plays circle size plus 2 keys, clamped to 4 to 7: size 1 gives 4, size 4
        // gives 6.
        return System.Math.Max(4, System.Math.Min(size + 2, 7));
    }

    /// <summary>
    /// The mods as the difficulty sees them: a chart already in this mode keeps its own key count, so its key mod is dropped.
    /// </summary>
    internal static fenvivik_common.Mods GetKeyModFromMapAndMods(fenvivik.GameplayElements.Beatmaps.Beatmap beatmap, fenvivik_common.Mods mods)
    {
        // Clears the KeyMod bits for mania charts only.
        return beatmap.GetPlayMode() == fenvivik_common.PlayModes.FenvivikMania ? mods & ~fenvivik_common.Mods.KeyMod : mods;
    }

    private static void InitializeStatics()
    {
        // Filled by the static constructor so GetKeyCount can use it from the first call.
        modsCache = new System.Nullable<fenvivik_common.Mods>[] { null, fenvivik_common.Mods.Key1, fenvivik_common.Mods.Key2, fenvivik_common.Mods.Key3, fenvivik_common.Mods.Key4, fenvivik_common.Mods.Key5, fenvivik_common.Mods.Key6, fenvivik_common.Mods.Key7, fenvivik_common.Mods.Key8, fenvivik_common.Mods.Key9 };
    }

    private void DisposeResources(bool disposing)
    {
        // Only the Dispose path releases anything.
        if (!disposing)
            return;
        foreach (SpriteManager2 manager in new SpriteManager2[] { backgroundSprites, overlaySprites, effectSprites, hitAreaSprites })
            manager?.Dispose();
        // Disposing a stage also disposes the rest of its chain.
        nextStage?.Dispose();
    }

    /// <summary>
    /// Sets the active state of the column under a playfield x (0..512 spread over the columns).
    /// </summary>
    internal void UpdateColumns(Vector2 position, bool active)
    {
        // The 512-wide playfield is split evenly: with 4 columns each is 128 wide, so x = 300
        // picks column 2; x outside 0 to 511 changes nothing.
        int column = (int)(position.X / (512f / columns.Count));
        if (column >= 0 && column < columns.Count)
            columns[column].isActive = active;
    }
}
