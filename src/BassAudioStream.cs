using System;
using System.IO;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;

internal sealed partial class BassAudioStream : BeatmapBoundComponent
{
    internal int effectHandle;
    internal int reverseHandle;
    internal int sourceHandle;
    internal AudioStreamWrapper streamWrapper;
    internal AudioSync syncHandle;
    private float initialFrequency;
    private float frequency;
    internal bool isReversed;
    private BASS_FILEPROCS fileProcs;
    private byte[] readBuffer;
    private float lastFrequency;
    private double playbackRate;

    internal BassAudioStream(Stream stream, bool simpleMode = false, bool loop = false)
    {
        readBuffer = new byte[32768];
        lastFrequency = -1f;
        playbackRate = 100d;
        // The callback delegates are kept in a field so the garbage collector does not collect
        // them while the native side still calls them.
        fileProcs = new BASS_FILEPROCS(new FILECLOSEPROC(OnFileAccess), new FILELENPROC(OnFileLength), new FILEREADPROC(OnFileAccess), new FILESEEKPROC(OnFileAccess));
        SetSimpleMode(simpleMode);
        isReversed = loop;
        // Outside simple mode the source is decode-only and prescanned, because it is fed through
        // the tempo and reverse channels instead of playing directly.
        BASSFlag flags = IsSimpleMode() ? BASSFlag.BASS_DEFAULT : BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN;
        if (stream == null)
            throw new ConfigurationException();

        streamWrapper = stream as AudioStreamWrapper;
        // Non-wrapper streams are wrapped; simple mode passes 8 where the other mode passes -1.
        if (streamWrapper == null)
            streamWrapper = new AudioStreamWrapper(stream, simpleMode ? 8 : -1, null);

        sourceHandle = Bass.BASS_StreamCreateFileUser(BASSStreamSystem.STREAMFILE_NOBUFFER, flags, fileProcs, IntPtr.Zero);
        if (IsSimpleMode())
        {
            SetChannel(effectHandle = sourceHandle);
        }
        else
        {
            // The loop flag goes on the tempo channel, and the reverse channel reads from the same
            // decode source.
            SetChannel(effectHandle = BassFx.BASS_FX_TempoCreate(sourceHandle, loop ? BASSFlag.BASS_SAMPLE_LOOP : BASSFlag.BASS_DEFAULT));
            reverseHandle = BassFx.BASS_FX_ReverseCreate(sourceHandle, 5f, BASSFlag.BASS_DEFAULT);
            // Tempo tuning uses the quick algorithm with a 4 ms overlap and a 30 ms sequence.
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_USE_QUICKALGO, 1f);
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_OVERLAP_MS, 4f);
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS, 30f);
        }

        // Length is converted from bytes to milliseconds on the playing channel, so a 3.5 s stream
        // gives 3500.
        Offset = Bass.BASS_ChannelBytes2Seconds(GetChannel(), Bass.BASS_ChannelGetLength(GetChannel())) * 1000d;
        Bass.BASS_ChannelGetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_FREQ, ref initialFrequency);
        frequency = initialFrequency;
        TimingHelper.Register(this);
    }
}
