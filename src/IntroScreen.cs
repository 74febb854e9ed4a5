using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Primitives;
using fenvivik_common.Helpers;

internal sealed partial class IntroScreen : ContainerComponent
{
    private TextSprite subtitleText;

    private TextSprite loadingText;

    private BeatmapListView searchBox;

    private SlidingPanel panel;

    private List<BeatmapPackInfo> packs;

    private BackOverlay backOverlay;

    private Color backgroundColour = new Color(34, 34, 32);

    private SpriteManager2 spriteManagerDialogs = new SpriteManager2(true);

    /// <summary>
    /// The base receives no game reference; everything this screen shows is added to the container
    /// in Initialize.
    /// </summary>
    public IntroScreen() : base(null)
    {
    }

    public override void Initialize()
    {
        // Full-resolution fill in the background colour, added first so every later element draws
        // over it.
        container.Add(new Sprite(GameBase.WhitePixel, SpriteType.NativeScreen, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0f, true, backgroundColour, null)
        {
            Size = new Vector2(GameBase.Resolution.Width, GameBase.Resolution.Height)
        });

        TextSprite title = new TextSprite(StringTable.Lookup(1402507756), 28f, new Vector2(27.5f, 60f), 1f, true, Color.White) { Origin = Anchor.BottomLeft };
        container.Add(title);

        // The subtitle's left edge is fixed at x=160, so it sits beside the title only while the
        // title text stays narrower than about 132 units from x=27.5.
        subtitleText = new TextSprite(StringTable.Lookup(1402507675), 20f, new Vector2(160f, 58f), 1f, true, new Color(254, 220, 97)) { Origin = Anchor.BottomLeft };
        container.Add(subtitleText);

        searchBox = new BeatmapListView(18, new Vector2(27.5f, 33f), 20, DrawLayer.Right);
        searchBox.AddFocusChangedHandler(new TextBox2.FocusChangedHandler(onSearchInput));
        // Only the search box's sprites join the container; the box itself is disposed separately
        // in Dispose.
        container.Add(searchBox.Children);

        // A one-unit-high rule spanning the scaled width minus 27.5 on each side, e.g. 1024 - 55 =
        // 969 wide.
        container.Add(new HoverSprite(new Vector2(27.5f, 62f), new Vector2(GameBase.Resolution.ScaledWidth() - 55f, 1f), 1f, Color.White));

        loadingText = new TextSprite(StringTable.Lookup(1402507709), 14f, new Vector2(27.5f, 70f), 1f, true, Color.White) { Origin = Anchor.TopLeft };
        container.Add(loadingText);

        // Panel height leaves 90 at the top for the header and 27.5 at the bottom: scaled height -
        // 117.5.
        panel = new SlidingPanel(new RectangleF(13.75f, 90f, GameBase.Resolution.ScaledWidth() - 27.5f, GameBase.Resolution.ScaledHeight() - 27.5f - 90f), Vector2.Zero, true, 0f, MatrixElement.Medium);

        pWebRequest request = new pWebRequest(StringTable.Lookup(1402507610), new object[] { ConfigBindings.LastBeatmapHash, ConfigBindings.ProxyHost });
        // Subscribe before Perform so a request that finishes at once still reaches the handler.
        request.Finished += onRequestFinished;
        request.Perform();

        backOverlay = new BackOverlay(onBackClicked, true, false);
        spriteManagerDialogs.Add(backOverlay.Elements);

        // The filter is removed in Dispose by building a new delegate to the same method; delegate
        // equality on target and method is what lets that removal match.
        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(onSearchInput));

        base.Initialize();
    }

    public override void Draw()
    {
        // Order sets stacking: container, then panel, then the back overlay on top.
        base.Draw();
        panel.Draw();
        spriteManagerDialogs.Draw();
    }

    public override void Update()
    {
        base.Update();
        panel.Update();
    }

    protected override void Dispose(bool disposing)
    {
        KeyboardHandler.RemoveFilter(new KeyboardHandler.KeyPressFilter(onSearchInput));
        panel.Dispose();
        searchBox.Dispose();
        spriteManagerDialogs.Dispose();
        base.Dispose(disposing);
    }
}
