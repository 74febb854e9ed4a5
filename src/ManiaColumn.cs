/*
 * Builds one column of a mania stage: its place and width on the stage and, when the stage is
 * shown, its sprites. These are column lines, a background, a key sprite with its pressed version,
 * a light, a key label and a hit burst. Columns must be created in index order, because each one
 * reads and grows the stage's stageWidth to find its left edge. Every sprite goes to a stage
 * sprite manager through AddSprite, which moves it by the column's left edge. GetFont and
 * GetKeyTextureName pick texture names by column position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using fenvivik;
using fenvivik.Graphics;

internal sealed partial class ManiaColumn
{
    private ManiaStage stage;
    private Sprite keySprite;
    private Sprite keyPressedSprite;
    private TextSprite keyLabel;
    private AnimatedSprite2 lightSprite;
    private pTexture[] hitTextures;
    private AnimatedSprite2 hitSprite;
    private int column;
    private float left;
    private float width;
    private float scale;
    private Keys key;
    private Keys alternateKey;
    private bool isPressed;
    private bool wasPressed;
    internal bool isActive;
    private bool isHolding;

    private static readonly Color pinkColour = new Color(250, 170, 212);
    private static readonly Color yellowColour = new Color(247, 236, 0);

    internal ManiaColumn(ManiaStage stage, int index, float scale)
    {
        SetStage(stage);
        column = index;
        this.scale = scale;

        pTexture[] hitFrames;
        pTexture texture;

        // The gap before a column comes from the skin entry of the previous index, so column 0 has
        // none.
        float spacing = index > 0 ? stage.skin.ColumnSpacing[index - 1] * scale : 0f;
        // For example, with widths of 30, a gap of 5 before column 1 and scale 1, column 0 starts
        // at the stage left with stageWidth 30. Column 1 then starts at left + 35 and stageWidth
        // becomes 65.
        SetLeft(stage.GetLeft() + stage.stageWidth + spacing);
        SetWidth(stage.skin.ColumnWidth[index] * scale);
        stage.stageWidth += GetWidth() + spacing;

        if (!stage.IsHidden())
        {
            // Lines stand as tall as the stage less the distance between the key and hit
            // positions.
            float lineHeight = GetStage().GetHeight() - Math.Abs(GetStage().GetKeyPosition() - GetStage().GetHitPosition());

            if (stage.skin.ColumnLineWidth[index] > 0f)
            {
                AddSprite(new Sprite(GameBase.WhitePixel, SpriteType.Standard, stage.FlipAnchor(Anchor.BottomLeft), Origin2.Audio, new Vector2(0f, stage.GetHitPosition()), 0.61f, true, stage.skin.GetColour(StringTable.Lookup(1402506238)), null)
                {
                    Size = new Vector2(0.74f * stage.skin.ColumnLineWidth[index], lineHeight * 1.6f)
                }, stage.backgroundSprites);
            }

            AddSprite(new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Audio, new Vector2(0f, stage.GetTop()), 0.6f, true, stage.skin.GetColour((index + 1).ToString()), null)
            {
                Size = new Vector2(GetWidth(), stage.GetHeight()),
                Scale = 1.6f
            }, stage.backgroundSprites);

            // The line to the right of the column reads the next index's width. It is drawn when
            // that width is positive and the default skin version is 2.4 or later. It is always
            // drawn after the last column, nudged 0.1 units left there.
            if ((stage.skin.ColumnLineWidth[index + 1] > 0f && SkinResources.DefaultSkin.Version >= 2.4) || index == stage.skin.Columns - 1)
            {
                AddSprite(new Sprite(GameBase.WhitePixel, SpriteType.Standard, stage.FlipAnchor(Anchor.BottomLeft), Origin2.Audio, new Vector2(GetWidth() - (index == stage.skin.Columns - 1 ? 0.1f : 0f), stage.GetHitPosition()), 0.61f, true, stage.skin.GetColour(StringTable.Lookup(1402506238)), null)
                {
                    Size = new Vector2(0.74f * stage.skin.ColumnLineWidth[index + 1], lineHeight * 1.6f)
                }, stage.backgroundSprites);
            }

            // KeysUnderNotes puts the key sprites in the background manager instead of the effect
            // manager.
            SpriteManager2 keyManager = stage.skin.KeysUnderNotes ? stage.backgroundSprites : stage.effectSprites;

            texture = stage.skin.GetTexture(StringTable.Lookup(1402506221) + index, GetKeyTextureName(), stage.GetSkinSource());
            keySprite = new Sprite(texture, SpriteType.Standard, stage.FlipAnchor(Anchor.BottomCentre), Origin2.Audio, new Vector2(GetWidth() / 2f, stage.GetKeyPosition()), 0.92f, true, Color.White, null)
            {
                // X is the column width times 1.6 divided by the texture's display width; for
                // example, a 30-unit column over a 48-pixel texture gives 1.
                Size = new Vector2(GetWidth() * 1.6f / texture.DisplayWidth, stage.GetScale())
            };
            keySprite.SetFlipVertical(stage.skin.IsFlippedKey(StringTable.Lookup(1402473134), index, string.Empty, true));
            AddSprite(keySprite, keyManager);

            texture = stage.skin.GetTexture(StringTable.Lookup(1402506221) + index + StringTable.Lookup(1402523544), GetKeyTextureName() + StringTable.Lookup(1402523544), stage.GetSkinSource());
            keyPressedSprite = new Sprite(texture, SpriteType.Standard, stage.FlipAnchor(Anchor.BottomCentre), Origin2.Audio, new Vector2(GetWidth() / 2f, stage.GetKeyPosition()), 0.925f, true, Color.White, null)
            {
                Size = new Vector2(GetWidth() * 1.6f / texture.DisplayWidth, stage.GetScale())
            };
            // The pressed key copies the normal key's flip and starts hidden.
            keyPressedSprite.SetFlipVertical(keySprite.IsFlippedVertical());
            keyPressedSprite.Opacity = 0f;
            AddSprite(keyPressedSprite, keyManager);

            lightSprite = new AnimatedSprite2(stage.skin.GetTextures(StringTable.Lookup(1402506142), StringTable.Lookup(1402506125), stage.GetSkinSource()), SpriteType.Standard, stage.FlipAnchor(Anchor.BottomLeft), Origin2.Audio, new Vector2(0f, stage.ScaleY(GetStage().skin.LightPosition)), 0.72f, true, stage.skin.GetColour(StringTable.Lookup(1402506165) + (index + 1)));
            lightSprite.Opacity = 0f;
            // Frames are advanced by hand, and the delay is 1000 divided by the skin's frame rate,
            // so 30 fps gives about 33 ms.
            lightSprite.SetFrameDelay(1000f / stage.skin.LightFramePerSecond);
            lightSprite.AutoAdvance = false;
            lightSprite.Animation = AnimationFrames.LoopForever;
            lightSprite.Size = new Vector2(GetWidth() * 1.6f / lightSprite.TextureWidth, stage.GetScale());
            AddSprite(lightSprite, stage.backgroundSprites);

            // Text size is half the column width, and the label sits at 480 less half the key
            // texture's height over 1.6, passed through ScaleY.
            keyLabel = new TextSprite(string.Empty, GetWidth() / 2f, new Vector2(GetWidth() / 2f, stage.ScaleY(480f - keySprite.TextureHeight / 1.6f / 2f)), 0.93f, true, stage.skin.GetColour(StringTable.Lookup(1402506153)));
            keyLabel.SetBold(true);
            keyLabel.Origin = Anchor.Centre;
            keyLabel.Scale = stage.GetScale();
            AddSprite(keyLabel, stage.effectSprites);

            hitTextures = stage.skin.GetTextures(StringTable.Lookup(1402506072), StringTable.Lookup(1402506056), stage.GetSkinSource());
            hitFrames = stage.skin.GetTextures(StringTable.Lookup(1402506104), StringTable.Lookup(1402506088), stage.GetSkinSource());

            // A skin without burst frames uses a copy of the hit textures instead.
            if (hitFrames == null || hitFrames.Length == 0)
            {
                hitFrames = new pTexture[hitTextures.Length];
                hitTextures.CopyTo(hitFrames, 0);
            }

            hitSprite = new AnimatedSprite2(hitFrames, SpriteType.Standard, Anchor.Centre, Origin2.Audio, new Vector2(GetWidth() / 2f, stage.GetHitPosition()), 0.98f, true, Color.White);
            hitSprite.Scale = GetStage().skin.GetLightingNWidthScale(index) * scale;
            hitSprite.Opacity = 0f;
            hitSprite.Additive = true;

            // Frames share 170 ms but never run faster than 60 per second: 10 frames get 17 ms
            // each, and 20 frames get about 16.7 ms instead of 8.5.
            if (hitFrames != null)
                hitSprite.SetFrameDelay(Math.Max(170f / hitFrames.Length, 1000.0 / 60));

            AddSprite(hitSprite, stage.effectSprites);
        }
    }

    /// <summary>
    /// Lets a column be used where its index is expected.
    /// </summary>
    public static implicit operator int(ManiaColumn column)
    {
        return column.column;
    }

    private void SetStage(ManiaStage stage) => this.stage = stage;
    internal ManiaStage GetStage() => stage;
    internal ManiaStage GetOrigin() => stage;
    private void SetLeft(float left) => this.left = left;
    internal float GetLeft() => left;
    private void SetWidth(float width) => this.width = width;
    internal float GetWidth() => width;

    /// <summary>
    /// Column sprites are laid out from the column's left edge.
    /// </summary>
    private void AddSprite(Drawable2 sprite, SpriteManager2 manager)
    {
        // The X values given at construction above (0 or half the width) are therefore offsets
        // from the column's left edge.
        sprite.Velocity.X += left;
        manager.Add(sprite);
    }

    private static readonly string[] noteStyles = { StringTable.Lookup(1402489514), StringTable.Lookup(1402532432), StringTable.Lookup(1402532442) };

    /// <summary>
    /// The fallback note texture name: columns alternate two styles, the middle of an odd stage takes the third.
    /// </summary>
    internal string GetFont()
    {
        int count = stage.skin.Columns;
        // With 7 columns, column 3 takes style 2 and the rest alternate 0 and 1 by parity; with 4
        // columns the styles go 0, 1, 0, 1.
        int style = count % 2 == 1 && column == count / 2 ? 2 : (column % 2);
        return StringTable.Lookup(1402532376) + noteStyles[style];
    }

    private string GetKeyTextureName()
    {
        int count = stage.skin.Columns;
        // Picks the style the same way GetFont does.
        return StringTable.Lookup(1402506221) + noteStyles[count % 2 == 1 && column == count / 2 ? 2 : (column % 2)];
    }
}
