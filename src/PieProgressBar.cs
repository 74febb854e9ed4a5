/*
 * A Pie-type progress bar drawn as a white arc around a centred icon; SetProgress sets how much of
 * the arc shows and Draw draws the arc alone.
 */
using fenvivik.GameModes.Play.Components;
using fenvivik.Graphics.Skinning;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;

internal sealed class PieProgressBar : ProgressBar2
{
    private Sprite icon;
    private ProgressArc arc = new ProgressArc();

    internal PieProgressBar(SpriteManager2 spriteManager, Vector2 position)
        : base(spriteManager, ProgressBarTypes.Pie, 34)
    {
        BarPosition = position;
        icon = new Sprite(TextureLoader.Load(StringTable.Lookup(1402535342), SkinSource.All, null), SpriteType.Centre, Anchor.Centre, Origin2.Default, position, 0.95f, true, Color.White, null);

        spriteManager.Add(icon);

        // The arc's x is the scaled window width over the window ratio minus position.X, mirroring
        // the position across that width; y is kept.
        arc.Center = new Vector2(GameBase.Window.WidthScaled / GameBase.Window.GetRatio() - position.X, position.Y);
        arc.Thickness = 10;
    }

    internal override void SetProgress(float progress)
    {
        arc.Colour = new Color(255, 255, 255, 160);
        // Clamped to 0..1, so 1.3 fills the whole arc and -0.2 leaves it empty.
        arc.Fraction = System.Math.Min(1f, System.Math.Max(0f, progress));
    }

    internal override void Draw() => arc.Draw();
}
