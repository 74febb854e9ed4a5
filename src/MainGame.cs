using fenvivik;

internal sealed partial class MainGame : ContainerComponent
{
    private ProgressLabel newBeatmapLocationSelector;

    /// <summary>
    /// Switches the shared game state into edit replay mode and clears any external pause, so the
    /// editor starts unpaused regardless of what ran before.
    /// </summary>
    public MainGame(fenvivik.Framework.Game game)
        : base(game)
    {
        GameBase.SettingChanged += GameBase_SettingChanged;
        GameBase.ExternalPause = 0;
        GameBase.ReplayMode = ReplayModes.Edit;

        // The label text is built once here, so a later change of the current beatmap folder does
        // not update it.
        newBeatmapLocationSelector = new ProgressLabel(StringTable.Lookup(1402508698) + BeatmapManager.GetCurrent().folderName);
    }

    protected override void Dispose(bool disposing)
    {
        newBeatmapLocationSelector.Dispose();
        base.Dispose(disposing);
    }

    public override void Draw()
    {
        newBeatmapLocationSelector.Draw();

        base.Draw();
    }

    public override void Update()
    {
        base.Update();
    }
}
