/*
 * A Player subclass with two extra behaviours. While its loader is active, it keeps the cursor's
 * shown state in step with mouse capture on key presses, and it updates its ranking component
 * before the base Player. With the Cinema mod on, it shrinks the playfield renderer and zeroes the
 * HUD layers before drawing.
 */
using System;
using fenvivik_common;
using fenvivik_common.Helpers;

internal sealed class ModeOverlay : Player
{
    private RankingComponent rankingComponent;

    public ModeOverlay()
    {
    }

    protected override void Dispose(bool disposing)
    {
        // Disposed before the base Player.
        if (rankingComponent != null)
            rankingComponent.Dispose();

        base.Dispose(disposing);
    }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Update()
    {
        if (loader.IsActive)
        {
            if (InputState.IsKeyPressed)
            {
                // ToggleCursor is called only when IsCursorShown differs from isMouseCaptured.
                if (InputState.isMouseCaptured && !IsCursorShown)
                    ToggleCursor();
                else if (!InputState.isMouseCaptured && IsCursorShown)
                    ToggleCursor();
            }
            rankingComponent.Update();
            base.Update();
        }
        else
        {
            base.Update();
        }
    }

    public override void Draw()
    {
        if (objectManager != null && ModState.IsActive(Mods.Cinema))
        {
            // Set every frame before base.Draw, so the scales hold during that draw.
            objectManager.Renderer.Scale = 0.01f;
            spriteManagerInterface.Scale = 0f;
            spriteManagerOverlay.Scale = 0f;
            spriteManagerScore.Scale = 0f;
            spriteManagerHealth.Scale = 0f;
            spriteManagerFlashlight.Scale = 0f;
            spriteManagerWidescreen.Scale = 0f;
        }
        base.Draw();
    }

    [Serializable]
    private sealed class DrawCache
    {
        public static VoidDelegate RefreshHandler;
        public static readonly DrawCache Instance = new DrawCache();
    }
}
