/*
 * A fading overlay titled with the localised connecting-to-server text. It also owns a sliding
 * logo panel and a sprite manager, and drives both from its own Update, Draw and Dispose after the
 * base class.
 */
using Microsoft.Xna.Framework;
using fenvivik_common.Helpers;

internal sealed class ChartPanel : FadeOverlay
{
    SlidingPanel titleLogo;
    private InputAction inputAction;
    private TextSprite titleText;
    private TextSprite statusText;
    private TextSprite messageText;
    SpriteManager2 onlineLogoSprites = new SpriteManager2(true);

    public ChartPanel() : base(LocalisationManager.GetString(FenvivikString.ConnectingToServer), false)
    {
        titleLogo = new SlidingPanel(new Rectangle(110, 30, 420, 420), Vector2.Zero, false, 0, MatrixElement.M22);
    }

    public override void Update()
    {
        base.Update();
        titleLogo.Update();
    }

    internal override void Draw()
    {
        base.Draw();
        titleLogo.Draw();
        // Drawn after the base overlay and the logo panel.
        onlineLogoSprites.Draw();
    }

    protected override void Dispose(bool isManaged)
    {
        // The base is disposed first, then the sprite manager, then the logo panel.
        base.Dispose(isManaged);
        onlineLogoSprites.Dispose();
        titleLogo.Dispose();
    }

    private sealed class PanelContext
    {
        public ChartPanel Panel;
        public TextSprite Label;
    }

    private sealed class PanelItemContext
    {
        public TextSprite ItemLabel;
        public PanelContext Context;
    }

    private sealed class PanelRowContext
    {
        public InputAction Header;
        public string Title;
        public PanelItemContext Item;
    }
}
