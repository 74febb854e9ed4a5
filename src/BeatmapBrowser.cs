/*
 * Shows an overlay grid of the files in the current beatmap's folder that match two looked-up
 * patterns, loads each one as a texture, and lets the user pick one. The result is exposed through
 * SelectedSongName and SelectedIndex. The constructor fills pendingFiles. Each Update turns at
 * most one pending file into a tile, and no more often than every 40 ms of game time, so a large
 * folder fills in gradually. Files that form a numbered frame sequence become a single animated
 * tile. Each tile's TileState click handler writes the pick back into the browser and moves the
 * orange highlight through the shared selectedBackground field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using fenvivik.GameplayElements.Beatmaps;

internal sealed partial class BeatmapBrowser : FadeOverlay
{
    /// <summary>
    /// Scrollable area that owns every tile, backdrop and label sprite; it is updated, drawn and
    /// disposed together with the overlay.
    /// </summary>
    private readonly SlidingPanel panel;
    /// <summary>
    /// Centre of the most recently placed tile; it also sizes the panel's content after each
    /// loading step.
    /// </summary>
    private float tileX;
    private float tileY;
    /// <summary>
    /// Absolute paths still waiting to become tiles. The head is always processed next, and later
    /// frames of a sequence are removed early so they never get a tile of their own.
    /// </summary>
    private List<string> pendingFiles;
    /// <summary>
    /// Number of tiles laid out so far; it picks the grid slot for the next one.
    /// </summary>
    private int tileCount;
    /// <summary>
    /// GameBase.Time of the last loading step, used to space the steps at least 40 ms apart.
    /// </summary>
    private int lastLoadTime;
    /// <summary>
    /// Path of the picked file, relative to folderPath; it is null until a tile is clicked, and
    /// closing clears it.
    /// </summary>
    internal string SelectedSongName;
    internal bool IsSearching;
    internal int SelectedIndex;
    public double ScrollOffset;
    /// <summary>
    /// Folder that is scanned. Its prefix plus a separator is stripped from each path to get the
    /// tile's relative path.
    /// </summary>
    private string folderPath;
    /// <summary>
    /// Stays true until pendingFiles has been emptied; after that, Update only updates the panel
    /// and the base overlay.
    /// </summary>
    private bool isLoading = true;

    internal BeatmapBrowser()
        : base(StringTable.Lookup(1402523262), true)
    {
        panel = new SlidingPanel(new Rectangle(0, 50, 640, 360), new Vector2(640f, 480f), false, 0f, MatrixElement.Standard);

        // A packaged beatmap is first copied out to its local folder, overwriting only older
        // files, so that the scan below runs over real files.
        if (BeatmapManager.GetCurrent().isOsz2Package)
        {
            BeatmapManager.GetCurrent().CopyContentsToLocal(Beatmap.CopyColissionMode.OverwriteIfNewer, false);
            folderPath = BeatmapManager.GetCurrent().GetLocalFolder();
        }
        else
        {
            folderPath = BeatmapManager.GetCurrent().GetFolderPath();
        }

        pendingFiles = new List<string>();

        // The gray button clears the selection and closes; the orange one closes only once a tile
        // has been picked.
        ArrowSelector button = new ArrowSelector(StringTable.Lookup(1402474398), new Vector2(40f, 440f), new Vector2(240f, 30f), 1f, Color.Gray, new EventHandler(OnCloseClicked), true, false, null, true);
        overlayContainer.Add(button.Sprites);
        button = new ArrowSelector(StringTable.Lookup(1402523241), new Vector2(360f, 440f), new Vector2(240f, 30f), 1f, Color.Orange, new EventHandler(OnSelectClicked), true, false, null, true);
        overlayContainer.Add(button.Sprites);

        // Both patterns are searched recursively, so files in subfolders are listed too, and their
        // relative paths keep the subfolder part.
        pendingFiles.AddRange(Directory.GetFiles(folderPath, StringTable.Lookup(1402523161), SearchOption.AllDirectories));
        pendingFiles.AddRange(Directory.GetFiles(folderPath, StringTable.Lookup(1402523149), SearchOption.AllDirectories));
    }

    public override void Update()
    {
        // A fresh TileState is made on every call. It only outlives the call when a tile is built,
        // because the backdrop's click handler holds on to it.
        TileState tile = new TileState();
        tile.Owner = this;

        // Throttle: one file per step, with more than 40 ms of game time between steps.
        if (isLoading && GameBase.Time - lastLoadTime > 40)
        {
            if (pendingFiles.Count > 0)
            {
                // Six tiles per row, 100 units apart. For example, the eighth tile (tileCount 7)
                // lands at x = 80 + 100·1 = 180 and y = 50 + 1·100 = 150.
                tileX = 80 + 100 * (tileCount % 6);
                tileY = 50 + tileCount / 6 * 100;
                tileCount++;

                // Removes the folder prefix, leaving the relative path that is used both to load
                // the texture and as the label.
                tile.SongPath = pendingFiles[0].Replace(folderPath + Path.DirectorySeparatorChar, string.Empty);
                tile.Tile = null;
                tile.AnimationTime = 0;

                // A path whose fifth character from the end is '0' is treated as the start of a
                // frame sequence. The check is skipped when only one file is left.
                if (pendingFiles.Count > 1 && tile.SongPath[tile.SongPath.Length - 5] == '0')
                {
                    List<pTexture> textures = new List<pTexture>();
                    int frame = 0;
                    // Each frame name is made by replacing a looked-up substring with the running
                    // frame number plus another looked-up string. The loop ends at the first name
                    // that yields no texture.
                    while (true)
                    {
                        string frameName = tile.SongPath.Replace(StringTable.Lookup(1402523614), (frame++).ToString() + StringTable.Lookup(1402489357));
                        pTexture texture = TextureLoader.Load(frameName, SkinSource.Beatmap, null);
                        if (texture == null)
                            break;
                        // Frame 0 is pendingFiles[0] and is removed by RemoveAt at the end of the
                        // step; every later frame is taken out of the queue here so it gets no
                        // tile of its own.
                        if (frame > 1)
                            pendingFiles.Remove(folderPath + Path.DirectorySeparatorChar + frameName);
                        textures.Add(texture);
                    }

                    // A sequence that yields only one frame falls through and is shown as a plain
                    // sprite below.
                    if (textures.Count > 1)
                    {
                        AnimatedSprite2 animation = new AnimatedSprite2(textures.ToArray(), SpriteType.Standard, Anchor.Centre, Origin2.Game, new Vector2(tileX, tileY), 0.98f, true, Color.White, null);
                        // Fits the larger side into 98 units; for example, a 196×98 image gets a
                        // scale of 0.5.
                        animation.Scale = 98f / Math.Max(animation.Height, animation.Width);
                        panel.FrontBuffer.Add((Drawable2)animation);
                        tile.Tile = animation;
                        // The stored path has the looked-up marker replaced, so the selection is
                        // not the name of the frame-0 file.
                        tile.SongPath = tile.SongPath.Replace(StringTable.Lookup(1402523614), StringTable.Lookup(1402489357));
                        // Two beats are spread over all frames, or 500 ms per frame when there is
                        // no active timing point. A 500 ms beat and 4 frames give 250 ms per
                        // frame.
                        tile.AnimationTime = (int)(TimingHelper.GetActiveTimingPoint() != null ? TimingHelper.GetActiveTimingPoint().beatLength * 2d / textures.Count : 500d);
                        animation.SetFrameDelay(tile.AnimationTime);
                    }
                }

                // Reached both for ordinary files and for sequences that loaded fewer than two
                // frames.
                if (tile.Tile == null)
                {
                    tile.Tile = new Sprite(TextureLoader.Load(tile.SongPath, SkinSource.Beatmap, null), SpriteType.Standard, Anchor.Centre, Origin2.Game, new Vector2(tileX, tileY), 0.98f, true, Color.White, null);
                    tile.Tile.Scale = 98f / Math.Max(tile.Tile.Height, tile.Tile.Width);
                    panel.FrontBuffer.Add((Drawable2)tile.Tile);
                }

                // Clickable 100×100 backdrop, offset 39 units up and left of the tile's centre. It
                // carries the grey hover tint and the click that selects the tile.
                Sprite background = new Sprite(GameBase.WhitePixel, SpriteType.Standard, Anchor.TopLeft, Origin2.Game, new Vector2(tileX - 39f, tileY - 39f), 0.9f, true, new Color(15, 15, 15, 255), null);
                background.HoverEffect = new Transformation(background.Tint, new Color(50, 50, 50, 255), 0, 100);
                // Parenting to the tile ties the backdrop to the sprite that SelectedIndex is
                // later looked up by.
                background.Parent = tile.Tile;
                background.AddClickHandler(new EventHandler(tile.OnTileClicked));
                background.IsClickable = true;
                background.Size = new Vector2(100f, 100f);
                panel.FrontBuffer.Add((Drawable2)background);

                // Wrapped 8-point label of the relative path, placed above the backdrop's corner.
                TextSprite label = new TextSprite(tile.SongPath, 8f, new Vector2(tileX - 39f, tileY - 50f), new Vector2(100f, 100f), 1f, true, Color.White, true);
                label.isCentered = false;
                label.isDefaultSized = false;
                label.SetWrap(true);
                panel.FrontBuffer.Add((Drawable2)label);

                // The head is removed last so that pendingFiles[0] stays valid for the whole step
                // above.
                pendingFiles.RemoveAt(0);
            }

            // Content extends one tile past the last placed centre, so scrolling can reach the
            // newest row.
            panel.SetContentSize(new Vector2(tileX + 100f, tileY + 100f));
            lastLoadTime = GameBase.Time;

            if (pendingFiles.Count == 0)
                isLoading = false;
        }

        panel.Update();
        base.Update();
    }

    /// <summary>
    /// Backdrop of the currently picked tile, or null; it is read and replaced by
    /// TileState.OnTileClicked.
    /// </summary>
    private Sprite selectedBackground;

    internal override void Draw()
    {
        base.Draw();
        panel.Draw();
    }

    /// <summary>
    /// Closing without a choice leaves no file selected.
    /// </summary>
    private void OnCloseClicked(object sender, EventArgs e)
    {
        SelectedSongName = null;
        Close();
    }

    private void OnSelectClicked(object sender, EventArgs e)
    {
        // With no pick, the select button does nothing and the overlay stays open.
        if (SelectedSongName != null)
            Close();
    }

    protected override void Dispose(bool disposing)
    {
        // The panel owns the tile sprites, so it is disposed here before the base overlay.
        panel.Dispose();
        base.Dispose(disposing);
    }

    private sealed partial class TileState
    {
        /// <summary>
        /// Browser whose selection fields and highlight this tile updates.
        /// </summary>
        public BeatmapBrowser Owner;
        /// <summary>
        /// Tile sprite or animation; its position in the panel's FrontBuffer becomes SelectedIndex.
        /// </summary>
        public Sprite Tile;
        public string SongPath;
        public int AnimationTime;

        /// <summary>
        /// Picks this tile's file; the highlight (kept while hovered off) moves from the previous pick.
        /// </summary>
        internal void OnTileClicked(object sender, EventArgs e)
        {
            Sprite background = (Sprite)sender;
            if (Owner.selectedBackground != null)
            {
                // The old backdrop gets the new one's hover effect, so it reacts to hovering
                // again, and then fades back to the base grey.
                Owner.selectedBackground.HoverEffect = background.HoverEffect;
                Owner.selectedBackground.FadeColour(new Color(15, 15, 15, 255), 100);
            }
            // Removing the hover effect keeps the orange from being replaced while the pointer
            // moves off.
            background.HoverEffect = null;
            background.FadeColour(Color.Orange, 100);
            Owner.selectedBackground = background;
            Owner.SelectedSongName = SongPath;
            // This is an index into FrontBuffer, which also holds backdrops and labels, so it is a
            // list position rather than the tile's ordinal.
            Owner.SelectedIndex = Owner.panel.FrontBuffer.Items.IndexOf(Tile);
        }
    }
}
