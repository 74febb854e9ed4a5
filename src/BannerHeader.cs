/*
 * A clickable header strip with a gear icon. Each click toggles the highlight and fades the
 * background to white or back to the accent colour over 100 ms. While it is highlighted, Update
 * turns the gear on every call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics.Skinning;

internal sealed partial class BannerHeader : ComponentHost
{
    Sprite background;
    GlyphSprite icon;
    internal bool IsHighlighted;
    Color accentColour = new Color(237, 181, 50);

    public BannerHeader(SidebarOverlay overlay)
        : base(true)
    {
        host.Add(background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402529302), SkinSource.Fenvivik, null), SpriteType.Native, Anchor.CentreLeft, Origin2.Game, Vector2.Zero, 0.91f, true, accentColour, null) { DrawWidth = 120 });
        host.Add(icon = new GlyphSprite(IconType.gear, 18f, new Vector2(10f, 0f)) { Depth = 0.92f, Field = SpriteType.Native, Origin = Anchor.Centre });

        background.IsClickable = true;
        background.OnClick += delegate { onBackgroundClick(overlay); };

        host.ClampToBounds = true;
    }

    private void onBackgroundClick(SidebarOverlay overlay)
    {
        IsHighlighted = !IsHighlighted;
        background.FadeColour(IsHighlighted ? Color.White : accentColour, 100);
    }

    internal void Update()
    {
        // The gear turns slowly while the header is highlighted.
        if (IsHighlighted)
            icon.Rotation += 0.002f * (float)fenvivik.GameBase.FrameRatio * 16.7f;
    }

    internal void Draw()
    {
        host.Draw();
    }
}
