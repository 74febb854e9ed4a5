/*
 * Builds an animated icon that fades in with a scale transformation over 300 ms, starting 300 ms
 * after construction plus any delay. An optional label beside the icon copies the icon's fade
 * transformations, so both appear together.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Skinning;

internal sealed partial class FadingLabel
{
    internal Sprite mainSprite;
    internal Sprite shadowSprite;
    internal bool isLarge;
    /// <summary>
    /// Taken when the object is created, so animations start 300 ms after construction.
    /// </summary>
    internal int startTime = GameBase.Time + 300;

    public FadingLabel(string textureName, Vector2 position, string text = null, bool large = false, int delay = 0, Anchor origin = Anchor.Centre)
    {
        Sprite sprite;
        Transformation transformation;
        // The compact skin layout raises the label by 16 instead of 25.
        int textOffset = SkinResources.UseCompactLayout() ? -16 : -25;

        // Large labels sit at depth 0.91 instead of 0.9; the sprite starts transparent, and the
        // fade transformation brings it in.
        sprite = new AnimatedSprite2(TextureLoader.LoadAnimation(textureName, SkinSource.All, true), SpriteType.Gamefield, origin, Origin2.Game, position, large ? 0.91f : 0.9f, true, Color.TransparentWhite, null);
        sprite.Opacity = 0f;

        transformation = new Transformation(TransformType.Scale, 1f, 0.5f, startTime + delay, startTime + delay + 300, EasingType.None);
        // The easing given to the constructor is overwritten with Out.
        transformation.Easing = EasingType.Out;
        sprite.Transformations.Add(transformation);

        transformation = new Transformation(TransformType.Fade, 0f, 1f, startTime + delay, startTime + delay + 300, EasingType.None);
        transformation.Easing = EasingType.Out;
        sprite.Transformations.Add(transformation);

        mainSprite = sprite;
        isLarge = large;

        // Without text, shadowSprite stays null.
        if (text == null)
            return;

        addText(text, new Vector2(position.X + 40f, position.Y + textOffset));
    }

    // The text fades in with the icon.
    private void addText(string text, Vector2 position)
    {
        // The label sits a hair above the icon's depth, at size 16 when large and 12 otherwise.
        TextSprite label = new TextSprite(text, isLarge ? 16f : 12f, position, mainSprite.Depth + 0.001f, true, Color.White);
        label.Field = SpriteType.Gamefield;
        label.Opacity = 0f;
        foreach (Transformation t in mainSprite.Transformations)
            if (t.Type == TransformType.Fade)
                label.Transformations.Add(t.Clone());
        shadowSprite = label;
    }
}
