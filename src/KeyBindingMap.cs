/*
 * Holds an animated sprite, primary and secondary key bindings, and a table of animation frames
 * per binding.
 */
using System.Collections.Generic;

internal sealed class KeyBindingMap : ComponentHost
{
    private AnimatedSprite2 animation;
    internal KeyBinding Primary;
    internal KeyBinding Secondary;
    private Dictionary<KeyBinding, AnimationFrames2> frames = new Dictionary<KeyBinding, AnimationFrames2>();

    public KeyBindingMap() : base(false)
    {
    }
}
