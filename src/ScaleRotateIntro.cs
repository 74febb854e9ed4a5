/*
 * A score counter view that starts hidden. Its glow is moved right of the animation by the texture
 * width times the window ratio, then scales from 0 to 1 and turns from -4 to 0 over 1000 ms,
 * easing out.
 */
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed class ScaleRotateIntro : ScoreCounterView
{
    private bool started;
    private List<Sprite> extraSprites = new List<Sprite>();

    internal ScaleRotateIntro(SpriteManager2 spriteManager) : base(spriteManager)
    {
        IsVisible = false;
        Glow.Velocity = new Vector2(Animation.Velocity.X + Animation.TextureWidth * fenvivik.GameBase.Window.GetRatio(), Glow.Velocity.Y);
        Glow.Transformations.Add(new Transformation(TransformType.Scale, 0f, 1f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 1000, EasingType.Out));
        Glow.Transformations.Add(new Transformation(TransformType.Rotation, -4f, 0f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 1000, EasingType.Out));
    }
}
