/*
 * Draws a thin progress bar as two white-pixel sprites in the given sprite manager: a faint
 * background at full length, and a yellow fill whose width SetProgress sets from the fraction
 * done. The bar type picks position, length and screen field; Pie creates no sprites here. Dispose
 * and Draw do nothing in this class; the sprites are drawn by their manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameModes.Play.Components;

internal class ProgressBar2 : IDisposable
{
    readonly float barLength;
    readonly Sprite background;
    readonly Sprite fill;
    internal Vector2 BarPosition;
    protected readonly SpriteManager2 Sprites;

    internal ProgressBar2(SpriteManager2 spriteManager, ProgressBarTypes type, float height = 34f)
    {
        Sprites = spriteManager;

        SpriteType field;

        switch (type)
        {
            case ProgressBarTypes.Bottom:
                BarPosition = new Vector2(0f, 477f);
                // The bottom bar spans the window width in game units: the pixel width divided by
                // the window ratio.
                barLength = GameBase.Window.Width / GameBase.Window.Ratio();
                field = SpriteType.Window;
                break;
            default:
                // Any other type sits at x 178, height − 2 from the top, with the default height
                // of 34 giving y 32.
                BarPosition = new Vector2(178f, height - 2f);
                barLength = 170f;
                field = SpriteType.TopRight;
                break;
            case ProgressBarTypes.BottomRight:
                BarPosition = new Vector2(118f, 460f);
                barLength = 118f;
                field = SpriteType.TopRight;
                break;
            case ProgressBarTypes.Pie:
                // Pie returns before any sprite is made, leaving background and fill null.
                return;
        }

        background = new Sprite(GameBase.WhitePixel, field, Anchor.TopLeft, Origin2.Game, BarPosition, 0.938f, true, new Color(255, 255, 255, 20), null);
        background.Scale = 1.6f;
        background.Size = new Vector2(barLength, 3f);
        background.ExactSize = true;
        spriteManager.Add(background);

        fill = new Sprite(GameBase.WhitePixel, field, Anchor.TopLeft, Origin2.Game, BarPosition, 0.94f, true, new Color(255, 255, 128, 128), null);
        fill.Scale = 1.6f;
        // The fill starts at zero width until the first SetProgress.
        fill.Size = new Vector2(0f, 3f);
        fill.ExactSize = true;
        spriteManager.Add(fill);
    }

    public virtual void Dispose()
    {
    }

    /// <summary>
    /// The fill grows across the bar with the fraction done, 0 to 1.
    /// </summary>
    internal virtual void SetProgress(float progress)
    {
        // The fraction is clamped to 0–1. With barLength 170, 0.5 gives a width of 85, 1.3 gives
        // 170 and −0.2 gives 0.
        fill.Size = new Vector2(barLength * Math.Min(1f, Math.Max(0f, progress)), 3f);
    }

    /// <summary>
    /// Drawn with the sprite manager it was given; a shape drawn on its own draws here.
    /// </summary>
    internal virtual void Draw()
    {
    }
}
