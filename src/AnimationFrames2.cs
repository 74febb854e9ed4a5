/*
 * Holds one animation's frames, a duration for each frame and the total duration, all fixed once
 * construction has stored them.
 */
using fenvivik.Graphics;

internal sealed class AnimationFrames2
{
    internal readonly pTexture[] frames;
    internal readonly int[] frameDurations;
    internal readonly double totalDuration;
    internal AnimationFrames2(pTexture[] frames, int[] frameDurations, double totalDuration)
    {
        this.frames = frames;
        this.frameDurations = frameDurations;
        this.totalDuration = totalDuration;
    }
}
