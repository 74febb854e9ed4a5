/*
 * Plays a loaded BASS sample. Each Play takes a new channel from it and stores that in Channel, so
 * SetVolume and Stop act only on the latest play. Volumes are scaled by the effects volume
 * percentage. A Sample of 0 makes Play do nothing and return 0.
 */
using Un4seen.Bass;

/// <summary>
/// A loaded sample; each play takes a channel of it.
/// </summary>
internal sealed class ScaleTracker
{
    internal readonly int Sample;
    internal int Channel;

    internal ScaleTracker(int sample)
    {
        Sample = sample;
    }

    internal int Play(bool restart = true, bool effectsVolume = true)
    {
        if (Sample == 0) return 0;
        Channel = Bass.BASS_SampleGetChannel(Sample, false);
        // An effects volume of 80 gives a channel volume of 0.8. With effectsVolume false, the
        // volume is a flat 1.
        Bass.BASS_ChannelSetAttribute(Channel, BASSAttribute.BASS_ATTRIB_VOL, effectsVolume ? TimingHelper.EffectsVolume.Value / 100f : 1f);
        Bass.BASS_ChannelPlay(Channel, restart);
        return Channel;
    }

    internal void SetVolume(float volume)
    {
        if (Channel != 0)
            Bass.BASS_ChannelSetAttribute(Channel, BASSAttribute.BASS_ATTRIB_VOL, volume * TimingHelper.EffectsVolume.Value / 100f);
    }

    internal void Stop(bool free = false)
    {
        if (Channel != 0)
            Bass.BASS_ChannelStop(Channel);
        // Freeing the sample is separate from stopping and needs free set to true.
        if (free && Sample != 0)
            Bass.BASS_SampleFree(Sample);
    }
}
