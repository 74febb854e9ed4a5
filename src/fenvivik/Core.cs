/*
 * Gathers shared declarations: three user32 imports for sending, posting and finding windows, and
 * a long run of enums, delegates, interfaces and static field holders spread over several
 * namespaces. None of these types has a method body, so what matters here is the numeric value
 * each enum member receives. Some enums are bit flags meant to be combined with |, and some end in
 * a member whose value equals the count of members before it. Most members are numbered
 * implicitly, so inserting one mid-list renumbers every member after it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

internal static class NativeWindowMethods
{
    /// <summary>
    /// SendMessage blocks until the target window's procedure has handled the message, then returns
    /// that procedure's result. SuppressUnmanagedCodeSecurity skips the runtime security stack walk
    /// on each call.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto),
     SuppressUnmanagedCodeSecurity]
    internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// PostMessage only queues the message on the window's thread and returns at once. The bool
    /// tells whether queuing succeeded, not whether the message was handled.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto),
     SuppressUnmanagedCodeSecurity]
    internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Bound to the ANSI entry point FindWindowExA, so both strings are marshalled as ANSI. It
    /// searches the children of hWnd1, starting after hWnd2, and a null string matches any class or
    /// title.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "FindWindowExA")]
    [SuppressUnmanagedCodeSecurity]
    private static extern IntPtr FindWindowEx(IntPtr hWnd1, IntPtr hWnd2, string lpsz1, string lpsz2);

    private struct WindowRecord
    {
        public IntPtr Handle;
        public int Code;
        public IntPtr Parent;
    }
}

internal enum SplitMode
{
    Normal,
    Split,
    /// <summary>
    /// LengthOfEnum gets the value 2, which is the number of members before it, so it can bound a
    /// loop or an array over Normal and Split.
    /// </summary>
    LengthOfEnum
}

internal enum ReportReason
{
    Insults,
    Spam,
    Cheating,
    UnwantedContent,
    Nonsense,
    Other
}

internal delegate void HoverHandler(bool p0);

internal enum RenderResourceKind
{
    Texture2D,
    Texture3D,
    Colour,
    CursorTrail,
    Particle,
    Position,
}

internal enum SliderRendererType
{
    None,
    AerisSliders,
    MmSliders
}

/// <summary>
/// Each transform has its own bit, so a set such as Movement | Fade | Scale is 1 | 2 | 4 = 7. The
/// highest member, Blur, is 1 &lt;&lt; 14 = 16384.
/// </summary>
[Flags]
internal enum TransformType
{
    None                    = 0,
    Movement                = 1 << 0,
    Fade                    = 1 << 1,
    Scale                   = 1 << 2,
    Rotation                = 1 << 3,
    Colour                  = 1 << 4,
    ParameterFlipHorizontal = 1 << 5,
    ParameterFlipVertical   = 1 << 6,
    MovementX               = 1 << 7,
    MovementY               = 1 << 8,
    VectorScale             = 1 << 9,
    ParameterAdditive       = 1 << 10,
    ClippingWidth           = 1 << 11,
    ClippingHeight          = 1 << 12,
    ClipRectangle           = 1 << 13,
    Blur                    = 1 << 14
}

internal static class RegistryBackedSettings
{
    private static bool IsWindows7 = false;
    private static bool IsCompatible = false;
    private static Microsoft.Win32.RegistryKey AprilFoolsKey;
    private static bool AprilFoolsHuh = false;
    /// <summary>
    /// Being nullable, it starts as null and can hold a third state apart from true and false.
    /// </summary>
    private static bool? hasInternetExplorer7;
}

internal enum KeyMode
{
    Universal,
    Editor,
    ModSelect,
    /// <summary>
    /// _Last is 3, the count of the real key modes before it.
    /// </summary>
    _Last
}

internal enum ContentSource
{
    None,
    Map,
    Song,
    Replay
}

/// <summary>
/// The fields are static and start false until something sets them, so one set of values is shared
/// by the whole process.
/// </summary>
internal static class ScoreSubmission
{
    public static bool EnableReplay;
    public static bool EnableSkin;
    public static bool EnableSound;
    public static bool EnableTouch;
    public static bool EnableTablet;
    public static bool EnableDebug;
}

internal delegate void SelectHandler();

internal enum EventKey
{
    None,
    HitSound,
    Passing,
    Failing,
    HitObjectHit
}

internal delegate void SampleSet(HitSoundInfo p0);

internal enum AnimationFrames
{
    LoopForever,
    LoopOnce
}

internal delegate void BoolHandler(bool p0);

internal enum TaskState
{
    Initialized,
    Running,
    Completed,
    Aborted
}

/// <summary>
/// Every field is static, so a single Wiimote and its readings are shared process-wide. Only
/// Wiimote is reachable from outside the class.
/// </summary>
internal static class WiimoteInput
{
    private static int index;
    internal static WiimoteLib.Wiimote Wiimote;
    private static WiimoteLib.WiimoteState state;
    private static WiimoteLib.TaikoDrumState drumState;
    private static WiimoteLib.TaikoDrumState lastDrumState;
    private static WiimoteLib.ButtonState buttonState;
    private static WiimoteLib.ButtonState lastButtonState;
}

internal delegate void RawInputHandler(fenvivik.Input.Handlers.RawInput p0);

/// <summary>
/// Members are numbered implicitly, so V1 through V3 are 0 to 2 and VL1 is 3.
/// </summary>
internal enum ScoreVersion
{
    V1,
    V2,
    V3,
    VL1
}

internal delegate void BeatmapSource(HitObject2 p0);

internal enum SkinOverrideMode
{
    NoChange,
    Below,
    Above
}

/// <summary>
/// It extends IDisposable, so an implementation can be released with Dispose or a using block.
/// </summary>
internal interface IRenderable : IDisposable
{
    void Draw(PathSegment p0, float p1, Microsoft.Xna.Framework.Graphics.Color p2);
    void DrawBatch(List<PathSegment> p0, PathSegment p1, float p2, Microsoft.Xna.Framework.Graphics.Color p3);
    bool IsReady();
}

internal enum Counter
{
    TextureGen,
    TextureUpload,
    NativeText,
    TextureUnload,
    IPCFailedCalls
}

internal delegate void ObjectEventHandler(HitObject2 p0);

/// <summary>
/// Although its name suggests a base class, it is an interface. Implementers supply the window info
/// and build an OpenTK graphics context from two ints and the context flags.
/// </summary>
internal interface GraphicsContextBase
{
    OpenTK.Graphics.IGraphicsContext CreateContext(int p0, int p1, OpenTK.Graphics.GraphicsContextFlags p2);
    OpenTK.Platform.IWindowInfo Info { get; }
}

internal enum ParticleSize
{
    /// <summary>
    /// Members carry these numbers rather than 0 to 3, and each doubles the last, so casting to int
    /// gives 4, 8, 16 or 32.
    /// </summary>
    Tiny = 4,
    Small = 8,
    Medium = 16,
    Large = 32
}

internal enum CustomSet
{
    Default,
    Custom1,
    Custom2
}

internal enum EditStage
{
    None,
    Compose,
    Design,
    Timing
}

internal enum HitObjectItem
{
    /// <summary>
    /// All is -1, which as an int has every bit set. None is 0, and Normal, Soft and Drum follow as
    /// 1, 2 and 3.
    /// </summary>
    All = -1,
    None = 0,
    Normal,
    Soft,
    Drum
}

internal interface IValueContainer
{
    bool IsActive();
    object GetValue();
    void Reset();
}

internal interface IRefreshable
{
    void Refresh();
}

internal enum ModeState
{
    Active,
    Inactive
}

internal enum FadeState
{
    None,
    FadeIn,
    FadeOut
}

internal enum hq
{
    Disabled,
    Editor,
    Full
}

internal enum ReplayModes
{
    None,
    Edit
}

internal enum OnlineState
{
    None,
    InMatch
}

internal enum GameStatus
{
    Offline,
    Online
}

namespace fenvivik
{
    public enum FrameSync
    {
        Limit120,
        VSync,
        PowerSaving,
        OptimalS,
        OptimalK,
        Unlimited,
        CompletelyUnlimited,
        Custom
    }

    /// <summary>
    /// Values are implicit, running from Menu at 0 to Charts at 23.
    /// </summary>
    public enum FenvivikModes
    {
        Menu,
        Edit,
        Play,
        Exit,
        SelectEdit,
        SelectPlay,
        SelectDrawings,
        Rank,
        Update,
        Busy,
        Unknown,
        Lobby,
        MatchSetup,
        SelectMulti,
        RankingVs,
        OnlineSelection,
        OptionsOffsetWizard,
        RankingTagCoop,
        RankingTeam,
        BeatmapImport,
        PackageUpdater,
        Benchmark,
        Tourney,
        Charts
    }
}

namespace fenvivik.GameModes.Edit.AiMod
{
    public enum AiModType
    {
        All,
        Compose,
        Design,
        Timing,
        Meta,
        Mapset,
        Custom
    };

    public enum BeatmapDifficulty
    {
        Easy,
        Normal,
        Hard,
        Insane,
        Expert
    };

    public enum Severity
    {
        Info,
        Warning,
        Error
    };

    ///<summary>
    /// A delegate that should return true after the user has corrected the issue.
    ///</summary>
    public delegate bool BeenCorrectedDelegate();
}

namespace fenvivik.GameModes.Edit.Records
{
    /// <summary>
    /// The enum is stored as a byte, with 37 members numbered from MoveTimeline at 0 to None at 36,
    /// well inside the byte range.
    /// </summary>
    public enum ActionType : byte
    {
        MoveTimeline,
        MoveGamefield,

        ChangeSoundAddition,
        ChangeSoundSample,
        ChangeSampleData,
        ChangeNewCombo,
        ChangeComboColour,
        ChangeLength,

        Add,
        Remove,

        AddPoint,
        RemovePoint,
        MovePoint,

        SliderBatch, //Any action
        ChangeRepeat,
        ChangeType,

        ChangeVelocity,
        ChangeTickRate,
        ChangeBeatLength,
        ChangeVolume,
        ChangeKiai,
        ChangeSignature,
        ChangeCustom,
        ChangeEffect,

        Flip,
        Rotate,
        Reverse,

        Fade,
        Scale,
        Colour,
        AddTransformation,
        RemoveTransformation,

        VectorScale,
        Tween,
        Easing,
        Origin,

        None
    }

    public enum ChangeType : byte
    {
        HitObject,
        Timing,
        Event,
        Bookmark,
        PreviewPoint,
        None
    }

    /// <summary>
    /// Each modifier has its own bit. MoveArea is 512 | 1024 | 2048 = 3584, so (m &amp; MoveArea)
    /// != 0 holds when any of the three move bits is set.
    /// </summary>
    public enum Modifier
    {
        None                    = 0,
        Horizontal              = 1 << 0,
        Vertical                = 1 << 1,
        Clockwise               = 1 << 2,
        CounterClockwise        = 1 << 3,
        Arbitrary               = 1 << 4,

        SoundType               = 1 << 5,
        SampleSet               = 1 << 6,
        SampleSetAddition       = 1 << 7,

        VariableChanges         = 1 << 8,
        MoveStart               = 1 << 9,
        MoveEnd                 = 1 << 10,
        MoveBoth                = 1 << 11,
        MoveArea                = MoveStart | MoveEnd | MoveBoth,
        IncludeSpecial          = 1 << 12,

        Transformation          = 1 << 13,
        ChangeAll               = 1 << 14,

        UseAddStorage           = 1 << 15,
        UseRemoveStorage        = 1 << 16,

        Storyboard              = 1 << 17
    }

    public enum State : byte
    {
        None,
        Undo,
        Redo
    }
}

namespace fenvivik.GameModes.Options
{
    public enum CursorTrail
    {
        Normal,
        Lazer,
        Gameplay
    }

    public enum Shade
    {
        None,
        Rainbow,
        RainbowFlash,
        RainbowLength
    }

    public enum TriangleColorStyle
    {
        Normal,
        Background,
        Rainbow,
        Skin
    }
}

namespace fenvivik.GameModes.Play.Components
{
    public enum ProgressBarTypes
    {
        Off,
        Pie,
        TopRight,
        BottomRight,
        Bottom
    }
}

namespace fenvivik.GameModes.Select
{
    public enum RankingType
    {
        Local,
        Top,
        SelectedMod,
        Friends,
        Country
    }

    public interface pSearchable
    {
        bool Search(string term);
    }
}

namespace fenvivik.GameplayElements.Beatmaps
{
    public delegate void GotOnlineScoresHandler(Beatmap sender);

    public enum TreeGroupMode
    {
        None,
        Artist,
        BPM,
        Creator,
        Date,
        Difficulty,
        Length,
        Rank,
        My_Maps,
        /// <summary>
        /// Numbering jumps from My_Maps at 8 to 12, leaving 9 to 11 unnamed. Search is a second
        /// name for 12, so Title continues at 13, and RankedStatus ends at 19.
        /// </summary>
        Show_All = 12,
        Search = Show_All,
        Title,
        Last_Played,
        Online_Favourites,
        Mania_Keys,
        Mode,
        Collection,
        RankedStatus
    }

    public enum TreeSortMode
    {
        Artist,
        BPM,
        Creator,
        Date,
        Difficulty,
        Length,
        Rank,
        Title
    }
}

namespace fenvivik.GameplayElements.HitObjects
{
    /// <summary>
    /// Each sound has one bit, so Whistle plus Clap is 2 | 8 = 10, and None (0) means no bit is
    /// set.
    /// </summary>
    [Flags]
    public enum HitObjectSoundType
    {
        None = 0,
        Normal = 1,
        Whistle = 1 << 1,
        Finish = 1 << 2,
        Clap = 1 << 3
    }

    [Flags]
    public enum HitObjectType
    {
        Normal = 1,
        Slider = 1 << 1,
        NewCombo = 1 << 2,
        /// <summary>
        /// NormalNewCombo is 1 | 4 = 5 and SliderNewCombo is 2 | 4 = 6. ColourHax is the three-bit
        /// mask 16 | 32 | 64 = 112, and ManiaLong is another name for Hold at 128.
        /// </summary>
        NormalNewCombo = Normal | NewCombo,
        SliderNewCombo = Slider | NewCombo,
        Spinner = 1 << 3,
        ColourHax = 1 << 4 | 1 << 5 | 1 << 6,
        Hold = 1 << 7,
        ManiaLong = Hold
    }
}

namespace fenvivik.Graphics.Renderers
{
    public struct BlurTexturePair
    {
        public int Radius;
        public BlurType Type;
        public pTexture Texture;
    }

    /// <summary>
    /// Numbering starts at 1, so a default BlurTexturePair has a Type of 0, which matches no
    /// member.
    /// </summary>
    public enum BlurType
    {
        Motion = 1,
        Box = 2,
        Gaussian = 3
    }
}

namespace fenvivik.Graphics.Skinning
{
    /// <summary>
    /// The values 1 and 2 equal AerisSliders and MmSliders in SliderRendererType, so casting
    /// between the two enums keeps the same name.
    /// </summary>
    internal enum SliderStyle
    {
        MmSliders = 2,
        AerisSliders = 1
    }
}

namespace fenvivik.Helpers
{
    public interface HasObjectValue
    {
        object ObjectValue { get; set; }
    }

    public interface Obfuscator<T>
    {
        T Obfuscate(T CurrentValue, int randomvalue);
        T DeObfuscate(T Obfuscated, int randomvalue);
    }

    public interface ValueChangedObservable
    {
        event EventHandler ValueChanged;
        void UnbindAll();
        string Description { get; set; }
    }
}

namespace fenvivik.Helpers.Forms
{
    public enum MaintenanceType
    {
        AvatarFix,
        RestoreLocalScoresFromReplays,
        Update,
        Uninstall
    }
}
