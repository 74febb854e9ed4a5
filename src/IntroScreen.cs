/*
 * Screen that lists beatmap packs fetched from the web. Initialize lays out fixed header sprites,
 * a search box and a loading line, builds a sliding panel for the list and starts a request. The
 * JSON reply is parsed on the request's thread; then, on the game thread, each pack gets three
 * sprites in the panel. layoutPacks filters and stacks the packs whenever the search box changes
 * focus or a key is pressed. Escape and the back overlay both return to the menu.
 */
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

    public IntroScreen() : base(null)
    {
    }

    public override void Initialize()
    {
        // The shared white pixel, stretched to the window and tinted backgroundColour, forms the
        // plain backdrop.
        container.Add(new Sprite(GameBase.WhitePixel, SpriteType.NativeScreen, Anchor.TopLeft, Origin2.Default, Vector2.Zero, 0f, true, backgroundColour, null)
        {
            Size = new Vector2(GameBase.Window.Width, GameBase.Window.Height)
        });

        // Anchored bottom-left, so the title's bottom edge sits at y = 60, near the subtitle at 58
        // and the rule at 62.
        TextSprite title = new TextSprite(StringTable.Lookup(1402507756), 28f, new Vector2(27.5f, 60f), 1f, true, Color.White) { Origin = Anchor.BottomLeft };
        container.Add(title);

        subtitleText = new TextSprite(StringTable.Lookup(1402507675), 20f, new Vector2(160f, 58f), 1f, true, new Color(254, 220, 97)) { Origin = Anchor.BottomLeft };
        container.Add(subtitleText);

        searchBox = new BeatmapListView(18, new Vector2(27.5f, 33f), 20, DrawLayer.Right);
        // A focus change on the search box re-filters the list.
        searchBox.AddFocusChangedHandler(new TextBox2.FocusChangedHandler(onSearchInput));
        container.Add(searchBox.Children);

        // A one-pixel rule starting at x = 27.5 and spanning the scaled width less 55, which
        // leaves 27.5 on each side.
        container.Add(new HoverSprite(new Vector2(27.5f, 62f), new Vector2(GameBase.Window.ScaledWidth() - 55f, 1f), 1f, Color.White));

        loadingText = new TextSprite(StringTable.Lookup(1402507709), 14f, new Vector2(27.5f, 70f), 1f, true, Color.White) { Origin = Anchor.TopLeft };
        container.Add(loadingText);

        // The list area starts at y = 90, with margins of 13.75 on the left and right and 27.5 at
        // the bottom: on a 640×480 scaled window it measures 612.5 × 362.5.
        panel = new SlidingPanel(new RectangleF(13.75f, 90f, GameBase.Window.ScaledWidth() - 27.5f, GameBase.Window.ScaledHeight() - 27.5f - 90f), Vector2.Zero, true, 0f, MatrixElement.Medium);

        // The request address is a format string filled with the last beatmap hash and the proxy
        // host; Finished is hooked before Perform, so the handler is in place when the reply
        // comes.
        pWebRequest request = new pWebRequest(StringTable.Lookup(1402507610), new object[] { ConfigBindings.LastBeatmapHash, ConfigBindings.ProxyHost });
        request.Finished += onRequestFinished;
        request.Perform();

        backOverlay = new BackOverlay(onBackClicked, true, false);
        // The back overlay has its own manager, which Draw renders after the panel so the overlay
        // stays on top.
        spriteManagerDialogs.Add(backOverlay.Elements);

        // This filter sees every key press until Dispose removes it.
        KeyboardHandler.AddFilter(new KeyboardHandler.KeyPressFilter(onSearchInput));

        base.Initialize();
    }

    public override void Draw()
    {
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
        // A new delegate for the same method and instance compares equal, so this removes the
        // filter added in Initialize.
        KeyboardHandler.RemoveFilter(new KeyboardHandler.KeyPressFilter(onSearchInput));
        panel.Dispose();
        searchBox.Dispose();
        spriteManagerDialogs.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The chart list arrives on a pool thread as a JSON array of packs; it is shown on the game thread.
    /// </summary>
    private void onRequestFinished(pWebRequest request, System.Exception e)
    {
        List<BeatmapPackInfo> result = null;
        if (e == null)
        {
            try
            {
                // A JSON error is folded into e, so it takes the same path as a failed request.
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BeatmapPackInfo>>(request.ResponseString);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                e = ex;
            }
        }
        // Sprite changes wait for the game thread's scheduler.
        GameBase.Scheduler.Add(delegate
        {
            if (result == null)
            {
                // With no list, the error text is shown; a reply of JSON null gives neither a list
                // nor an error, so the line is cleared.
                loadingText.Text = e != null ? e.Message : string.Empty;
                return;
            }
            packs = result;
            loadingText.FadeOut(200);
            float width = panel.Area.Width;
            foreach (BeatmapPackInfo pack in packs)
            {
                // Each pack row is a dark bar as wide as the panel and 44 high, the pack name, and
                // a yellow line with the acronym, the date range and the beatmap count.
                pack.SpriteList.Add(new Sprite(GameBase.WhitePixel, Vector2.Zero, 0.5f, true, new Color(50, 50, 48)) { Scale = 1.6f, Size = new Vector2(width, 44f) });
                pack.SpriteList.Add(new TextSprite(pack.name, 16f, new Vector2(14f, 4f), 1f, true, Color.White) { Origin = Anchor.TopLeft });
                pack.SpriteList.Add(new TextSprite(pack.acronym + "  " + pack.start_date.ToShortDateString() + " - " + pack.end_date.ToShortDateString() + "  (" + pack.beatmaps.Count + ")", 12f, new Vector2(14f, 24f), 1f, true, new Color(254, 220, 97)) { Origin = Anchor.TopLeft });
                panel.Add(pack.SpriteList);
            }
            // Laid out once all rows are in, so any search text already typed applies.
            layoutPacks();
        });
    }

    /// <summary>
    /// Stacks the packs that match the search text and hides the others.
    /// </summary>
    private void layoutPacks()
    {
        // Nothing is placed until the reply has arrived.
        if (packs == null)
            return;
        string terms = searchBox.Text;
        float y = 0f;
        foreach (BeatmapPackInfo pack in packs)
        {
            // An empty search shows every pack.
            bool visible = string.IsNullOrEmpty(terms) || pack.Search(terms);
            pack.SpriteList.Opacity = visible ? 1f : 0f;
            // Only visible rows move y on by 50 (a 44-high bar plus 6 of gap); a hidden row keeps
            // the current y under the next row. With three packs and the second filtered out, the
            // offsets are 0, 50 and 50, and the content is 100 high.
            pack.SpriteList.Velocity = new Vector2(0f, y);
            if (visible)
                y += 50f;
        }
        // The panel scrolls only over the height of the visible rows.
        panel.SetContentSize(new Vector2(panel.Area.Width, y));
    }

    private void onSearchInput(TextBox2 sender, bool focused)
    {
        layoutPacks();
    }

    /// <summary>
    /// Escape leaves the screen; other keys reach the search box first, and the list is filtered after.
    /// </summary>
    private bool onSearchInput(object sender, Microsoft.Xna.Framework.Input.Keys key)
    {
        if (key == Microsoft.Xna.Framework.Input.Keys.Escape)
        {
            onBackClicked(this, System.EventArgs.Empty);
            // Handled, so Escape goes no further.
            return true;
        }
        GameBase.Scheduler.Add(layoutPacks, true);
        // False lets the key go on to the search box.
        return false;
    }

    private void onBackClicked(object sender, System.EventArgs e)
    {
        GameBase.ChangeMode(FenvivikModes.Menu);
    }
}
