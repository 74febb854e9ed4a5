/*
 * Declares a slider hit object with a fixed colour, an end position pinned to its start, a combo
 * number held at -1, and a list of ticks, each with a time, a sprite and a hit flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using HitObjectSoundType = fenvivik.GameplayElements.HitObjects.HitObjectSoundType;

internal sealed class Slider : SliderObject
{
    private DigitSprite counter;
    private int lastTick;
    private float ballRotation;
    private float ballScale;
    private float followScale;
    private Sprite ball;
    private Sprite followCircle;
    private bool firstUpdate = true;
    private double lastTime;
    private double progress;
    internal bool IsDrawn;
    internal readonly List<SliderTick> Ticks = new List<SliderTick>();

    internal Slider(HitObjectManager manager, Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveType curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> soundTypes, bool hasHitSound)
        : base(manager, position, startTime, newCombo, soundType, curveType, repeatCount, length, points, soundTypes, 0)
    {
        base.SetColour(new Color(252, 184, 6));
        HasHitSound = hasHitSound;
    }

    public override Vector2 EndPosition
    {
        get { return Position; }
        // Assignments are ignored, so EndPosition always follows Position.
        set { }
    }

    public override int ComboNumber
    {
        get { return -1; }
        // The getter returns -1 and the setter stores -1, whatever is assigned.
        set { base.ComboNumber = -1; }
    }

    /// <summary>
    /// One entry of Ticks; its time and sprite are fixed when it is made.
    /// </summary>
    internal sealed class SliderTick
    {
        internal readonly int Time;
        internal readonly Sprite Sprite;
        internal bool IsHit;

        internal SliderTick(int time, Sprite sprite)
        {
            Time = time;
            Sprite = sprite;
        }
    }
}
