using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using fenvivik;
using fenvivik.Graphics.Notifications;
using fenvivik_common.Helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// Messages shown over every screen: small ones stack up from the bottom-right corner, a massive
/// one sits in the middle of the screen, and banners (ErrorNotice) run across the top.
/// </summary>
internal static class NotificationHub
{
    private static readonly SpriteManager2 spriteManager = new SpriteManager2(true);
    private static readonly List<Notification> messages = new List<Notification>();
    private const int FadeTime = 300;

    internal static void ShowMessage(string text)
    {
        ShowMessage(text, Color.White, 3000, null);
    }

    internal static void ShowMessage(string text, int duration)
    {
        ShowMessage(text, Color.White, duration, null);
    }

    internal static void ShowMessage(string text, Color colour, int duration = 3000, VoidDelegate onClick = null)
    {
        Notification n = add(text, duration, onClick);
        TextSprite sprite = new TextSprite(text, 12f, new Vector2(5f, 475f), 1f, false, Color.White) { Field = SpriteType.TopRight, Origin = Anchor.BottomRight };
        sprite.SetBackgroundColour(new Color(colour.R, colour.G, colour.B, 200));
        show(n, sprite);
        // Older messages move up by the new one's height plus a gap.
        float height = sprite.MeasureText().Y + 5f;
        foreach (Notification other in messages)
            if (other != n)
                foreach (Sprite s in other.Sprites)
                    s.MoveTo(new Vector2(s.Velocity.X, s.Velocity.Y - height), 200, EasingType.Out);
    }

    /// <summary>
    /// A large message in the centre of the screen, shown for the given number of seconds.
    /// </summary>
    internal static void ShowMessageMassive(string text, Color colour, int seconds, VoidDelegate onClick)
    {
        Notification n = add(text, seconds * 1000, onClick);
        TextSprite sprite = new TextSprite(text, 30f, new Vector2(0f, 0f), 1f, false, Color.White) { Field = SpriteType.Centre, Origin = Anchor.Centre };
        sprite.SetBackgroundColour(new Color(colour.R, colour.G, colour.B, 220));
        show(n, sprite);
    }

    /// <summary>
    /// A banner across the top of the screen in the given style.
    /// </summary>
    internal static void Show(string text, int duration = 3000, NotificationStyle style = NotificationStyle.Normal)
    {
        Notification n = add(text, duration + 150, null);
        ErrorNotice notice = new ErrorNotice(text, duration, style);
        n.Sprites.AddRange(notice.Sprites);
        spriteManager.Add(notice.Sprites);
    }

    /// <summary>
    /// Clears every message that is on screen.
    /// </summary>
    internal static void Refresh()
    {
        foreach (Notification n in messages)
            foreach (Sprite s in n.Sprites)
                s.FadeOut(100, EasingType.None, 0);
        messages.Clear();
    }

    internal static void Update()
    {
        messages.RemoveAll(expired);
    }

    internal static void Draw()
    {
        spriteManager.Draw();
    }

    private static bool expired(Notification n)
    {
        return GameBase.Time > n.EndTime + FadeTime;
    }

    private static Notification add(string text, int duration, VoidDelegate onClick)
    {
        Notification n = new Notification(text, GameBase.Time + duration, onClick);
        messages.Add(n);
        return n;
    }

    // Fades the sprite in, holds it until the notification ends and fades it out; a click runs
    // the notification's action and dismisses it.
    private static void show(Notification n, Sprite sprite)
    {
        int now = GameBase.Time;
        sprite.Transformations.Add(new Transformation(TransformType.Fade, 0f, 1f, now, now + 100, EasingType.None));
        sprite.Transformations.Add(new Transformation(TransformType.Fade, 1f, 0f, n.EndTime, n.EndTime + FadeTime, EasingType.None));
        sprite.IsClickable = true;
        sprite.AddClickHandler(new EventHandler(delegate
        {
            if (n.OnClick != null)
                n.OnClick();
            sprite.FadeOut(100, EasingType.None, 0);
            messages.Remove(n);
        }));
        n.Sprites.Add(sprite);
        spriteManager.Add(sprite);
    }
}
