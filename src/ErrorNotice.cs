/*
 * Builds the sprites of a timed banner across the top of the screen: a dark background, centred
 * message text and a coloured bar that shrinks over the message's duration. All three fade in over
 * 100 ms from creation and fade out over 150 ms once the duration ends, and the style picks the
 * colours. The caller draws the Sprites list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed class ErrorNotice
{
    internal NotificationStyle Kind;
    private Sprite background;
    private Sprite bar;
    private TextSprite text;
    internal List<Sprite> Sprites = new List<Sprite>();

    internal ErrorNotice(string message, int duration, NotificationStyle style)
    {
        Kind = style;

        int startTime = GameBase.Time;
        // E.g. shown at 10000 for 3000 ms: the fade-out runs from 13000 to 13150.
        int endTime = startTime + duration;

        background = new Sprite(GameBase.WhitePixel, Vector2.Zero, 0.999f, false, new Color(0, 0, 0, 200));
        background.Size = new Vector2(GameBase.Window.GetScaledWidth(), 50f);
        background.Origin = Anchor.TopLeft;
        background.Scale = 1.6f;
        background.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, startTime, startTime + 100, EasingType.None));
        background.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, endTime, endTime + 150, EasingType.None));
        Sprites.Add(background);

        // Centred at half the scaled width, 10 px down.
        text = new TextSprite(message, 18f, new Vector2(GameBase.Window.GetScaledWidth() / 2, 10f), new Vector2(GameBase.Window.Width / GameBase.Window.GetRatio(), 0f), 1f, false, Color.White, false);
        text.Origin = Anchor.TopCentre;
        text.Alignment = DrawLayer.Centre;
        text.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, startTime, startTime + 100, EasingType.None));
        text.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, endTime, endTime + 150, EasingType.None));

        // The measured height is padded by half again before sizing: a measured 40 gives 60, so
        // the bar sits at 70 and the background grows to 70; a measured 30 gives 45, so both keep
        // the 50 px default.
        float textHeight = text.MeasureText().Y;
        textHeight *= 1.5f;

        float barY;
        if (textHeight < 50f)
            barY = 50f;
        else
            barY = textHeight + 10f;

        // Placed 5 px above barY, so its 5 px height ends at the background's bottom edge.
        bar = new Sprite(GameBase.WhitePixel, new Vector2(0f, barY - 5f), 1f, false, SkinResources.PrimaryAccentColor);
        bar.Scale = 1.6f;
        // Starts invisible; the fade-in brings it to full opacity.
        bar.Opacity = 0f;
        bar.Origin = Anchor.TopCentre;
        bar.Size = new Vector2(GameBase.Window.GetScaledWidth(), 5f);
        // Over the duration its width goes from full to zero while X moves from 0 to half the
        // scaled width, showing the time left.
        bar.Transformations.Add(new Transformation(TransformType.VectorScale, new Vector2(GameBase.Window.GetScaledWidth(), 5f), new Vector2(0f, 5f), startTime, endTime, EasingType.None));
        bar.Transformations.Add(new Transformation(TransformType.MovementX, 0f, GameBase.Window.GetScaledWidth() / 2, startTime, endTime, EasingType.None));
        bar.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, startTime, startTime + 100, EasingType.None));
        bar.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, endTime, endTime + 150, EasingType.None));
        Sprites.Add(bar);
        Sprites.Add(text);

        if (textHeight > 50f)
            background.Size.Y = textHeight + 10f;

        // Highlight tints the text with the accent colour, Error makes text and bar red, and any
        // other style keeps white text over a blue bar.
        if (style == NotificationStyle.Highlight)
        {
            text.Tint = bar.Tint;
            return;
        }

        if (style == NotificationStyle.Error)
        {
            text.Tint = Color.Red;
            bar.Tint = Color.Red;
            return;
        }

        bar.Tint = new Color(37, 120, 204);
    }
}
