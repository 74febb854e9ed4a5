/*
 * Abstract base for a beatmap-bound component that holds an offset, a pause flag and a BASS
 * channel handle. Subclasses supply the time updates, seeking and the SetDisposed cleanup, which
 * Dispose calls with true and the finalizer calls with false.
 */
using System;
using fenvivik.GameplayElements.Beatmaps;

internal abstract class BeatmapBoundComponent : IDisposable
{
    internal Beatmap Beatmap;
    internal bool IsDisposed;
    private bool isInitialized;
    internal bool IsPaused;
    internal double Offset;
    private int lastTime;
    private bool isSeeking;

    internal abstract void UpdateTime(float time);

    internal abstract void UpdateTime(double time);

    internal abstract void SetDisposed(bool disposing);

    public abstract void Seek(double time);

    protected BeatmapBoundComponent()
    {
    }

    ~BeatmapBoundComponent()
    {
        // Dispose sets IsDisposed before calling SetDisposed(true), so a later finalizer run does
        // no second cleanup.
        if (!IsDisposed)
            SetDisposed(false);
    }

    public void Dispose()
    {
        IsDisposed = true;
        SetDisposed(true);
    }

    private int channel;
    private bool simpleMode;

    internal int GetChannel() => channel;

    /// <summary>
    /// True only for the BASS playing state; any other state of the stored channel gives false.
    /// </summary>
    internal bool IsPlaying() => Un4seen.Bass.Bass.BASS_ChannelIsActive(channel) == Un4seen.Bass.BASSActive.BASS_ACTIVE_PLAYING;

    internal void SetChannel(int handle) => channel = handle;

    internal bool IsSimpleMode() => simpleMode;

    internal void SetSimpleMode(bool value) => simpleMode = value;
}
