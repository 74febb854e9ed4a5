using System;
using Un4seen.Bass;

/// <summary>
/// A sync set on a channel (end of track), kept with its callback so it is not collected.
/// </summary>
internal sealed class AudioSync
{
    internal readonly int Channel;
    internal readonly int Handle;
    readonly SYNCPROC proc;

    internal AudioSync(int channel, Action onEnd)
    {
        Channel = channel;
        proc = (h, c, d, u) => onEnd();
        Handle = Bass.BASS_ChannelSetSync(channel, BASSSync.BASS_SYNC_END, 0, proc, IntPtr.Zero);
    }

    internal void Remove() => Bass.BASS_ChannelRemoveSync(Channel, Handle);
}
