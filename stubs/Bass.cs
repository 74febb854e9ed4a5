// Stand-in for the Un4seen BASS audio library and its BASS_FX add-on (no sound device here): streams and samples keep their data, length, state and attributes, the position advances with real time while playing, levels and FFT data come from the stream's own bytes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0, BASS_SAMPLE_8BITS = 1, BASS_SAMPLE_MONO = 2, BASS_SAMPLE_LOOP = 4, BASS_SAMPLE_3D = 8,
        BASS_SAMPLE_SOFTWARE = 0x10, BASS_SAMPLE_FLOAT = 0x100, BASS_SAMPLE_OVER_VOL = 0x10000, BASS_SAMPLE_OVER_POS = 0x20000,
        BASS_FX_FREESOURCE = 0x10000, BASS_STREAM_PRESCAN = 0x20000, BASS_STREAM_AUTOFREE = 0x40000, BASS_STREAM_DECODE = 0x200000,
        BASS_ASYNCFILE = 0x40000000, BASS_UNICODE = unchecked((int)0x80000000)
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_FREQ = 1, BASS_ATTRIB_VOL = 2, BASS_ATTRIB_PAN = 3, BASS_ATTRIB_NOBUFFER = 5,
        BASS_ATTRIB_TEMPO = 0x10000, BASS_ATTRIB_TEMPO_PITCH = 0x10001, BASS_ATTRIB_TEMPO_FREQ = 0x10002,
        BASS_ATTRIB_TEMPO_OPTION_USE_AA_FILTER = 0x10010, BASS_ATTRIB_TEMPO_OPTION_AA_FILTER_LENGTH = 0x10011,
        BASS_ATTRIB_TEMPO_OPTION_USE_QUICKALGO = 0x10012, BASS_ATTRIB_TEMPO_OPTION_SEQUENCE_MS = 0x10013,
        BASS_ATTRIB_TEMPO_OPTION_SEEKWINDOW_MS = 0x10014, BASS_ATTRIB_TEMPO_OPTION_OVERLAP_MS = 0x10015,
        BASS_ATTRIB_TEMPO_OPTION_PREVENT_CLICK = 0x10016, BASS_ATTRIB_REVERSE_DIR = 0x11000
    }

    [Flags]
    public enum BASSData
    {
        BASS_DATA_AVAILABLE = 0, BASS_DATA_FFT_INDIVIDUAL = 0x10, BASS_DATA_FFT_NOWINDOW = 0x20, BASS_DATA_FLOAT = 0x40000000,
        BASS_DATA_FFT256 = unchecked((int)0x80000000), BASS_DATA_FFT512 = unchecked((int)0x80000001), BASS_DATA_FFT1024 = unchecked((int)0x80000002),
        BASS_DATA_FFT2048 = unchecked((int)0x80000003), BASS_DATA_FFT4096 = unchecked((int)0x80000004), BASS_DATA_FFT8192 = unchecked((int)0x80000005),
        BASS_DATA_FFT16384 = unchecked((int)0x80000006)
    }

    public enum BASSStreamSystem { STREAMFILE_NOBUFFER = 0, STREAMFILE_BUFFER = 1, STREAMFILE_BUFFERPUSH = 2 }

    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1, BASS_ACTIVE_STALLED = 2, BASS_ACTIVE_PAUSED = 3 }

    [Flags]
    public enum BASSInit { BASS_DEVICE_DEFAULT = 0, BASS_DEVICE_8BITS = 1, BASS_DEVICE_MONO = 2, BASS_DEVICE_3D = 4, BASS_DEVICE_LATENCY = 0x100, BASS_DEVICE_SPEAKERS = 0x800 }

    public enum BASSConfig
    {
        BASS_CONFIG_BUFFER = 0, BASS_CONFIG_UPDATEPERIOD = 1, BASS_CONFIG_GVOL_SAMPLE = 4, BASS_CONFIG_GVOL_STREAM = 5,
        BASS_CONFIG_GVOL_MUSIC = 6, BASS_CONFIG_CURVE_VOL = 7, BASS_CONFIG_CURVE_PAN = 8, BASS_CONFIG_FLOATDSP = 9,
        BASS_CONFIG_NET_TIMEOUT = 11, BASS_CONFIG_NET_BUFFER = 12, BASS_CONFIG_PAUSE_NOPLAY = 13, BASS_CONFIG_UPDATETHREADS = 24,
        BASS_CONFIG_DEV_BUFFER = 27, BASS_CONFIG_DEV_DEFAULT = 36, BASS_CONFIG_DEV_NONSTOP = 50
    }

    [Flags]
    public enum BASSSync { BASS_SYNC_POS = 0, BASS_SYNC_END = 2, BASS_SYNC_MIXTIME = 0x40000000, BASS_SYNC_ONETIME = unchecked((int)0x80000000) }

    public enum BASSError
    {
        BASS_OK = 0, BASS_ERROR_MEM = 1, BASS_ERROR_FILEOPEN = 2, BASS_ERROR_HANDLE = 5, BASS_ERROR_POSITION = 7,
        BASS_ERROR_NOCHAN = 18, BASS_ERROR_ILLTYPE = 19, BASS_ERROR_ILLPARAM = 20, BASS_ERROR_NOPLAY = 24,
        BASS_ERROR_DECODE = 38, BASS_ERROR_FILEFORM = 41, BASS_ERROR_UNKNOWN = -1
    }

    public delegate void FILECLOSEPROC(IntPtr user);
    public delegate long FILELENPROC(IntPtr user);
    public delegate int FILEREADPROC(IntPtr buffer, int length, IntPtr user);
    public delegate bool FILESEEKPROC(long offset, IntPtr user);
    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public sealed class BASS_FILEPROCS
    {
        public FILECLOSEPROC close;
        public FILELENPROC length;
        public FILEREADPROC read;
        public FILESEEKPROC seek;

        public BASS_FILEPROCS(FILECLOSEPROC closeCallback, FILELENPROC lengthCallback, FILEREADPROC readCallback, FILESEEKPROC seekCallback)
        {
            close = closeCallback;
            length = lengthCallback;
            read = readCallback;
            seek = seekCallback;
        }
    }

    public sealed class BASS_DEVICEINFO
    {
        public string name;
        public string driver;
        public bool IsEnabled;
        public bool IsDefault;
        public bool IsInitialized;
        public override string ToString() => name;
    }

    public static class BassNet
    {
        public static string Email { get; private set; }
        /// <summary>
        /// Only the email is kept and the key is never checked, whereas Bass.Net checks the
        /// registration it is given.
        /// </summary>
        public static void Registration(string email, string registrationKey) => Email = email;
    }

    public static class Utils
    {
        public static int LowWord32(int dWord) => dWord & 0xFFFF;
        public static int HighWord32(int dWord) => (dWord >> 16) & 0xFFFF;
    }

    // Decoded-format description of the bytes a stream or sample was made from. WAV data is read
    // as PCM; MP3 and Ogg Vorbis give their length from frame headers and granule positions, and
    // their samples are read from the compressed bytes at the matching place; other data is taken
    // as 16-bit stereo 44.1 kHz PCM.
    internal sealed class AudioData
    {
        internal byte[] Bytes;
        internal int Freq = 44100, Chans = 2, Bits, Align, PcmOffset, PcmLength;
        internal bool Float;
        internal long Length;
        internal long Frames => Length / (Chans * 2);
        internal double BytesPerSecond => Freq * Chans * 2d;

        static readonly int[] mp3V1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        static readonly int[] mp3V2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        static readonly int[] mp3Rates = { 44100, 48000, 32000 };

        internal static AudioData Parse(byte[] b)
        {
            if (b == null || b.Length == 0)
                return null;
            AudioData d = new AudioData { Bytes = b };
            if (!d.ParseWav() && !d.ParseOgg() && !d.ParseMp3())
            {
                d.Bits = 16;
                d.Align = 4;
                d.PcmLength = b.Length;
                d.Length = b.Length / 4 * 4;
            }
            return d;
        }

        string Tag(int i) => i + 4 <= Bytes.Length ? Encoding.ASCII.GetString(Bytes, i, 4) : string.Empty;

        bool ParseWav()
        {
            if (Tag(0) != "RIFF" || Tag(8) != "WAVE")
                return false;
            int i = 12, format = 1;
            while (i + 8 <= Bytes.Length)
            {
                string id = Tag(i);
                int size = BitConverter.ToInt32(Bytes, i + 4);
                if (id == "fmt " && i + 24 <= Bytes.Length)
                {
                    format = BitConverter.ToUInt16(Bytes, i + 8);
                    if (format == 0xFFFE && size >= 40 && i + 34 <= Bytes.Length)
                        format = BitConverter.ToUInt16(Bytes, i + 32);
                    Chans = Math.Max(1, (int)BitConverter.ToUInt16(Bytes, i + 10));
                    Freq = BitConverter.ToInt32(Bytes, i + 12);
                    Align = BitConverter.ToUInt16(Bytes, i + 20);
                    Bits = BitConverter.ToUInt16(Bytes, i + 22);
                }
                else if (id == "data")
                {
                    PcmOffset = i + 8;
                    PcmLength = (int)Math.Min((uint)size, (uint)(Bytes.Length - PcmOffset));
                    break;
                }
                if (size < 0)
                    return false;
                i += 8 + size + (size & 1);
            }
            if (PcmOffset == 0 || Bits == 0 || Freq <= 0)
                return false;
            Float = format == 3;
            if (Align <= 0)
                Align = Chans * Bits / 8;
            Length = (long)(PcmLength / Align) * Chans * 2;
            return true;
        }

        bool ParseOgg()
        {
            if (Tag(0) != "OggS" || Bytes.Length < 28)
                return false;
            int p = 27 + Bytes[26];
            if (p + 16 > Bytes.Length || Bytes[p] != 1 || Encoding.ASCII.GetString(Bytes, p + 1, 6) != "vorbis")
                return false;
            Chans = Math.Max(1, (int)Bytes[p + 11]);
            Freq = BitConverter.ToInt32(Bytes, p + 12);
            for (int i = Bytes.Length - 27; i >= 0; i--)
            {
                if (Bytes[i] == 'O' && Tag(i) == "OggS")
                {
                    Length = Math.Max(0, BitConverter.ToInt64(Bytes, i + 6)) * Chans * 2;
                    break;
                }
            }
            return Freq > 0;
        }

        bool ParseMp3()
        {
            byte[] b = Bytes;
            int i = 0;
            if (Tag(0).StartsWith("ID3") && b.Length > 10)
                i = 10 + ((b[6] & 0x7F) << 21 | (b[7] & 0x7F) << 14 | (b[8] & 0x7F) << 7 | (b[9] & 0x7F)) + ((b[5] & 0x10) != 0 ? 10 : 0);
            long samples = 0;
            while (i + 4 <= b.Length)
            {
                int h = b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
                int ver = (h >> 19) & 3, layer = (h >> 17) & 3, bri = (h >> 12) & 15, sri = (h >> 10) & 3;
                if ((h >> 21 & 0x7FF) != 0x7FF || ver == 1 || layer != 1 || bri == 0 || bri == 15 || sri == 3)
                {
                    i++;
                    continue;
                }
                bool v1 = ver == 3;
                int rate = mp3Rates[sri] >> (v1 ? 0 : ver == 2 ? 1 : 2), spf = v1 ? 1152 : 576;
                if (samples == 0)
                {
                    Freq = rate;
                    Chans = ((h >> 6) & 3) == 3 ? 1 : 2;
                }
                samples += spf;
                i += spf / 8 * (v1 ? mp3V1 : mp3V2)[bri] * 1000 / rate + ((h >> 9) & 1);
            }
            Length = samples * Chans * 2;
            return samples > 0;
        }

        // Fills count frames from frame on, as -1..1 values, left into l and right into r.
        internal void Read(long frame, int count, float[] l, float[] r)
        {
            long frames = Frames, start = frames > 0 ? (long)((double)frame / frames * Bytes.Length) & ~1L : 0;
            for (int i = 0; i < count; i++)
            {
                for (int c = 0; c < 2; c++)
                {
                    int ch = Math.Min(c, Chans - 1);
                    float v = 0f;
                    long f = frame + i;
                    if (f >= 0 && f < frames)
                    {
                        if (Bits > 0)
                        {
                            long o = PcmOffset + f * Align + ch * (Bits / 8);
                            if (o + Bits / 8 <= PcmOffset + PcmLength)
                                v = Bits == 8 ? (Bytes[o] - 128) / 128f
                                    : Bits == 16 ? BitConverter.ToInt16(Bytes, (int)o) / 32768f
                                    : Bits == 24 ? (Bytes[o] << 8 | Bytes[o + 1] << 16 | Bytes[o + 2] << 24) / 2147483648f
                                    : Float ? BitConverter.ToSingle(Bytes, (int)o) : BitConverter.ToInt32(Bytes, (int)o) / 2147483648f;
                        }
                        else
                        {
                            long o = start + ((long)i * Chans + ch) * 2;
                            if (o + 2 <= Bytes.Length)
                                v = BitConverter.ToInt16(Bytes, (int)o) / 32768f;
                        }
                    }
                    (c == 0 ? l : r)[i] = v;
                }
            }
        }
    }

    internal sealed class BassChannel
    {
        internal int Handle;
        internal AudioData Data;
        internal BassChannel Source;
        internal BassSample Sample;
        internal BASSFlag Flags;
        internal bool IsReverse;
        internal BASS_FILEPROCS Procs;
        internal IntPtr User;
        internal BASSActive State;
        internal double Pos;
        internal long Anchor;
        internal BassChannel Driver;
        internal double LastPos;
        internal readonly Dictionary<BASSAttribute, float> Attributes = new Dictionary<BASSAttribute, float>();
        internal readonly Dictionary<BASSAttribute, double[]> Slides = new Dictionary<BASSAttribute, double[]>();
        internal readonly List<BassSync> Syncs = new List<BassSync>();
        internal BassChannel Root => Source == null ? this : Source.Root;
    }

    internal sealed class BassSample
    {
        internal int Handle, Max, Plays;
        internal AudioData Data;
        internal BASSFlag Flags;
        internal readonly List<BassChannel> Channels = new List<BassChannel>();
    }

    internal sealed class BassSync
    {
        internal int Handle;
        internal BASSSync Type;
        internal long Param;
        internal SYNCPROC Proc;
        internal IntPtr User;
    }

    public static class Bass
    {
        static readonly object gate = new object();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Dictionary<int, BassChannel> channels = new Dictionary<int, BassChannel>();
        static readonly Dictionary<int, BassSample> samples = new Dictionary<int, BassSample>();
        static readonly Dictionary<BASSConfig, int> config = new Dictionary<BASSConfig, int>();
        static int nextHandle = 0x10000;
        static float volume = 1f;
        /// <summary>
        /// All threads share one error code in this stub, while BASS keeps the last error
        /// separately for each thread.
        /// </summary>
        static BASSError error;
        static Timer poller;

        static bool Ok() { error = BASSError.BASS_OK; return true; }
        static bool Fail(BASSError e) { error = e; return false; }
        static int FailHandle(BASSError e) { error = e; return 0; }

        static BassChannel Get(int handle)
        {
            channels.TryGetValue(handle, out BassChannel c);
            error = c == null ? BASSError.BASS_ERROR_HANDLE : BASSError.BASS_OK;
            return c;
        }

        internal static int Add(AudioData data, BASSFlag flags, BassChannel source)
        {
            if (data == null)
                return FailHandle(BASSError.BASS_ERROR_FILEFORM);
            BassChannel c = new BassChannel { Handle = ++nextHandle, Data = data, Flags = flags, Source = source, Anchor = clock.ElapsedTicks };
            c.Attributes[BASSAttribute.BASS_ATTRIB_FREQ] = data.Freq;
            c.Attributes[BASSAttribute.BASS_ATTRIB_VOL] = 1f;
            channels[c.Handle] = c;
            Ok();
            return c.Handle;
        }

        /// <summary>
        /// The source channel need not be a decoding channel in this stub, while BASS_FX fails with
        /// BASS_ERROR_DECODE when the source is not one.
        /// </summary>
        internal static int CreateFx(int channel, BASSFlag flags, bool reverse)
        {
            lock (gate)
            {
                BassChannel s = Get(channel);
                if (s == null)
                    return 0;
                int h = Add(s.Data, flags, s);
                channels[h].IsReverse = reverse;
                if (reverse)
                    channels[h].Attributes[BASSAttribute.BASS_ATTRIB_REVERSE_DIR] = -1f;
                return h;
            }
        }

        internal static int FxSource(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                return c?.Source == null ? 0 : c.Source.Handle;
            }
        }

        static float Attr(BassChannel c, BASSAttribute a)
        {
            if (c.Slides.TryGetValue(a, out double[] s))
            {
                double t = (clock.ElapsedTicks - s[2]) / (double)Stopwatch.Frequency * 1000d;
                if (t >= s[3])
                {
                    c.Slides.Remove(a);
                    c.Attributes[a] = (float)s[1];
                }
                else
                    return (float)(s[0] + (s[1] - s[0]) * t / s[3]);
            }
            return c.Attributes.TryGetValue(a, out float v) ? v : 0f;
        }

        static double Rate(BassChannel c)
        {
            double rate = Attr(c, BASSAttribute.BASS_ATTRIB_FREQ) / c.Data.Freq * (1d + Attr(c, BASSAttribute.BASS_ATTRIB_TEMPO) / 100d);
            float tempoFreq = Attr(c, BASSAttribute.BASS_ATTRIB_TEMPO_FREQ);
            if (tempoFreq > 0f)
                rate *= tempoFreq / c.Data.Freq;
            return c.IsReverse && Attr(c, BASSAttribute.BASS_ATTRIB_REVERSE_DIR) < 0f ? -rate : rate;
        }

        // Position of a root channel now, in decoded bytes. Reaching an end stops the playing
        // channel (or wraps it when it loops) and fires the end syncs.
        static double Now(BassChannel r)
        {
            BassChannel d = r.Driver;
            if (d == null || d.State != BASSActive.BASS_ACTIVE_PLAYING)
                return r.Pos;
            long t = clock.ElapsedTicks;
            double p = r.Pos + (t - r.Anchor) / (double)Stopwatch.Frequency * Rate(d) * r.Data.BytesPerSecond, len = r.Data.Length;
            bool ended = p >= len || p < 0;
            if (ended && (d.Flags & BASSFlag.BASS_SAMPLE_LOOP) != 0 && len > 0)
                p = (p % len + len) % len;
            else if (ended)
            {
                p = p < 0 ? 0 : len;
                d.State = BASSActive.BASS_ACTIVE_STOPPED;
            }
            if (ended || d.Slides.Count > 0)
            {
                r.Pos = p;
                r.Anchor = t;
            }
            foreach (BassChannel c in d.Syncs.Count + r.Syncs.Count == 0 ? new BassChannel[0] : d == r ? new[] { r } : new[] { d, r })
            {
                foreach (BassSync s in c.Syncs.ToArray())
                {
                    BASSSync type = s.Type & ~(BASSSync.BASS_SYNC_MIXTIME | BASSSync.BASS_SYNC_ONETIME);
                    if (type == BASSSync.BASS_SYNC_END ? ended : type == BASSSync.BASS_SYNC_POS && r.LastPos < s.Param && p >= s.Param)
                    {
                        if ((s.Type & BASSSync.BASS_SYNC_ONETIME) != 0)
                            c.Syncs.Remove(s);
                        int channel = c.Handle;
                        ThreadPool.QueueUserWorkItem(_ => s.Proc(s.Handle, channel, 0, s.User));
                    }
                }
            }
            r.LastPos = p;
            if (ended && d.State == BASSActive.BASS_ACTIVE_STOPPED && (d.Flags & BASSFlag.BASS_STREAM_AUTOFREE) != 0)
                channels.Remove(d.Handle);
            return p;
        }

        static void Settle(BassChannel r)
        {
            r.Pos = Now(r);
            r.Anchor = clock.ElapsedTicks;
        }

        /// <summary>
        /// No device is opened and every argument is ignored, so this always succeeds, unlike BASS,
        /// which can fail to initialize the chosen output device.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win) => Ok();

        public static bool BASS_Free()
        {
            lock (gate)
            {
                foreach (int h in new List<int>(channels.Keys))
                    BASS_StreamFree(h);
                samples.Clear();
                return Ok();
            }
        }

        public static BASSError BASS_ErrorGetCode() => error;

        /// <summary>
        /// The file name is ignored and no library is loaded; each call just hands out a fresh
        /// handle, while BASS fails when the plugin file cannot be loaded.
        /// </summary>
        public static int BASS_PluginLoad(string file)
        {
            lock (gate)
            {
                Ok();
                return ++nextHandle;
            }
        }

        /// <summary>
        /// The handle is ignored and nothing is unloaded; BASS frees the named plugin, or all
        /// plugins for handle 0.
        /// </summary>
        public static bool BASS_PluginFree(int handle) => Ok();

        /// <summary>
        /// Only the "No sound" entry is listed, whereas BASS also lists the real output devices it
        /// finds.
        /// </summary>
        public static BASS_DEVICEINFO[] BASS_GetDeviceInfos() => new[] { new BASS_DEVICEINFO { name = "No sound", driver = string.Empty, IsEnabled = true, IsDefault = true, IsInitialized = true } };

        /// <summary>
        /// Any option and value are stored and read back, but nothing in this stub acts on them,
        /// unlike BASS, where options such as the global volumes change playback.
        /// </summary>
        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            lock (gate)
            {
                config[option] = newvalue;
                return Ok();
            }
        }

        /// <summary>
        /// Options never set give 0 here, except the global volume options, which give 10000; BASS
        /// reports its own defaults for the other options.
        /// </summary>
        public static int BASS_GetConfig(BASSConfig option)
        {
            lock (gate)
                return config.TryGetValue(option, out int v) ? v : option.ToString().StartsWith("BASS_CONFIG_GVOL") ? 10000 : 0;
        }

        /// <summary>
        /// The value is only kept for BASS_GetVolume and changes nothing else, while BASS sets the
        /// output device's volume.
        /// </summary>
        public static bool BASS_SetVolume(float volume)
        {
            if (volume < 0f || volume > 1f)
                return Fail(BASSError.BASS_ERROR_ILLPARAM);
            Bass.volume = volume;
            return Ok();
        }

        public static float BASS_GetVolume() => volume;

        /// <summary>
        /// Any non-empty file becomes a stream, because bytes in no known format are taken as raw
        /// PCM, whereas BASS fails with BASS_ERROR_FILEFORM for a format it cannot decode.
        /// </summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            byte[] data;
            try
            {
                using (FileStream fs = File.OpenRead(file))
                {
                    fs.Position = offset;
                    data = new byte[length > 0 ? Math.Min(length, fs.Length - offset) : fs.Length - offset];
                    int read = 0, n;
                    while (read < data.Length && (n = fs.Read(data, read, data.Length - read)) > 0)
                        read += n;
                }
            }
            catch (Exception)
            {
                return FailHandle(BASSError.BASS_ERROR_FILEOPEN);
            }
            lock (gate)
                return Add(AudioData.Parse(data), flags, null);
        }

        /// <summary>
        /// The bytes are copied when the stream is made, so the memory may be released afterwards,
        /// while BASS reads from that memory and needs it to stay valid until the stream is freed.
        /// </summary>
        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            byte[] data = new byte[Math.Max(0, length)];
            if (data.Length > 0)
                Marshal.Copy(new IntPtr(memory.ToInt64() + offset), data, 0, data.Length);
            lock (gate)
                return Add(AudioData.Parse(data), flags, null);
        }

        // The whole file is read through the callbacks when the stream is made.
        public static int BASS_StreamCreateFileUser(BASSStreamSystem system, BASSFlag flags, BASS_FILEPROCS procs, IntPtr user)
        {
            // The system argument is ignored and the seek callback is never called, while BASS
            // chooses its buffering from the system argument.
            long total = procs.length != null ? procs.length(user) : 0;
            MemoryStream ms = new MemoryStream();
            IntPtr buffer = Marshal.AllocHGlobal(65536);
            try
            {
                byte[] chunk = new byte[65536];
                int n;
                while ((total <= 0 || ms.Length < total) && (n = procs.read(buffer, 65536, user)) > 0)
                {
                    Marshal.Copy(buffer, chunk, 0, n);
                    ms.Write(chunk, 0, n);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            lock (gate)
            {
                int h = Add(AudioData.Parse(ms.ToArray()), flags, null);
                if (h == 0)
                    procs.close?.Invoke(user);
                else
                {
                    channels[h].Procs = procs;
                    channels[h].User = user;
                }
                return h;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            BassChannel c;
            lock (gate)
            {
                c = Get(handle);
                if (c == null)
                    return false;
                channels.Remove(handle);
                c.Sample?.Channels.Remove(c);
                if (c.Source != null && c.Source.Driver == c)
                    Settle(c.Source);
                if ((c.Flags & BASSFlag.BASS_FX_FREESOURCE) != 0 && c.Source != null)
                    BASS_StreamFree(c.Source.Handle);
            }
            c.Procs?.close?.Invoke(c.User);
            return Ok();
        }

        public static int BASS_SampleLoad(string file, long offset, int length, int max, BASSFlag flags)
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(file);
            }
            catch (Exception)
            {
                return FailHandle(BASSError.BASS_ERROR_FILEOPEN);
            }
            return BASS_SampleLoad(data, offset, length > 0 ? length : (int)(data.Length - offset), max, flags);
        }

        public static int BASS_SampleLoad(byte[] memory, long offset, int length, int max, BASSFlag flags)
        {
            byte[] data = new byte[Math.Max(0, Math.Min(length, memory.Length - offset))];
            Array.Copy(memory, offset, data, 0, data.Length);
            AudioData audio = AudioData.Parse(data);
            lock (gate)
            {
                if (audio == null)
                    return FailHandle(BASSError.BASS_ERROR_FILEFORM);
                BassSample s = new BassSample { Handle = ++nextHandle, Data = audio, Max = Math.Max(1, max), Flags = flags };
                samples[s.Handle] = s;
                Ok();
                return s.Handle;
            }
        }

        /// <summary>
        /// BASS_SAMPLE_OVER_VOL and BASS_SAMPLE_OVER_POS are never consulted; when max is reached,
        /// a channel that is not playing is replaced, or otherwise the first one. BASS uses these
        /// flags to choose which playing channel to override.
        /// </summary>
        public static int BASS_SampleGetChannel(int handle, bool onlynew)
        {
            lock (gate)
            {
                if (!samples.TryGetValue(handle, out BassSample s))
                    return FailHandle(BASSError.BASS_ERROR_HANDLE);
                if (s.Channels.Count >= s.Max)
                {
                    BassChannel old = s.Channels.Find(c => Now(c) >= 0 && c.State != BASSActive.BASS_ACTIVE_PLAYING);
                    if (old == null && onlynew)
                        return FailHandle(BASSError.BASS_ERROR_NOCHAN);
                    old = old ?? s.Channels[0];
                    s.Channels.Remove(old);
                    channels.Remove(old.Handle);
                }
                int h = Add(s.Data, s.Flags, null);
                channels[h].Sample = s;
                s.Channels.Add(channels[h]);
                return h;
            }
        }

        public static bool BASS_SampleFree(int handle)
        {
            lock (gate)
            {
                if (!samples.TryGetValue(handle, out BassSample s))
                    return Fail(BASSError.BASS_ERROR_HANDLE);
                samples.Remove(handle);
                foreach (BassChannel c in s.Channels)
                    channels.Remove(c.Handle);
                return Ok();
            }
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                if ((c.Flags & BASSFlag.BASS_STREAM_DECODE) != 0)
                    return Fail(BASSError.BASS_ERROR_DECODE);
                BassChannel r = c.Root;
                Settle(r);
                if (r.Driver != null && r.Driver != c && r.Driver.State == BASSActive.BASS_ACTIVE_PLAYING)
                    r.Driver.State = BASSActive.BASS_ACTIVE_PAUSED;
                if (restart || c.State == BASSActive.BASS_ACTIVE_STOPPED && r.Pos >= r.Data.Length && !c.IsReverse)
                    r.Pos = r.LastPos = 0;
                r.Driver = c;
                c.State = BASSActive.BASS_ACTIVE_PLAYING;
                if (c.Sample != null)
                    c.Sample.Plays++;
                return Ok();
            }
        }

        // How many times channels of a sample were played (there is no device to hear them).
        public static int SamplePlayCount(int handle)
        {
            lock (gate)
                return samples.TryGetValue(handle, out BassSample s) ? s.Plays : 0;
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                Settle(c.Root);
                if (c.State != BASSActive.BASS_ACTIVE_PLAYING)
                    return Fail(BASSError.BASS_ERROR_NOPLAY);
                c.State = BASSActive.BASS_ACTIVE_PAUSED;
                return Ok();
            }
        }

        public static bool BASS_ChannelStop(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                Settle(c.Root);
                c.State = BASSActive.BASS_ACTIVE_STOPPED;
                if ((c.Flags & BASSFlag.BASS_STREAM_AUTOFREE) != 0)
                    channels.Remove(handle);
                return Ok();
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return BASSActive.BASS_ACTIVE_STOPPED;
                Now(c.Root);
                return c.State;
            }
        }

        /// <summary>
        /// Lengths and positions count 2 bytes per sample even with BASS_SAMPLE_FLOAT, where BASS
        /// counts 4.
        /// </summary>
        public static long BASS_ChannelGetLength(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                return c == null ? -1 : c.Data.Length;
            }
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                return c == null ? -1 : (long)Now(c.Root) / (c.Data.Chans * 2) * (c.Data.Chans * 2);
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                if (pos < 0 || pos > c.Data.Length)
                    return Fail(BASSError.BASS_ERROR_POSITION);
                BassChannel r = c.Root;
                Settle(r);
                r.Pos = r.LastPos = pos;
                return Ok();
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds) => BASS_ChannelSetPosition(handle, BASS_ChannelSeconds2Bytes(handle, seconds));

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                return c == null ? -1d : pos / c.Data.BytesPerSecond;
            }
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                return c == null ? -1 : (long)(pos * c.Data.Freq) * c.Data.Chans * 2;
            }
        }

        /// <summary>
        /// Any attribute is accepted on any channel, and tempo attributes change the rate even on a
        /// plain stream, while BASS fails with BASS_ERROR_ILLTYPE for an attribute the channel does
        /// not have.
        /// </summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                Settle(c.Root);
                c.Slides.Remove(attrib);
                c.Attributes[attrib] = attrib == BASSAttribute.BASS_ATTRIB_FREQ && value == 0f ? c.Data.Freq : value;
                return Ok();
            }
        }

        /// <summary>
        /// An attribute never set reads as 0 and succeeds, unlike BASS, which fails with
        /// BASS_ERROR_ILLTYPE for an attribute the channel does not support.
        /// </summary>
        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                value = Attr(c, attrib);
                return Ok();
            }
        }

        // Moves the attribute from its current value to the new one over time milliseconds.
        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                Settle(c.Root);
                float from = Attr(c, attrib);
                c.Slides[attrib] = new double[] { from, value, clock.ElapsedTicks, Math.Max(1, time) };
                return Ok();
            }
        }

        public static BASSFlag BASS_ChannelFlags(int handle, BASSFlag flags, BASSFlag mask)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return (BASSFlag)(-1);
                Settle(c.Root);
                c.Flags = (c.Flags & ~mask) | (flags & mask);
                return c.Flags;
            }
        }

        /// <summary>
        /// BASS_SYNC_MIXTIME makes no difference: procs run on the thread pool once a 20 ms poll
        /// notices the event, while BASS calls a mixtime sync at once in its mixing thread.
        /// </summary>
        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return 0;
                BassSync s = new BassSync { Handle = ++nextHandle, Type = type, Param = param, Proc = proc, User = user };
                c.Syncs.Add(s);
                poller = poller ?? new Timer(_ => Poll(), null, 20, 20);
                return s.Handle;
            }
        }

        public static bool BASS_ChannelRemoveSync(int handle, int sync)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return false;
                return c.Syncs.RemoveAll(s => s.Handle == sync) > 0 ? Ok() : Fail(BASSError.BASS_ERROR_HANDLE);
            }
        }

        static void Poll()
        {
            lock (gate)
                foreach (BassChannel c in new List<BassChannel>(channels.Values))
                    if (c.State == BASSActive.BASS_ACTIVE_PLAYING && (c.Syncs.Count > 0 || c.Root.Syncs.Count > 0))
                        Now(c.Root);
        }

        // Reads count frames at the current position; a decoding channel moves on by what was read.
        static void Take(BassChannel c, int count, float[] l, float[] r, bool before)
        {
            BassChannel root = c.Root;
            double pos = Now(root);
            long frame = (long)pos / (c.Data.Chans * 2);
            c.Data.Read(before ? frame - count : frame, count, l, r);
            if ((c.Flags & BASSFlag.BASS_STREAM_DECODE) != 0)
            {
                Settle(root);
                root.Pos = root.LastPos = Math.Min(root.Data.Length, pos + count * c.Data.Chans * 2d);
            }
        }

        // The left level is in the low word and the right in the high word, each 0 to 32768, over
        // the last 20 ms.
        public static int BASS_ChannelGetLevel(int handle)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return -1;
                Now(c.Root);
                // A channel that is not playing gives 0 here, whereas BASS returns -1 on any
                // error.
                if (c.State != BASSActive.BASS_ACTIVE_PLAYING && (c.Flags & BASSFlag.BASS_STREAM_DECODE) == 0)
                    return FailHandle(BASSError.BASS_ERROR_NOPLAY);
                int n = Math.Max(1, c.Data.Freq / 50);
                float[] l = new float[n], r = new float[n];
                Take(c, n, l, r, true);
                float pl = 0f, pr = 0f;
                for (int i = 0; i < n; i++)
                {
                    pl = Math.Max(pl, Math.Abs(l[i]));
                    pr = Math.Max(pr, Math.Abs(r[i]));
                }
                return (int)Math.Min(32768f, pl * 32768f) | (int)Math.Min(32768f, pr * 32768f) << 16;
            }
        }

        // FFT requests give length/2 magnitudes of the mixed channels (Hann window unless
        // BASS_DATA_FFT_NOWINDOW); other requests give the sample data as floats.
        public static int BASS_ChannelGetData(int handle, float[] buffer, int length)
        {
            lock (gate)
            {
                BassChannel c = Get(handle);
                if (c == null)
                    return -1;
                int bytesPerFrame = c.Data.Chans * 2;
                // Samples are written as floats whether or not BASS_DATA_FLOAT is set, while BASS
                // writes 16-bit samples into the buffer's memory without that flag.
                if ((length & unchecked((int)0x80000000)) == 0)
                {
                    int count = Math.Min(buffer.Length, (length & 0x0FFFFFFF) / ((length & (int)BASSData.BASS_DATA_FLOAT) != 0 ? 4 : 2)) / c.Data.Chans;
                    float[] l = new float[count], r = new float[count];
                    Take(c, count, l, r, false);
                    for (int i = 0; i < count; i++)
                        for (int ch = 0; ch < c.Data.Chans; ch++)
                            buffer[i * c.Data.Chans + ch] = ch == 0 ? l[i] : r[i];
                    return count * bytesPerFrame * ((length & (int)BASSData.BASS_DATA_FLOAT) != 0 ? 2 : 1);
                }
                // BASS_DATA_FFT_INDIVIDUAL is ignored: the channels are always mixed before the
                // transform, unlike BASS, which then gives each channel's magnitudes separately.
                int n = 256 << (length & 7);
                float[] left = new float[n], right = new float[n];
                Take(c, n, left, right, false);
                double[] re = new double[n], im = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double w = (length & (int)BASSData.BASS_DATA_FFT_NOWINDOW) != 0 ? 1d : 0.5d - 0.5d * Math.Cos(2d * Math.PI * i / (n - 1));
                    re[i] = (left[i] + right[i]) / 2d * w;
                }
                Fft(re, im);
                for (int i = 0; i < n / 2 && i < buffer.Length; i++)
                    buffer[i] = (float)(Math.Sqrt(re[i] * re[i] + im[i] * im[i]) * 2d / n);
                return n * bytesPerFrame;
            }
        }

        static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                    j ^= bit;
                j ^= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double a = -2d * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        double wr = Math.Cos(a * k), wi = Math.Sin(a * k);
                        int p = i + k, q = p + len / 2;
                        double xr = re[q] * wr - im[q] * wi, xi = re[q] * wi + im[q] * wr;
                        re[q] = re[p] - xr;
                        im[q] = im[p] - xi;
                        re[p] += xr;
                        im[p] += xi;
                    }
                }
            }
        }
    }
}

namespace Un4seen.Bass.AddOn.Fx
{
    public static class BassFx
    {
        /// <summary>
        /// A fixed value is returned because no add-on library is loaded; BASS_FX reports the
        /// version of the library that is actually loaded.
        /// </summary>
        public static int BASS_FX_GetVersion() => 0x02040C00;

        // The tempo and reverse channels read from their source's data and share its position.
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags) => Un4seen.Bass.Bass.CreateFx(channel, flags, false);

        /// <summary>
        /// decodingblock is ignored, while BASS_FX uses it as the size of the blocks it decodes
        /// backwards.
        /// </summary>
        public static int BASS_FX_ReverseCreate(int channel, float decodingblock, BASSFlag flags) => Un4seen.Bass.Bass.CreateFx(channel, flags, true);

        public static int BASS_FX_TempoGetSource(int chan) => Un4seen.Bass.Bass.FxSource(chan);

        public static int BASS_FX_ReverseGetSource(int chan) => Un4seen.Bass.Bass.FxSource(chan);
    }
}
