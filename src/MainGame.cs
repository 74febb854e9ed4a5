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
        GameBase.SettingChanged -= GameBase_SettingChanged;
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

    private void GameBase_SettingChanged(object sender, System.EventArgs e)
    {
        // A changed setting leaves the editor's replay mode in place.
        GameBase.ReplayMode = ReplayModes.Edit;
    }

    /// <summary>
    /// Open packages are read again from their files the next time a beatmap asks for one.
    /// </summary>
    internal static void ReloadPackages() => fenvivik_common.Libraries.Osz2.Osz2Factory.CloseAll();
}
