/*
 * Screen state holding title and subtitle sprites, two text sprites in a transparent sprite
 * manager, a sliding panel and a table of named values for each connection. Construction only runs
 * CreateSprites, which makes the two text sprites and adds them to FadeClock; everything else
 * starts empty or null.
 */
using fenvivik.GameModes.Online;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.GameplayElements.Beatmaps.Constants;
using fenvivik.GameplayElements.Scoring;
using fenvivik.Graphics.Notifications;
using fenvivik.Graphics.Primitives;
using fenvivik.Graphics.Sprites;
using fenvivik.Helpers;
using fenvivik.Helpers.Forms;
using fenvivik.Online;
using fenvivik_common.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using fenvivik_common;
using fenvivik.Input;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
internal sealed partial class ScreenManager
{
    /// <summary>
    /// Setup runs through CreateSprites when the object is built.
    /// </summary>
    internal ScreenManager()
    {
        CreateSprites();
    }

    /// <summary>
    /// Nine string keys shared by every instance; the array is public and static, so any code can
    /// replace it or change its entries.
    /// </summary>
    public static string[] MenuKeys = new string[] { "score_x300g", "score_x300", "score_x100g", "score_x100", "score_x50g", "score_x50", "score_mehg", "score_meh", "score_xg" };

    internal Sprite TitleSprite;
    internal Sprite SubtitleSprite;
    internal TextSprite titleText;
    internal TextSprite SecondaryButton;
    internal SlidingPanel Overlay;
    private int selectedIndex;
    /// <summary>
    /// A sprite manager created with true and marked transparent; it holds the title and secondary
    /// text sprites once CreateSprites adds them.
    /// </summary>
    internal SpriteManager2 FadeClock = new SpriteManager2(true) { IsTransparent = true };
    /// <summary>
    /// Each Connection keys its own dictionary of values by name; the table starts empty.
    /// </summary>
    internal Dictionary<Connection, Dictionary<string, object>> ConnectionStates = new Dictionary<Connection, Dictionary<string, object>>();
    private bool firstUpdate = true;

    [Serializable]
    private sealed class ActionCache
    {
        public static readonly ActionCache Instance = new ActionCache();
        public static Predicate<Transformation> FirstSpriteFilter;
        public static Predicate<Transformation> SecondSpriteFilter;
        public static SerializationDelegates.WriteHandler FirstGradient;
        public static SerializationDelegates.ReadHandler SecondGradient;
        public static VoidDelegate ResetCallback;
        public static Action<Sprite> ApplyFadeIn;
        public static Action<Sprite> ApplyFadeOut;
        public static Action<Sprite> ApplyScaleUp;
        public static Action<Sprite> ApplyScaleDown;
        public static Action<Sprite> ApplyColorTint;
        public static Action<Sprite> ApplyRotation;
        public static Action<Sprite> ApplyBounce;
        public static Action<Sprite> ApplyWobble;
        public static Action<Sprite> ApplyPulse;
        public static Action<Sprite> ApplyShake;
        public static Action<Sprite> ApplyFlash;
        public static Action<Sprite> ApplySlide;
        public static Action<Sprite> ApplyDrop;
        public static Action<Sprite> ApplyReset;
    }

    private sealed class CounterHolder
    {
        public int count;
    }

    /// <summary>
    /// Pairs an index with the manager it refers to.
    /// </summary>
    private sealed class IndexOwner
    {
        public int index;
        public ScreenManager owner;
    }

    /// <summary>
    /// Groups a connection with an elapsed time, its sprite group and the owning manager.
    /// </summary>
    private sealed class ConnectionState
    {
        public Connection connection;
        public float elapsed;

        public ScreenManager.SpriteGroup group;
        public ScreenManager manager;
    }

    private sealed class ConnectionContext
    {
        public DownloadSprite target;
        public ScreenManager owner;
        public Connection peer;
    }

    private sealed class EntryHolder
    {
        public DownloadSprite item;
    }

    /// <summary>
    /// Gathers the panels, check box and buttons of one layout together with the manager that owns
    /// them.
    /// </summary>
    private sealed class LayoutHolder
    {
        public TextBox2 firstPanel;
        public TextBox2 secondPanel;
        public TextBox2 thirdPanel;
        public TextBox2 fourthPanel;
        public CheckBox2 sectionTitle;
        public TextSprite firstButton;
        public TextSprite secondButton;
        public TextSprite thirdButton;
        public TextSprite fourthButton;
        public TextSprite fifthButton;
        public TextBox2 footerPanel;
        public ScreenManager owner;
        public TextBox2 closePanel;
    }

    /// <summary>
    /// Holds an icon and two text sprites as private fields; being a struct, it is copied on
    /// assignment.
    /// </summary>
    public struct SpriteGroup
    {
        private Sprite icon;
        private TextSprite nameText;
        private TextSprite statusText;
    }

    /// <summary>
    /// A peer the screen lists, by name.
    /// </summary>
    internal sealed class Connection
    {
        internal string Name;
    }

    private void CreateSprites()
    {
        // Both start with empty text at x 10 in white: the title at size 20 and y 10, the
        // secondary text at size 14 and y 36.
        titleText = new TextSprite(string.Empty, 20f, new Vector2(10f, 10f), 0.9f, true, Color.White);
        SecondaryButton = new TextSprite(string.Empty, 14f, new Vector2(10f, 36f), 0.9f, true, Color.White);
        FadeClock.Add(titleText);
        FadeClock.Add(SecondaryButton);
    }
}
