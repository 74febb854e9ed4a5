/*
 * Static render options kept as plain fields with their starting values, shared across the
 * program; nothing in this class reacts when they change.
 */
using Microsoft.Xna.Framework.Graphics;

internal static class RenderSettings
{
    internal static bool EnableAnimations;
    internal static bool EnableSmoothing;
    internal static bool EnableDepthTest = false;
    internal static float DimAmount = 0.2f;
    internal static Color BackgroundColor = Color.White;
    private static RenderTargetBuffer spriteLocalisedManager;
    internal static float PixelTolerance = 0.004f;
    private static ResourceGuard spriteManager;
    internal static float LineWidth;
}
