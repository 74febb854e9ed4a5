/*
 * Drives an online beatmap listing. The search box, three preset query buttons, two dropdowns and
 * a checkbox form a query, which refreshSearch sends as a web request. The reply comes back off
 * the game thread, and onSearchFinished schedules showResults to parse it into entries. Update
 * then lays those entries into the scrolling panel once resultsReady is set, and asks for the next
 * page when the panel nears its end. Audio that was playing is paused while the screen exists and
 * resumed on Dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics.Skinning;

internal sealed partial class BeatmapSelectScreen : ContainerComponent
{
    private readonly CheckBox2 checkbox;
    private readonly CollapsibleSection modeDropdown;
    private readonly CollapsibleSection filterDropdown;
    private readonly Sprite loadingSprite;
    private readonly TextSprite statusText;
    private readonly SlidingPanel scrollPanel;
    private readonly TextSprite headerText;
    private readonly EmptyTextSprite searchBox;
    private readonly SpriteManager2 spriteManager;
    private readonly SpriteManager2 overlaySpriteManager;
    /// <summary>
    /// Null until the first Update, which sets the default query and starts the first search.
    /// </summary>
    private string currentQuery;
    /// <summary>
    /// Set by showResults and consumed by the next Update, which does the layout on the update
    /// pass.
    /// </summary>
    private bool resultsReady;
    private readonly bool wasPlaying;
    private BackOverlay backButton;
    /// <summary>
    /// The game time from which Update compares the box with currentQuery, or -1 for no pending
    /// check. It starts at 0, so the box is compared every frame until a typed search sets -1.
    /// </summary>
    private int searchTime;
    /// <summary>
    /// True from the moment a request is sent until its results are laid out; it holds back paging
    /// and typed searches in the meantime.
    /// </summary>
    private bool isSearching;
    private string lastQuery;
    private string lastFilter;
    /// <summary>
    /// Zero-based page number sent as p; a new search resets it to 0.
    /// </summary>
    private int page;
    private bool hasMorePages;
    /// <summary>
    /// Always accessed under a lock on itself.
    /// </summary>
    private readonly List<BeatmapEntry> beatmapItems = new List<BeatmapEntry>();

    public BeatmapSelectScreen(fenvivik.Framework.Game game) : base(game)
    {
        // Only audio that this screen paused is resumed by Dispose.
        if (TimingHelper.Status == AudioStatus.Playing)
        {
            wasPlaying = true;
            TimingHelper.TogglePause();
        }

        spriteManager = new SpriteManager2(true);
        scrollPanel = new SlidingPanel(new Rectangle(0, 82, GameBase.Window.ScaledWidth() - 4 - 120, 350), Vector2.Zero, true, 0f, MatrixElement.Vertical);
        overlaySpriteManager = new SpriteManager2(true);

        headerText = new TextSprite(StringTable.Lookup(1402508057), 11f, new Vector2(20f, 40f), 1f, true, Color.YellowGreen);
        headerText.SetBold(true);
        spriteManager.Add(headerText);

        statusText = new TextSprite(string.Empty, 16f, new Vector2(20f, 80f), 1f, true, Color.White);
        spriteManager.Add(statusText);

        searchBox = new EmptyTextSprite(18, new Vector2(20f, 20f), 300f, false, 1.1f);
        searchBox.AddFocusChangedHandler(new TextBox2.FocusChangedHandler(onSearchFocusChanged));
        // The search box lives in the overlay manager, which Draw renders after the panel, so the
        // box stays above the list.
        overlaySpriteManager.Add<Sprite>(searchBox.Children);

        // Starts fully transparent; refreshSearch fades it in and the results layout fades it out.
        loadingSprite = new Sprite(TextureLoader.Load(StringTable.Lookup(1402508091), SkinSource.Fenvivik, null), new Vector2(320f, 240f), 1f, true, Color.TransparentWhite);
        loadingSprite.Origin = Anchor.Centre;
        loadingSprite.UpdateOriginPosition();
        // Added to the game-wide overlay manager, so Dispose must remove it explicitly.
        GameBase.OverlaySpriteManager.Add(loadingSprite);

        backButton = new BackOverlay(onMenuClicked, true, false);
        overlaySpriteManager.Add<Sprite>(backButton.Elements);

        // Three 100-wide buttons at x 330, 435 and 540, which leaves a 5-pixel gap between them.
        int x = 330;
        ArrowSelector button = new ArrowSelector(StringTable.Lookup(1402508075), new Vector2(x, 20f), new Vector2(100f, 20f), 1f, Color.Orange, new EventHandler(onFirstButtonClicked), true, false, null, true);
        spriteManager.Add<Sprite>(button.Sprites);
        x += 105;
        button = new ArrowSelector(StringTable.Lookup(1402508505), new Vector2(x, 20f), new Vector2(100f, 20f), 1f, Color.OrangeRed, new EventHandler(onSecondButtonClicked), true, false, null, true);
        spriteManager.Add<Sprite>(button.Sprites);
        x += 105;
        button = new ArrowSelector(StringTable.Lookup(1402508489), new Vector2(x, 20f), new Vector2(100f, 20f), 1f, Color.SkyBlue, new EventHandler(onThirdButtonClicked), true, false, null, true);
        spriteManager.Add<Sprite>(button.Sprites);

        TextSprite label = new TextSprite(StringTable.Lookup(1402508535), 11f, new Vector2(5f, 55f), 1f, true, Color.White);
        label.SetBold(true);
        spriteManager.Add(label);

        checkbox = new CheckBox2(StringTable.Lookup(1402508520), 0.88f, new Vector2(320f, 54f), 1f, false, 0f);
        spriteManager.Add<Sprite>(checkbox.Sprites);
        checkbox.AddCheckedHandler(new ObjectFlagCallback(onCheckboxChecked));

        // Each item's tag becomes the r parameter of the request; Initialize later selects tag 0.
        modeDropdown = new CollapsibleSection(overlaySpriteManager, string.Empty, new Vector2(50f, 54f));
        modeDropdown.Add(StringTable.Lookup(1402502034), 4);
        modeDropdown.Add(StringTable.Lookup(1402508421), 0);
        modeDropdown.Add(StringTable.Lookup(1402508472), 7);
        modeDropdown.Add(StringTable.Lookup(1402508450), 3);
        modeDropdown.Add(StringTable.Lookup(1402508370), 8);
        modeDropdown.Add(StringTable.Lookup(1402508358), 2);
        modeDropdown.Add(StringTable.Lookup(1402508403), 5);
        modeDropdown.SetSelected(4, true);
        modeDropdown.AddChangedHandler(new EventHandler(onModeChanged));

        label = new TextSprite(StringTable.Lookup(1402508387), 11f, new Vector2(180f, 55f), 1f, true, Color.White);
        label.SetBold(true);
        spriteManager.Add(label);

        // Item tags become the m parameter; -1 is selected at the start.
        filterDropdown = new CollapsibleSection(overlaySpriteManager, string.Empty, new Vector2(220f, 54f), 85f, 1f);
        filterDropdown.Add(StringTable.Lookup(1402502034), -1);
        filterDropdown.Add(StringTable.Lookup(1402495784), 0);
        filterDropdown.Add(StringTable.Lookup(1402523095), 1);
        filterDropdown.Add(StringTable.Lookup(1402523083), 2);
        filterDropdown.Add(StringTable.Lookup(1402523126), 3);
        filterDropdown.SetSelected(-1, true);
        filterDropdown.AddChangedHandler(new EventHandler(onFilterChanged));

        // Dispose removes it with a new delegate instance, which works because delegates compare
        // equal by target and method.
        KeyboardHandler.AddStateFilter(new KeyboardHandler.KeyStateFilter(onKey));
    }

    public override void Initialize()
    {
        modeDropdown.SetSelected(0, false);
        base.Initialize();
    }

    protected override void Dispose(bool disposing)
    {
        beatmapItems.ForEach(onDisposeItem);
        // Unhooked early so that no key reaches the screen while it is being torn down.
        KeyboardHandler.RemoveStateFilter(new KeyboardHandler.KeyStateFilter(onKey));
        spriteManager.Dispose();
        overlaySpriteManager.Dispose();
        scrollPanel.Dispose();
        searchBox.Dispose();
        GameBase.OverlaySpriteManager.Remove(loadingSprite);
        base.Dispose(disposing);
        if (wasPlaying)
            TimingHelper.TogglePause();
    }

    public override void Draw()
    {
        // Drawn in order: the fixed sprites, then the list, then the overlays, so dropdowns and
        // the search box cover the list.
        spriteManager.Draw();
        scrollPanel.Draw();
        overlaySpriteManager.Draw();
        base.Draw();
    }

    public override void Update()
    {
        // The box takes no typing while a dialog is open.
        searchBox.SetAcceptsInput(!PlayfieldState.IsDialogOpen());

        bool checkQuery;
        // On the first frame isSearching is cleared, so the duplicate check in refreshSearch
        // cannot skip this opening search.
        if (currentQuery == null)
        {
            currentQuery = StringTable.Lookup(1402508311);
            isSearching = false;
            refreshSearch(true);
            checkQuery = false;
        }
        else
        {
            // Example: a key pressed at time 1000 sets searchTime to 1300, and the box is not
            // compared before 1300; Enter sets it to the current time.
            checkQuery = searchTime >= 0 && !(searchTime > GameBase.Time);
        }

        if (checkQuery)
        {
            bool changed = searchBox.GetText() != currentQuery;
            if (searchBox.GetText().Length == 0)
            {
                // Clearing the box brings back the default listing, unless a preset query is
                // showing; this is why a preset button, which also empties the box, keeps its own
                // results.
                if (changed && currentQuery != StringTable.Lookup(1402508311) && currentQuery != StringTable.Lookup(1402508505) && currentQuery != StringTable.Lookup(1402508489))
                {
                    currentQuery = StringTable.Lookup(1402508311);
                    refreshSearch(true);
                }
            }
            else if (!isSearching & changed)
            {
                currentQuery = searchBox.GetText();
                refreshSearch(true);
                searchTime = -1;
            }
        }

        scrollPanel.Update();

        // Paging needs more pages and no request in flight; the threshold is derived from the
        // panel's Offset and visible Area height.
        if (scrollPanel.ScrollOffset.Y > scrollPanel.Offset.Y - scrollPanel.Area.Height && hasMorePages && !isSearching)
        {
            page++;
            refreshSearch(false);
        }

        if (resultsReady)
        {
            loadingSprite.FadeOut(200, EasingType.None, 0);

            int y = 0;
            lock (beatmapItems)
            {
                foreach (BeatmapEntry item in beatmapItems)
                {
                    // Entries whose Layout returns true have their sprites added to the panel.
                    if (item.Layout(new Vector2(10f, y)))
                        scrollPanel.FrontBuffer.Add<Sprite>(item.Sprites);
                    y += 30;
                }
            }

            // Rows are 30 apart, and the content height has one spare row; for example, 40 entries
            // give y = 1200 and a height of 1230.
            scrollPanel.SetContentSize(new Vector2(640f, y + 30));
            isSearching = false;
            resultsReady = false;
        }

        base.Update();
    }

    private fenvivik_common.Helpers.pWebRequest searchRequest;
    private int resultTotal;

    private void onSearchFocusChanged(TextBox2 sender, bool focused)
    {
        // Leaving the box searches for what it holds now.
        if (!focused)
            searchTime = GameBase.Time;
    }

    private void onCheckboxChecked(object sender, bool flag)
    {
        refreshSearch(true);
    }

    private void onModeChanged(object sender, EventArgs e)
    {
        refreshSearch(true);
    }

    /// <summary>
    /// Typing in the box polls it 300 ms after the last key; Escape clears it or leaves.
    /// </summary>
    private bool onKey(object sender, Microsoft.Xna.Framework.Input.Keys key, bool pressed)
    {
        // Key releases, and any key while an overlay is open, are left alone.
        if (!pressed || FadeOverlay.Open.Count > 0)
            return false;
        if (key == Microsoft.Xna.Framework.Input.Keys.Escape)
        {
            if (searchBox.GetText().Length > 0)
                searchBox.SetText(string.Empty);
            else
                onMenuClicked(this, EventArgs.Empty);
            return true;
        }
        // Any key other than Escape restarts the 300 ms wait, and Enter makes it zero. Returning
        // false lets the key still reach the box.
        searchTime = GameBase.Time + (key == Microsoft.Xna.Framework.Input.Keys.Enter ? 0 : 300);
        return false;
    }

    /// <summary>
    /// Asks the web listing for the current query, status, mode and page; a new search empties
    /// the list first, and the same query and filter are not asked for twice in a row.
    /// </summary>
    private void refreshSearch(bool newSearch)
    {
        if (currentQuery == null)
            return;
        // For example, mode tag 0, filter -1 and an unchecked box give "0,-1,0"; this string is
        // used only to detect repeated searches.
        string filter = modeDropdown.Tag + "," + filterDropdown.Tag + "," + (checkbox.Checked ? 1 : 0);
        if (newSearch)
        {
            // Only an identical search that is still in flight is skipped; repeating a finished
            // search sends it again.
            if (isSearching && currentQuery == lastQuery && filter == lastFilter)
                return;
            page = 0;
            hasMorePages = false;
            lock (beatmapItems)
            {
                beatmapItems.ForEach(onDisposeItem);
                beatmapItems.Clear();
            }
            scrollPanel.FrontBuffer.Reset();
            scrollPanel.SetContentSize(new Vector2(640f, 0f));
            scrollPanel.ResetLayout();
        }
        lastQuery = currentQuery;
        lastFilter = filter;
        isSearching = true;
        statusText.Text = string.Empty;
        loadingSprite.FadeIn(200, EasingType.None, 0);

        // The previous request is aborted. showResults also discards any reply whose request is no
        // longer the current one, so stale pages never mix in.
        searchRequest?.Abort();
        // q carries the encoded query, r the mode tag, m the filter tag, d the checkbox as 1 or 0,
        // and p the page.
        searchRequest = new fenvivik_common.Helpers.pWebRequest(BuildInfo.GetApiEndpoint() + "web/fenvivik-search.php?q=" + fenvivik_common.Helpers.GeneralHelper.UrlEncodeParam(currentQuery)
            + "&r=" + modeDropdown.Tag + "&m=" + filterDropdown.Tag + "&d=" + (checkbox.Checked ? "1" : "0") + "&p=" + page
            + "&username=" + (string)ConfigBindings.LastBeatmapHash + "&password=" + (string)ConfigBindings.ProxyHost);
        searchRequest.Finished += onSearchFinished;
        searchRequest.Perform();
    }

    /// <summary>
    /// The first line holds the total number of results, then one '|'-separated line per set;
    /// the list changes on the update thread.
    /// </summary>
    private void onSearchFinished(fenvivik_common.Helpers.pWebRequest request, Exception e)
    {
        // The reply arrives off the game thread; the scheduler moves parsing and list changes onto
        // the game thread.
        GameBase.Scheduler.Add(() => showResults(request, e));
    }

    private void showResults(fenvivik_common.Helpers.pWebRequest request, Exception e)
    {
        // A reply to an aborted or superseded request is ignored.
        if (request != searchRequest)
            return;
        if (e != null)
        {
            // On an error, paging stops and resultsReady is still set, so the loading sprite fades
            // out and isSearching is cleared.
            statusText.Text = e.Message;
            hasMorePages = false;
            resultsReady = true;
            return;
        }
        string[] lines = request.ResponseString.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        lock (beatmapItems)
        {
            // A first line that is no count is the server's message.
            if (lines.Length == 0 || !int.TryParse(lines[0].Trim(), out resultTotal))
            {
                statusText.Text = lines.Length > 0 ? lines[0] : string.Empty;
                // -1 makes hasMorePages false, because the entry count is never below it.
                resultTotal = -1;
            }
            // Result lines start after the first line; a line that BeatmapEntry cannot parse is
            // skipped silently.
            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    beatmapItems.Add(new BeatmapEntry(lines[i].TrimEnd('\r')));
                }
                catch (Exception) { }
            }
            // Example: a total of 120 after two pages of 40 leaves 80 < 120, so paging continues.
            // A page with no result lines stops paging whatever the total.
            hasMorePages = lines.Length > 1 && beatmapItems.Count < resultTotal;
            // Zero results show the number 0 as the status.
            if (resultTotal == 0)
                statusText.Text = resultTotal.ToString();
        }
        resultsReady = true;
    }

    private void onMenuClicked(object sender, EventArgs e)
    {
        GameBase.ChangeMode(FenvivikModes.Menu);
    }

    /// <summary>
    /// The three preset buttons empty the box and search a fixed query; Update's empty-box check
    /// leaves these queries in place.
    /// </summary>
    private void onFirstButtonClicked(object sender, EventArgs e)
    {
        searchBox.SetText(string.Empty);
        currentQuery = StringTable.Lookup(1402508311);
        refreshSearch(true);
    }

    private void onSecondButtonClicked(object sender, EventArgs e)
    {
        searchBox.SetText(string.Empty);
        currentQuery = StringTable.Lookup(1402508505);
        refreshSearch(true);
    }

    private void onThirdButtonClicked(object sender, EventArgs e)
    {
        searchBox.SetText(string.Empty);
        currentQuery = StringTable.Lookup(1402508489);
        refreshSearch(true);
    }

    private void onFilterChanged(object sender, EventArgs e)
    {
        refreshSearch(true);
    }

    private void onDisposeItem(BeatmapEntry item)
    {
        item.Dispose();
    }
}
