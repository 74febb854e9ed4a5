/*
 * Plays audio through BASS from any .NET Stream, feeding it with user file callbacks. The
 * constructor wraps the stream and opens a BASS source that pulls data through OnFileRead,
 * OnFileLength and OnFileSeek. In simple mode the source itself is the playable channel. Otherwise
 * a tempo channel and a reverse channel are created over the source, and the tempo channel becomes
 * the playable one. Play, Pause, SetVolume, SetRate and Seek all act on that playable channel.
 * SetDisposed frees every handle it opened and unregisters from TimingHelper.
 */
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
    /// <summary>
    /// Kept in a field so the callback delegates stay referenced for as long as BASS can call them.
    /// </summary>
    private BASS_FILEPROCS fileProcs;
    /// <summary>
    /// Scratch buffer for OnFileRead; it starts at 32 KB and grows when BASS asks for more bytes.
    /// </summary>
    private byte[] readBuffer;
    private float lastFrequency;
    private double playbackRate;

    internal BassAudioStream(Stream stream, bool simpleMode = false, bool loop = false)
    {
        readBuffer = new byte[32768];
        lastFrequency = -1f;
        // Rate is in percent, so 100 means normal speed.
        playbackRate = 100d;
        fileProcs = new BASS_FILEPROCS(new FILECLOSEPROC(OnFileClose), new FILELENPROC(OnFileLength), new FILEREADPROC(OnFileRead), new FILESEEKPROC(OnFileSeek));
        SetSimpleMode(simpleMode);
        isReversed = loop;
        // In simple mode the source plays directly; otherwise the source only decodes, with a
        // prescan, and feeds the tempo channel.
        BASSFlag flags = IsSimpleMode() ? BASSFlag.BASS_DEFAULT : BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN;
        // A null stream throws before any BASS handle exists.
        if (stream == null)
            throw new ConfigurationException();

        // A stream that is already a wrapper is used as it is; any other stream is wrapped, with 8
        // passed in simple mode and -1 otherwise.
        streamWrapper = stream as AudioStreamWrapper;
        if (streamWrapper == null)
            streamWrapper = new AudioStreamWrapper(stream, simpleMode ? 8 : -1, null);

        sourceHandle = Bass.BASS_StreamCreateFileUser(BASSStreamSystem.STREAMFILE_NOBUFFER, flags, fileProcs, IntPtr.Zero);
        if (IsSimpleMode())
        {
            // The effect handle, the playable channel and the source are the same handle here, so
            // SetDisposed frees only one stream.
            SetChannel(effectHandle = sourceHandle);
        }
        else
        {
            // The tempo channel loops when loop is set.
            SetChannel(effectHandle = BassFx.BASS_FX_TempoCreate(sourceHandle, loop ? BASSFlag.BASS_SAMPLE_LOOP : BASSFlag.BASS_DEFAULT));
            reverseHandle = BassFx.BASS_FX_ReverseCreate(sourceHandle, 5f, BASSFlag.BASS_DEFAULT);
            // Time-stretch tuning: the quick algorithm, a 4 ms overlap and a 30 ms sequence.
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_USE_QUICKALGO, 1f);
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_OVERLAP_MS, 4f);
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS, 30f);
        }

        // Offset holds the channel length in milliseconds, converted from bytes to seconds and
        // then multiplied by 1000.
        Offset = Bass.BASS_ChannelBytes2Seconds(GetChannel(), Bass.BASS_ChannelGetLength(GetChannel())) * 1000d;
        // The native sample rate is read once; simple-mode speed changes scale from this value.
        Bass.BASS_ChannelGetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_FREQ, ref initialFrequency);
        frequency = initialFrequency;
        TimingHelper.Register(this);
    }

    /// <summary>
    /// The wrapper is disposed in SetDisposed, so nothing happens when BASS closes the file.
    /// </summary>
    private void OnFileClose(IntPtr user)
    {
    }

    private long OnFileLength(IntPtr user) => streamWrapper.Length;

    /// <summary>
    /// BASS asks for up to length bytes in unmanaged memory. They are read into the managed buffer,
    /// copied across, and the count Read returned is passed back to BASS.
    /// </summary>
    private int OnFileRead(IntPtr buffer, int length, IntPtr user)
    {
        if (readBuffer.Length < length)
            readBuffer = new byte[length];
        int n = streamWrapper.Read(readBuffer, 0, length);
        if (n > 0)
            System.Runtime.InteropServices.Marshal.Copy(readBuffer, 0, buffer, n);
        return n;
    }

    private bool OnFileSeek(long offset, IntPtr user)
    {
        // Always reports success; what an out-of-range offset does is up to the wrapper's Position
        // setter.
        streamWrapper.Position = offset;
        return true;
    }

    /// <summary>Position in milliseconds.</summary>
    internal double GetPosition() => Bass.BASS_ChannelBytes2Seconds(GetChannel(), Bass.BASS_ChannelGetPosition(GetChannel())) * 1000d;

    internal void Play(bool restart)
    {
        IsPaused = false;
        Bass.BASS_ChannelPlay(GetChannel(), restart);
    }

    internal void Pause()
    {
        IsPaused = true;
        Bass.BASS_ChannelPause(GetChannel());
    }

    internal void SetVolume(float volume) => Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_VOL, volume);

    /// <summary>Playback rate in percent; negative plays backwards through the reverse channel.</summary>
    internal void SetRate(double rate)
    {
        playbackRate = rate;
        if (IsSimpleMode())
        {
            // Example: a 44100 Hz source at rate 150 plays at 66150 Hz. Only the size of rate
            // counts, so simple mode never plays backwards, and pitch follows speed.
            frequency = initialFrequency * (float)Math.Abs(rate) / 100f;
            Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_FREQ, frequency);
            return;
        }
        bool reverse = rate < 0;
        // The direction changes only when the sign of rate flips and a reverse channel exists.
        if (reverse != isReversed && reverseHandle != 0)
        {
            isReversed = reverse;
            Bass.BASS_ChannelSetAttribute(reverseHandle, BASSAttribute.BASS_ATTRIB_REVERSE_DIR, reverse ? -1f : 1f);
        }
        // BASS tempo is a percent change from normal: rate 150 gives +50, and rate -80 gives -20
        // with the direction set to reverse.
        Bass.BASS_ChannelSetAttribute(GetChannel(), BASSAttribute.BASS_ATTRIB_TEMPO, (float)(Math.Abs(rate) - 100d));
    }

    internal double GetRate() => playbackRate;

    internal override void UpdateTime(float time) => UpdateTime((double)time);

    /// <summary>
    /// Only stored by UpdateTime; the audio position does not move.
    /// </summary>
    internal double LastUpdateTime;

    internal override void UpdateTime(double time)
    {
        LastUpdateTime = time;
    }

    public override void Seek(double time)
    {
        // Negative times are clamped to 0, and milliseconds are converted to seconds for BASS.
        Bass.BASS_ChannelSetPosition(GetChannel(), Math.Max(0, time) / 1000d);
    }

    internal override void SetDisposed(bool disposing)
    {
        // The sync is removed before the channel it belongs to is freed.
        syncHandle?.Remove();
        Bass.BASS_StreamFree(GetChannel());
        if (reverseHandle != 0) Bass.BASS_StreamFree(reverseHandle);
        // In simple mode the source is the playable channel, so it is freed only once.
        if (sourceHandle != GetChannel()) Bass.BASS_StreamFree(sourceHandle);
        // The wrapper is disposed only when disposing is true.
        if (disposing) streamWrapper?.Dispose();
        TimingHelper.Unregister(this);
    }
}
