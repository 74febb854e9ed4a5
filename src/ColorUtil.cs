using Microsoft.Xna.Framework.Graphics;

internal static class ColorUtil
{
    /// <summary>
    /// Moves each channel towards black by the given amount (0 keeps the colour, 1 gives black); alpha is kept.
    /// </summary>
    internal static Color Darken(Color colour, float amount)
    {
        float keep = 1f - amount;
        return new Color((byte)(colour.R * keep), (byte)(colour.G * keep), (byte)(colour.B * keep), colour.A);
    }

    internal static Color Alpha(Color colour, float alpha)
    {
        return new Color(colour.R, colour.G, colour.B, (byte)(alpha * 255));
    }
}
