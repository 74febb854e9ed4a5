internal sealed partial class BeatmapGroupPanel : FadeOverlay
{
    private TextBox2 searchBox;

    private float rowHeight = 95f;

    /// <summary>
    /// Yellow-green (154, 205, 50) for the active state; the inactive colour below is orange (255,
    /// 165, 0).
    /// </summary>
    private Microsoft.Xna.Framework.Graphics.Color activeColor = new Microsoft.Xna.Framework.Graphics.Color((byte)154, (byte)205, (byte)50);

    private Microsoft.Xna.Framework.Graphics.Color inactiveColor = new Microsoft.Xna.Framework.Graphics.Color((byte)255, (byte)165, (byte)0);

    private readonly SlidingPanel panel;

    private System.Collections.Generic.List<ChatChannel> channels;

    /// <summary>
    /// Sprites grouped per chat channel and keyed by the channel object itself.
    /// </summary>
    private System.Collections.Generic.Dictionary<ChatChannel, System.Collections.Generic.List<Sprite>> channelSprites = new System.Collections.Generic.Dictionary<ChatChannel, System.Collections.Generic.List<Sprite>>();

    /// <summary>
    /// The overlay title is looked up through the localisation manager, and the true flag is passed
    /// on to FadeOverlay.
    /// </summary>
    internal BeatmapGroupPanel() : base(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)752), true)
    {
        // The sliding panel covers a 550 by 321 area whose top-left corner is 60 units down, with
        // a zero offset.
        panel = new SlidingPanel(new Microsoft.Xna.Framework.Rectangle(0, 60, 550, 321), Microsoft.Xna.Framework.Vector2.Zero, false, 0f, MatrixElement.M22);
        bottomOffset = 400f;
        // Adds one button in the skin's primary accent colour, with no click handler attached.
        AddButton(fenvivik_common.Helpers.LocalisationManager.GetString((fenvivik_common.Helpers.FenvivikString)224), SkinResources.PrimaryAccentColor, (System.EventHandler)null, true, false, true);
    }

    public override void Update()
    {
        // The sliding panel is advanced before the base overlay, so both update in the same frame.
        panel.Update();
        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        // The panel is owned by this overlay, so it is disposed here before the base class
        // releases its own resources.
        panel.Dispose();
        base.Dispose(disposing);
    }
}
