using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;

internal sealed partial class ProgressBarComponent : fenvivik.Framework.GameComponent
{
    public static Sprite ProgressBar;
    public static Sprite ProgressFill;
    private static bool initialized;

    /// <summary>
    /// Static state is shared by every instance of this component.
    /// </summary>
    private static readonly Stack<string> backStack = new Stack<string>();
    private static readonly Stack<string> forwardStack = new Stack<string>();
    private static List<Beatmap> beatmaps = new List<Beatmap>();
    internal static readonly SpriteManager2 OverlayTweenA = new SpriteManager2(true);
    internal static readonly SpriteManager2 OverlayTweenB = new SpriteManager2(true);
    private static bool firstRun = true;

    internal ProgressBarComponent(fenvivik.Framework.Game game) : base(game)
    {
        OverlayTweenA.Reset();
        OverlayTweenA.IsTransparent = true;
        OverlayTweenB.Reset();
        OverlayTweenB.IsTransparent = true;

        // Bar and fill share position and scale; the fill sits at a higher depth (0.97 vs 0.96) so
        // it draws over the bar.
        ProgressBar = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(-75f, 21f), 0.96f, true, new Color(40, 40, 40), StringTable.Lookup(1402473541));
        ProgressBar.Scale = 1.6f;
        ProgressBar.Size = new Vector2(150f, 3f);
        ProgressBar.HoverEffect = new Transformation(new Color(40, 40, 40), new Color(60, 60, 60), 0, 100);
        ProgressBar.IsClickable = true;
        ProgressBar.ToolTip = StringTable.Lookup(1402529818);
        ProgressBar.OnClick += onProgressBarClick;
        ProgressBar.AlwaysDraw = false;
        // Both start invisible and are shown by a toggle elsewhere.
        ProgressBar.Opacity = 0f;

        ProgressFill = new Sprite(GameBase.WhitePixel, SpriteType.Overlay, Anchor.TopLeft, Origin2.Default, new Vector2(-75f, 21f), 0.97f, true, Color.White, StringTable.Lookup(1402473541));
        ProgressFill.Scale = 1.6f;
        ProgressFill.Size = new Vector2(0f, 3f);
        ProgressFill.AlwaysDraw = false;
        ProgressFill.Opacity = 0f;

        KeyboardHandler.Register(new KeyboardHandler.KeyPressFilter(onKeyPressed));
    }

    public override void Update()
    {
        if (!isVisible())
            return;

        // A stopped track forces a refresh so the bar does not keep stale length data.
        if (TimingHelper.Status == AudioStatus.Stopped)
            initialized = false;

        if (!initialized)
            refresh();

        // Skipped at zero length to avoid dividing by zero. Example: position 30000 of 120000
        // gives 0.25 × 150 = 37.5 units of fill, before the 1.6 scale. Negative positions are
        // clamped to an empty fill.
        if (TimingHelper.GetLength() > 0)
            ProgressFill.Size = new Vector2(Math.Max(0f, (float)TimingHelper.Position / TimingHelper.GetLength()) * 150f, 3f);

        base.Update();
    }
}
