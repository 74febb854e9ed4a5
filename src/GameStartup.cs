/*
 * A startup component that draws a progress label while beatmaps load, and marks the game as
 * initialised when the first state change after startup arrives. The constructor hooks EndFirstRun
 * into GameBase's state changes and hands the label's Draw to BeatmapManager as the load-complete
 * handler. Dispose releases the label.
 */
using System;
using System.Collections.Generic;
using System.ExtensionMethods;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Helpers;
using fenvivik_common.Helpers;
using fenvivik.Graphics.Notifications;
using fenvivik.GameModes.CopyOptions;
internal sealed partial class GameStartup : ContainerComponent
{
    public GameStartup(fenvivik.Framework.Game game) : base(game)
    {
        // Registers EndFirstRun with GameBase before the rest of the startup values are set.
        GameBase.AddStateChangedHandler(EndFirstRun);
        GameBase.ojd = 0.0;
        GameBase.oje = hq.Editor;
        progressLabel = new ProgressLabel(LocalisationManager.GetString((FenvivikString)604));
        BeatmapManager.SetLoadCompleteHandler(progressLabel.Draw);
    }
    protected override void Dispose(bool disposing)
    {
        // progressLabel is static, so setting it to null after Dispose also keeps every later Draw
        // away from the released label.
        if (progressLabel != null)
        {
            progressLabel.Dispose();
            progressLabel = null;
        }
        base.Dispose(disposing);
    }
    public override void Draw()
    {
        // The label is drawn before base.Draw, so whatever the base renders comes after it.
        if (progressLabel != null)
        {
            progressLabel.Draw();
        }
        base.Draw();
    }
    /// <summary>
    /// firstRun starts true and only EndFirstRun clears it.
    /// </summary>
    private static bool firstRun = true;
    internal static bool Initialized;
    private static ProgressLabel progressLabel;
    public override void Update()
    {
        base.Update();
    }
    private static Task backgroundTask;
    private static bool taskCompleted;

    [Serializable]
    private sealed class EventCache
    {
        public static EventHandler ClickHandler;
        public static VoidDelegate RefreshAction;
        public static readonly EventCache Instance = new EventCache();
    }

    private sealed class ToggleState
    {
        public bool Enabled;
    }

    private sealed class LineLists
    {
        public List<string> Lines;
        public List<string> Labels;
    }

    private sealed class HostHolder
    {
        public FadeOverlay Host;
    }

    private static class StaticCache
    {
        public static Action UpdateAction;
        public static VoidDelegate ShutdownAction;
    }

    /// <summary>
    /// The first screen to become active after startup ends the first run.
    /// </summary>
    private void EndFirstRun()
    {
        // Because the handler removes itself, it runs once; after that, firstRun and Initialized
        // stay at false and true.
        GameBase.RemoveStateChangedHandler(EndFirstRun);
        firstRun = false;
        Initialized = true;
    }
}
