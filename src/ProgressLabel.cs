/*
 * Shows a centred message over a background image, with a tinted spinner that fades in, using two
 * sprite managers. The background manager draws first, so the message manager's text sits over it.
 * Disposing hides the label and frees both managers.
 */
using System;
using Microsoft.Xna.Framework;
using fenvivik.Graphics.Skinning;

internal sealed partial class ProgressLabel : IDisposable
{
    private TextSprite text;

    private SpriteManager2 spriteManager = new SpriteManager2(true);

    private SpriteManager2 backgroundManager = new SpriteManager2(true);

    private Sprite indicator;

    private bool visible = true;

    public ProgressLabel(string message)
    {
        // Starts empty; the constructor's last step fills it through AddLabel(message).
        this.text = new TextSprite(string.Empty, 14f, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 240f), 1f, true, Microsoft.Xna.Framework.Graphics.Color.White);
        this.text.Origin = Anchor.Centre;
        this.backgroundManager.Add(new Sprite(TextureLoader.Load(StringTable.Lookup(1402560588), SkinSource.Fenvivik, null), Vector2.Zero, 1f, true, Microsoft.Xna.Framework.Graphics.Color.White));
        this.indicator = AddLabel(new Microsoft.Xna.Framework.Graphics.Color(255, 96, 171));
        this.indicator.FadeIn(2000);
        // Adds 70 to the spinner's vertical velocity while it fades in over 2000 ms.
        this.indicator.Velocity.Y = this.indicator.Velocity.Y + 70f;
        this.backgroundManager.Add(this.indicator);
        this.AddLabel(message);
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// The loading indicator: the spinner art tinted, centred at the label's height.
    /// </summary>
    internal static Sprite AddLabel(Microsoft.Xna.Framework.Graphics.Color colour)
    {
        return new Sprite(TextureLoader.Load(StringTable.Lookup(1402540403), SkinSource.Fenvivik, null), SpriteType.Standard, Anchor.Centre, Origin2.Default, new Vector2((float)(fenvivik.GameBase.Window.GetWidth() / 2), 240f), 1f, true, colour, null);
    }

    internal void AddLabel(string message)
    {
        // Updates the text sprite and hands it to the message manager, which draws it above the
        // background.
        text.Text = message;
        spriteManager.Add(text);
    }

    internal void Draw()
    {
        if (!visible)
            return;
        backgroundManager.Draw();
        spriteManager.Draw();
    }

    private void Dispose(bool disposing)
    {
        // Draw stops at once after disposal because visible is cleared.
        visible = false;
        if (disposing)
        {
            spriteManager.Dispose();
            backgroundManager.Dispose();
        }
    }
}
