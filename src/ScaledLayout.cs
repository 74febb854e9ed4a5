/*
 * A rectangle sized to 80% of a resolution preset, whose corners are recomputed whenever its width
 * or height is set.
 */
using Microsoft.Xna.Framework;

internal sealed partial class ScaledLayout
{
    private float width;
    private float height;
    private Vector2 topLeft;
    private Vector2 bottomRight;
    internal float Scale;
    internal bool IsVisible;
    private ResolutionPreset resolution;

    internal ScaledLayout(ResolutionPreset resolution)
    {
        this.resolution = resolution;
        Scale = 1f;
        // On an 800×600 preset the width is 640, spanning x = 80 to 720, and the height is 480,
        // spanning y = 60 to 540.
        SetWidth(resolution.Width * 0.8f);
        SetHeight(resolution.Height * 0.8f);
    }

    /// <summary>
    /// The layout stays centred in the preset resolution.
    /// </summary>
    private void SetWidth(float value)
    {
        width = value;
        topLeft.X = (resolution.Width - width) / 2f;
        bottomRight.X = topLeft.X + width;
    }

    private void SetHeight(float value)
    {
        height = value;
        topLeft.Y = (resolution.Height - height) / 2f;
        bottomRight.Y = topLeft.Y + height;
    }
}
