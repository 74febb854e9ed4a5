/*
 * Drives the beatmap editor in-process with xUnit facts. Each test first calls Open, which writes
 * a small beatmap into a fresh temporary Songs folder and builds the editor's parts by hand. The
 * test then edits through the mode layer, the change history or a WinForms dialog, and checks hit
 * objects, timing points, bookmarks, samples or the saved file. Objects turns the hit objects into
 * one comparable string, and UndoRedo checks that one step undoes to an earlier string and redoes
 * to a later one. Dialog tests use a WinForms Timer that polls Application.OpenForms while the
 * modal dialog runs, and they reach the forms' private controls by reflection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using fenvivik.GameModes.Edit.Forms;
using fenvivik.GameModes.Edit.Records;
using fenvivik.GameplayElements.Beatmaps;
using Microsoft.Xna.Framework;
using Xunit;

public class EditorTests
{
    /// <summary>
    /// Two circles, at 1000 ms on (100,100) and at 1500 ms on (200,200), with one timing point at 0
    /// ms. [HitObjects] is the last section, so tests that append hit-object lines add objects
    /// after these two.
    /// </summary>
    const string Map = "fenvivik file format v14\n\n[General]\nAudioFilename: audio.mp3\n\n[Metadata]\nTitle:Edit Test\n\n[Difficulty]\nCircleSize:4\nOverallDifficulty:5\nApproachRate:5\nSliderMultiplier:1.4\nSliderTickRate:1\n\n[TimingPoints]\n0,500,4,1,0,100,1,0\n\n[HitObjects]\n100,100,1000,1,0\n200,200,1500,1,0\n";

    /// <summary>
    /// Opens the editor on a beatmap written under a fresh Songs folder, making its parts as EditorMode2.Initialize does.
    /// </summary>
    static EditorMode2 Open(string text = Map)
    {
        // Each call points currentFolder at a new GUID-named temporary directory, so files written
        // by one test never show up in another.
        BeatmapManager.currentFolder = Path.Combine(Path.GetTempPath(), "fenvivik-edit-" + Guid.NewGuid().ToString("N"), "Songs");
        string folder = Path.Combine(BeatmapManager.currentFolder, "map");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "map.osu"), text);
        // The audio file is 4,000,000 zero bytes. The AI Mod test that looks for audio reports
        // expects none for this file.
        File.WriteAllBytes(Path.Combine(folder, "audio.mp3"), new byte[4000000]);
        Beatmap beatmap = new Beatmap(Path.Combine(folder, "map.osu"));
        // This beatmap becomes the only loaded one and the current one. Its song is then started
        // and paused, so every test begins with the track loaded and stopped.
        BeatmapManager.loadedBeatmaps = new System.Collections.Generic.List<Beatmap> { beatmap };
        BeatmapManager.SetCurrent(beatmap);
        TimingHelper.Play(beatmap, false, false, true);
        TimingHelper.Pause();
        EditorMode2 editor = new EditorMode2(null);
        // The tracker and change history are attached before LoadBeatmap runs. The mode layer,
        // toolbar and composer are attached after it, and ChangeStage comes last.
        editor.Tracker = new SelectableTimeline(true);
        editor.ChangeHistory = new ChangeManager(editor);
        editor.SavedVolume = ConfigBindings.ScreenOffsetX.Value;
        Assert.True(editor.LoadBeatmap(beatmap, false, false));
        editor.ModeLayer = new SliderEditor(editor);
        editor.ToolbarLayerInstance = new TimingEditor(editor);
        editor.Composer = new EditorComposer(editor);
        editor.ChangeStage(EditStage.Compose);
        return editor;
    }

    /// <summary>
    /// For the unedited Map this gives "1000@100,100;1500@200,200".
    /// </summary>
    static string Objects(EditorMode2 editor) => string.Join(";", editor.Tracker.HitObjects.ConvertAll(h => h.StartTime + "@" + h.BasePosition.X + "," + h.BasePosition.Y));

    /// <summary>
    /// Expects the edit to be made already. It checks the after state, undoes once and checks the
    /// before state, then redoes once and checks the after state again; it stops at the first
    /// mismatch.
    /// </summary>
    static void UndoRedo(EditorMode2 editor, Func<string> state, string before, string after)
    {
        Assert.Equal(after, state());
        editor.Undo();
        Assert.Equal(before, state());
        editor.Redo();
        Assert.Equal(after, state());
    }

    /// <summary>
    /// Opens a dialog through the editor and acts on it a tick after its OnShown has bound it to the editor, so that
    /// OnShown has finished recording its change.
    /// </summary>
    static T RunDialog<T>(EditorMode2 editor, string editorField, Action<T> act) where T : Form, new()
    {
        // ShowDialog fills form through ref. bound remembers which bound form an earlier tick has
        // already seen.
        T form = null, bound = null;
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form open in Application.OpenForms)
                if (open is T shown && Field<EditorMode2>(shown, editorField) != null)
                {
                    // The first tick that finds the form bound to the editor only records it. act
                    // runs on the next such tick, at least 50 ms later.
                    if (bound != shown)
                    {
                        bound = shown;
                        return;
                    }
                    timer.Stop();
                    act(shown);
                    return;
                }
        };
        timer.Start();
        // The timer keeps ticking during the modal dialog, and act is expected to close the form
        // so that this call returns. The timer is disposed only after that.
        editor.ShowDialog(ref form);
        timer.Dispose();
        return form;
    }

    /// <summary>
    /// Reads a private instance field by name. If no field has that name, GetField returns null and
    /// the call throws NullReferenceException.
    /// </summary>
    static TField Field<TField>(object o, string name) => (TField)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);

    [Fact]
    public void EditsAreSavedToTheFileAndReadBack()
    {
        EditorMode2 editor = Open();
        // The placed circle starts at 2000 ms, so it sorts after both map circles. The move then
        // puts the first circle at 50,60.
        editor.ModeLayer.PlaceCircle(new Vector2(300, 300), 2000);
        editor.ModeLayer.SelectedObjects.Add(editor.Tracker.HitObjects[0]);
        editor.ModeLayer.MoveSelection(new Vector2(50, 60), true);
        // The new timing point lands at the clock's current time. That time is read after seeking
        // instead of assuming it is exactly 700.
        TimingHelper.Seek(700);
        int time = TimingHelper.CurrentTime;
        editor.ToolbarLayerInstance.AddTimingPoint(false);
        editor.AddBookmark(800);
        editor.Save();

        // The file is reloaded into a new Beatmap and a new tracker, so the checks see only what
        // Save wrote. The bookmark at 800 comes back through the tracker's ComboNumbers.
        Beatmap reloaded = new Beatmap(editor.Tracker.Beatmap.GetBeatmapFilePath());
        SelectableTimeline tracker = new SelectableTimeline(true);
        tracker.Load(reloaded);
        Assert.Equal("1000@50,60;1500@200,200;2000@300,300", string.Join(";", tracker.HitObjects.ConvertAll(h => h.StartTime + "@" + h.BasePosition.X + "," + h.BasePosition.Y)));
        Assert.Equal(new[] { 0.0, time }, reloaded.timingPoints.ConvertAll(t => t.time));
        Assert.Equal(new[] { 800 }, tracker.ComboNumbers);
    }

    [Fact]
    public void PlacingMovingAndDeletingCirclesUndoAndRedo()
    {
        EditorMode2 editor = Open();
        string start = Objects(editor);
        editor.ModeLayer.PlaceCircle(new Vector2(300, 300), 2000);
        // Placing adds ";2000@300,300" after the two map circles.
        UndoRedo(editor, () => Objects(editor), start, start + ";2000@300,300");

        string placed = Objects(editor);
        editor.ModeLayer.SelectedObjects.Add(editor.Tracker.HitObjects[0]);
        editor.ModeLayer.MoveSelection(new Vector2(50, 60), true);
        string moved = Objects(editor);
        // Only the first circle moves, so the string must start with the moved circle and keep its
        // time of 1000.
        Assert.StartsWith("1000@50,60;", moved);
        UndoRedo(editor, () => Objects(editor), placed, moved);

        editor.ModeLayer.SelectedObjects.Clear();
        // HitObjects[1] is the 1500 ms circle. Deleting it leaves the moved circle and the placed
        // one.
        editor.ModeLayer.SelectedObjects.Add(editor.Tracker.HitObjects[1]);
        editor.ModeLayer.DeleteSelection();
        UndoRedo(editor, () => Objects(editor), moved, "1000@50,60;2000@300,300");
    }

    [Fact]
    public void MovedCircleTakesItsSpritesAlong()
    {
        EditorMode2 editor = Open();
        editor.ModeLayer.SelectedObjects.Add(editor.Tracker.HitObjects[0]);
        editor.ModeLayer.MoveSelection(new Vector2(50, 60), true);
        // The circle's number sprite must follow the move. Its Velocity must equal the new
        // position, (50,60).
        Assert.Equal(new Vector2(50, 60), ((HitCircle)editor.Tracker.HitObjects[0]).NumberSprite.Velocity);

        // A slider turned about its head draws its path along the turned points.
        editor = Open(Map + "100,300,2000,2,0,L|400:300,1,300\n");
        // The appended slider runs from (100,300) to (400,300). Turning it 90° about its head maps
        // the offset (300,0) to (0,300), so the path must end at (100,600). The tolerance is one
        // unit, and the failure message prints the actual end.
        SliderObject slider = (SliderObject)editor.Tracker.HitObjects[2];
        editor.ModeLayer.SelectedObjects.Add(slider);
        editor.ModeLayer.RotateSelection(90, true);
        Assert.True(Vector2.Distance(slider.CurvePoints[slider.CurvePoints.Count - 1].End, new Vector2(100, 600)) < 1, slider.CurvePoints[slider.CurvePoints.Count - 1].End.ToString());
    }

    /// <summary>
    /// The editor reads an unparsed beatmap while its song plays; the timing must still see its points.
    /// </summary>
    [Fact]
    public void ReadingThePlayingBeatmapKeepsItsTimingPoints()
    {
        EditorMode2 editor = Open();
        Beatmap beatmap = BeatmapManager.GetCurrent();
        // Marking the current beatmap as unparsed makes LoadBeatmap read it again while its song
        // is loaded. Map's single timing point must still be reported exactly once, neither lost
        // nor doubled.
        beatmap.isParsed = false;
        editor.LoadBeatmap(beatmap, false, false);
        Assert.Single(TimingHelper.GetTimingPoints());
    }

    /// <summary>
    /// In the running editor a click places a circle under the mouse, an undo pauses the song, and a passed
    /// object is still drawn after seeking back.
    /// </summary>
    [Fact]
    public void ClickPlacesUnderTheMouseUndoPausesAndPassedObjectsStayAfterSeekingBack()
    {
        // GameBase.Mode is static, so it is saved here and restored in finally for the tests that
        // run next.
        fenvivik.FenvivikModes mode = fenvivik.GameBase.Mode;
        fenvivik.GameBase.Mode = fenvivik.FenvivikModes.Edit;
        try
        {
            EditorMode2 editor = Open();
            TimingHelper.Seek(2000);
            // The field point (300,100) is converted to screen coordinates for the mouse.
            // MouseDown at 2000 ms must place a circle there, which sorts to HitObjects[2]. The
            // 0.01 tolerance allows for rounding in the conversion.
            InputState.UpdateMousePosition(fenvivik.GameBase.Window.FieldToScreen(new Vector2(300, 100)));
            Assert.True(editor.ModeLayer.MouseDown());
            Assert.True(Vector2.Distance(new Vector2(300, 100), editor.Tracker.HitObjects[2].BasePosition) < 0.01f);
            // The renderer is preprocessed at 2000 ms, which is past the 1000 ms circle. After
            // seeking back to 500 ms, that circle's number sprite must still be among the
            // renderer's items.
            editor.Tracker.Renderer.PreProcess();
            TimingHelper.Seek(500);
            Assert.Contains(((HitCircle)editor.Tracker.HitObjects[0]).NumberSprite, editor.Tracker.Renderer.Items);
            // Undo is called while the song plays and must leave playback stopped.
            TimingHelper.StartPlayback();
            editor.Undo();
            Assert.False(TimingHelper.IsPlaying());
        }
        finally
        {
            fenvivik.GameBase.Mode = mode;
        }
    }

    [Fact]
    public void TimingPointUndoesAndRedoes()
    {
        EditorMode2 editor = Open();
        TimingHelper.Seek(700);
        int time = TimingHelper.CurrentTime;
        editor.ToolbarLayerInstance.AddTimingPoint(false);
        // The timing point times are "0" before the edit and "0,<time>" after it.
        UndoRedo(editor, () => string.Join(",", TimingHelper.GetTimingPoints().ConvertAll(t => t.time)), "0", "0," + time);
    }

    [Fact]
    public void TimingPointAddedWithNoCurrentBeatmapTakesTheDefaultVolume()
    {
        // Removing Map's only timing point line, clearing the current beatmap and setting the
        // sample set to 0 leaves nothing to take a volume from. The new point must get 100.
        EditorMode2 editor = Open(Map.Replace("0,500,4,1,0,100,1,0\n", string.Empty));
        BeatmapManager.SetCurrent(null);
        TimingHelper.CurrentSampleSet = 0;
        Assert.Equal(100, editor.ToolbarLayerInstance.AddTimingPoint(false).Volume);
    }

    [Fact]
    public void BookmarkUndoesAndRedoes()
    {
        EditorMode2 editor = Open();
        editor.AddBookmark(800);
        // An empty BookmarkList joins to "", which is the before state.
        UndoRedo(editor, () => string.Join(",", editor.BookmarkList), "", "800");
    }

    [Fact]
    public void PreviewPointUndoesAndRedoes()
    {
        EditorMode2 editor = Open();
        Beatmap beatmap = BeatmapManager.GetCurrent();
        // The old preview offset is recorded before it changes and then committed as one step. Map
        // has no preview point, so the undone value reads -1.
        editor.ChangeHistory.RecordObjectAction(ChangeType.PreviewPoint, ActionType.MoveTimeline, beatmap.trackStartOffset);
        beatmap.trackStartOffset = 1200;
        editor.ChangeHistory.CommitChange(false, false);
        UndoRedo(editor, () => beatmap.trackStartOffset.ToString(), "-1", "1200");
    }

    [Fact]
    public void ScaleAndRotateChangeTheSelectionAndCancelReverts()
    {
        EditorMode2 editor = Open();
        string before = Objects(editor);
        // Every object is selected. Scaling by 1.5 about their centre (150,150) sends 100 to 150 -
        // 50 × 1.5 = 75 and 200 to 225. The float result can come out as 74.99999, which the check
        // rewrites to 75.
        editor.ModeLayer.SelectedObjects.AddRange(editor.Tracker.HitObjects);
        string scaled = null, rotated = null;
        // The objects are read while the dialog is still open, so the typed value must already
        // apply. Cancel must then restore them.
        RunDialog<ScaleBy>(editor, "realityEdit", form =>
        {
            Field<TextBox>(form, "txtValue").Text = "1.5";
            scaled = Objects(editor);
            Field<Button>(form, "cancel").PerformClick();
        });
        Assert.Equal("1000@75,75;1500@225,225", scaled.Replace("74.99999", "75"));
        Assert.Equal(before, Objects(editor));

        // A 90° turn about (150,150) maps the offset (-50,-50) to (50,-50), so (100,100) goes to
        // (200,100) and (200,200) goes to (100,200). Cancel must undo it.
        RunDialog<RotateBy>(editor, "editor", form =>
        {
            Field<TextBox>(form, "angleTextBox").Text = "90";
            rotated = Objects(editor);
            Field<Button>(form, "cancelButton").PerformClick();
        });
        Assert.Equal("1000@200,100;1500@100,200", rotated);
        Assert.Equal(before, Objects(editor));

        // OK keeps the scale as a single undo step.
        RunDialog<ScaleBy>(editor, "realityEdit", form =>
        {
            Field<TextBox>(form, "txtValue").Text = "1.5";
            Field<Button>(form, "ok").PerformClick();
        });
        UndoRedo(editor, () => Objects(editor).Replace("74.99999", "75"), before, "1000@75,75;1500@225,225");
    }

    [Fact]
    public void SliderToStreamSpreadsCirclesAlongThePath()
    {
        EditorMode2 editor = Open(Map + "100,300,2000,2,0,L|400:300,1,300\n");
        editor.ModeLayer.SelectedObjects.Add(editor.Tracker.HitObjects[2]);
        // Convert is private static and is called by reflection with 4. Four circles spread evenly
        // over the 300-long line land every 100 units, from 100 to 400. GetRange(2, 4) skips the
        // two map circles.
        typeof(ConvertToStream).GetMethod("Convert", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { 4 });
        Assert.Equal("100,200,300,400", string.Join(",", editor.Tracker.HitObjects.GetRange(2, 4).ConvertAll(h => Math.Round(h.BasePosition.X))));
    }

    [Fact]
    public void PolygonPlacesCirclesAsOneStep()
    {
        EditorMode2 editor = Open();
        string before = Objects(editor);
        // The Polygon dialog is accepted with its starting values. A count above 4 means it added
        // at least three circles to the two already there, and one Undo must remove them all.
        RunDialog<Polygon>(editor, "editor", form => Field<Button>(form, "okButton").PerformClick());
        int count = editor.Tracker.HitObjects.Count;
        Assert.True(count > 4, Objects(editor));
        editor.Undo();
        Assert.Equal(before, Objects(editor));
        editor.Redo();
        Assert.Equal(count, editor.Tracker.HitObjects.Count);
    }

    /// <summary>
    /// Acts on the next shown form of the kind once OnShown has bound it to the editor.
    /// </summary>
    static void WhenShown<T>(string editorField, Action<T> act) where T : Form
    {
        // Unlike RunDialog, this acts on the first tick that finds the form, and it returns at
        // once without showing anything. With a null editorField it waits only for the form to be
        // visible. The timer stops and disposes itself before act runs.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form open in Application.OpenForms)
                if (open is T shown && (editorField == null ? shown.Visible : Field<EditorMode2>(shown, editorField) != null))
                {
                    timer.Stop();
                    timer.Dispose();
                    act(shown);
                    return;
                }
        };
        timer.Start();
    }

    [Fact]
    public void SampleIsImportedPlacedAndListed()
    {
        EditorMode2 editor = Open();
        string wav = Path.Combine(Path.GetTempPath(), "clap-" + Guid.NewGuid().ToString("N") + ".wav");
        File.WriteAllBytes(wav, new byte[4000]);
        string name = Path.GetFileName(wav);
        int listed = -1;
        // ImportSample is called directly with the temporary wav file. The sample is then selected
        // and button1 is clicked. The SampleList handler is registered before btnSamples opens
        // that list. Closing the import form ends RunDialog.
        RunDialog<SampleImport>(editor, "editor", form =>
        {
            // The import confirms with a message box, closed as a user would.
            foreach (Type box in typeof(Form).Assembly.GetTypes())
                if (box.Name == "MessageBoxForm")
                    typeof(EditorTests).GetMethod(nameof(WhenShown), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(box).Invoke(null, new object[] { null, (Action<Form>)(b => b.Close()) });
            typeof(SampleImport).GetMethod("ImportSample", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { wav });
            Field<ListBox>(form, "lbSamples").SelectedItem = name;
            Field<Button>(form, "button1").PerformClick();
            WhenShown<SampleList>("editor", list =>
            {
                // The count of selected rows in the sample list is taken before the list is
                // closed. One selected row shows the placed sample.
                listed = Field<ListBox>(list, "listBox1").SelectedItems.Count;
                list.Close();
            });
            Field<Button>(form, "btnSamples").PerformClick();
            form.Close();
        });
        Assert.True(File.Exists(Path.Combine(BeatmapManager.GetCurrent().GetFolderPath(), name)));
        Assert.Equal(1, listed);
        Assert.Equal(name, System.Linq.Enumerable.Single(editor.Canvas.Samples).FileName);
    }

    [Fact]
    public void PlacedSampleIsSavedOnceAndTheSongIsNoSample()
    {
        EditorMode2 editor = Open();
        // The sample is at 500 ms on the Background layer with volume 70. Saving, loading again
        // and saving a second time must still leave exactly one Sample line, one canvas sample,
        // and no song file among the sample names.
        editor.Canvas.Add(new PlaybackPoint(0, "clap.wav", 500, LayerType.Background, 70));
        editor.Save();
        editor.LoadBeatmap(BeatmapManager.GetCurrent(), false, false);
        editor.Save();
        Assert.Single(File.ReadAllLines(BeatmapManager.GetCurrent().GetBeatmapFilePath()), l => l == "Sample,500,0,\"clap.wav\",70");
        Assert.Single(editor.Canvas.Samples);
        Assert.DoesNotContain("audio.mp3", TimingHelper.getSampleNames());
    }

    [Fact]
    public void EventUndoesAndRedoes()
    {
        EditorMode2 editor = Open();
        PlaybackPoint point = new PlaybackPoint(0, "clap.wav", 500, LayerType.Background, 100);
        editor.ChangeHistory.RecordObjectAction(ChangeType.Event, ActionType.Add, point);
        editor.Canvas.Add(point);
        editor.ChangeHistory.CommitChange(false, false);
        // The event's add is recorded before Canvas.Add and committed as one step, so the sample
        // count goes from "0" to "1" and back.
        UndoRedo(editor, () => System.Linq.Enumerable.Count(editor.Canvas.Samples).ToString(), "0", "1");
    }

    [Fact]
    public void AiModReportsAnObjectOutsideThePlayfield()
    {
        // The appended circle at x = 700 lies outside the playfield and must be reported at 2000
        // ms. The in-field circle at 1000 ms must not be reported.
        EditorMode2 editor = Open(Map + "700,100,2000,1,0\n");
        var reports = editor.RunAiMod(false);
        Assert.Contains(reports, r => r.Time == 2000 && r.Message.Contains("outside the playfield"));
        Assert.DoesNotContain(reports, r => r.Time == 1000);
    }

    // The AI Mod list is not modal; once it closes, the keys held to open it (Ctrl+Shift+A) are no longer held.
    [Fact]
    public void ClosingTheAiModListLetsGoOfTheKeysHeldToOpenIt()
    {
        EditorMode2 editor = Open();
        // LeftShift is marked as held before the list opens. The newest open form is taken to be
        // the AI Mod list and closed, and the key must then be released.
        InputState.pressedKeys.Add(Microsoft.Xna.Framework.Input.Keys.LeftShift);
        editor.RunAiMod(true);
        Application.OpenForms[Application.OpenForms.Count - 1].Close();
        Assert.DoesNotContain(Microsoft.Xna.Framework.Input.Keys.LeftShift, InputState.pressedKeys);
    }

    [Fact]
    public void AiModFindsTheAudioFileAndAMissingPreviewPoint()
    {
        // Open writes audio.mp3 beside the map and sets no preview point.
        var reports = Open().RunAiMod(false);
        Assert.DoesNotContain(reports, r => r.Message.Contains("audio"));
        Assert.Contains(reports, r => r.Message.Contains("preview point"));
    }

    [Fact]
    public void VolumeDialogSetsTheVolumesAsTheSlidersMove()
    {
        EditorMode2 editor = Open();
        // WhenShown is given a null field, so it waits only for the dialog to be visible. The
        // music slider must start at 100.
        TimingHelper.Volume.Value = 100;
        VolumeDialog dialog = null;
        WhenShown<VolumeDialog>(null, form =>
        {
            TrackBar music = Field<TrackBar>(form, "volumeSlider");
            Assert.Equal(100, music.Value);
            music.Value = 40;
            // Setting Value alone does not raise TrackBar's Scroll event, so OnScroll is called by
            // reflection the way a drag would trigger it.
            typeof(TrackBar).GetMethod("OnScroll", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(music, new object[] { EventArgs.Empty });
            form.Close();
        });
        editor.ShowDialog(ref dialog, new VolumeDialog());
        // The dialog sets the setting directly; its code records nothing to undo.
        Assert.Equal(40, TimingHelper.Volume.Value);
        Assert.False(editor.ChangeHistory.IsUndoAllowed());
    }

    [Fact]
    public void OptionsAndSettingsFormsOpenOnTheEditedBeatmap()
    {
        EditorMode2 editor = Open(Map + "\n[Colours]\nCombo1 : 255,0,0\n");
        Form form = null;
        int listed = -1;
        // Inside the options form, the master list count is read first. The form is then accepted
        // with ruleset index 4 and a timing offset of 20. The offset must move the first timing
        // point from 0 to 20 as one undoable step.
        WhenShown<EditorOptionsForm>("Editor", options =>
        {
            listed = Field<ListView>(options, "lMasterList").Items.Count;
            Field<DomainUpDown>(options, "cDifficultyRuleset").SelectedIndex = 4;
            Field<NumericUpDown>(options, "nTimingOffset").Value = 20;
            Field<Button>(options, "btOk").PerformClick();
        });
        editor.ShowDialog(ref form, new EditorOptionsForm(editor, EditorMode.General));
        Assert.Equal(1, listed);
        Assert.Equal(DialogResult.OK, form.DialogResult);
        Assert.Equal(6, editor.SavedVolume);
        UndoRedo(editor, () => TimingHelper.GetTimingPoints()[0].time.ToString(), "0", "20");

        // This settings form is only closed, never accepted.
        WhenShown<SettingsForm>("editorMode", settings => settings.Close());
        editor.ShowDialog(ref form, new SettingsForm(false, true));
        // Closing it any way but accepting counts as cancelling.
        Assert.Equal(DialogResult.Cancel, form.DialogResult);

        string title = null;
        System.Drawing.Color swatch = System.Drawing.Color.Empty;
        // The second settings form shows the map's title and its first combo colour, red. The test
        // changes the title and sets trackBar1 to 7, then accepts. The saved file must contain the
        // new title and HPDrainRate:7 while keeping CircleSize and the Combo1 line.
        WhenShown<SettingsForm>("editorMode", settings =>
        {
            title = Field<TextBox>(settings, "textBox3").Text;
            swatch = Field<fenvivik_common.Helpers.RoundedButton>(settings, "roundedButton1").BackColor;
            Field<TextBox>(settings, "textBox3").Text = "New Title";
            Field<TrackBar>(settings, "trackBar1").Value = 7;
            Field<Button>(settings, "button1").PerformClick();
        });
        editor.ShowDialog(ref form, new SettingsForm(false, true));
        editor.Save();
        string saved = File.ReadAllText(BeatmapManager.GetCurrent().GetBeatmapFilePath());
        Assert.Equal("Edit Test", title);
        Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0), swatch);
        Assert.Contains("Title:New Title", saved);
        Assert.Contains("HPDrainRate:7", saved);
        Assert.Contains("CircleSize:4", saved);
        Assert.Contains("Combo1 : 255,0,0", saved);
    }

    [Fact]
    public void MetronomeSoundsEachHalfBeatOnce()
    {
        Open();
        // Samples/ is looked up beside the game, which here is the tests' folder.
        typeof(fenvivik.FenvivikMain).GetField("_installDirectory", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, AppDomain.CurrentDomain.BaseDirectory);
        MetronomeComponent metronome = new MetronomeComponent();
        metronome.Update();
        // Before playback starts, Update sounds no beat and lastBeat stays -1.
        Assert.Equal(-1, Field<int>(metronome, "lastBeat"));
        // Half-beats are 250 ms long, and 1260 / 250 = 5.04, so the beat index truncates to 5.
        TimingHelper.Seek(1260);
        TimingHelper.StartPlayback();
        metronome.Update();
        // 500 ms beats: 1260 ms is in the fifth half-beat.
        Assert.Equal(5, Field<int>(metronome, "lastBeat"));
        // The shipped blank tick sample is loaded and took a channel.
        Assert.NotEqual(0, Field<ScaleTracker>(metronome, "tickSample").Channel);
        // Playback is paused so that later tests find the clock stopped.
        TimingHelper.Pause();
    }

    [Fact]
    public void EmptyChangeAfterUndoAndNewEditBringsNoUndoneStepBack()
    {
        EditorMode2 editor = Open();
        // After undoing 900 and adding 1000, the undone step is gone. The empty
        // BeginChange/CommitChange pair must not bring it back, so Redo changes nothing and the
        // list stays "800,1000".
        editor.AddBookmark(800);
        editor.AddBookmark(900);
        editor.Undo();
        editor.AddBookmark(1000);
        editor.ChangeHistory.BeginChange(ChangeType.HitObject, null);
        editor.ChangeHistory.CommitChange(false, false);
        editor.Redo();
        Assert.Equal("800,1000", string.Join(",", editor.BookmarkList));
    }

    [Fact]
    public void ScalingTwoSlidersByOneLeavesNoUndoStep()
    {
        EditorMode2 editor = Open(Map + "100,300,2000,2,0,L|400:300,1,300\n100,350,3000,2,0,L|400:350,1,300\n");
        // Both sliders are scaled with ScaleBy's starting value. Since the test expects the
        // positions to stay as they are, nothing may be left to undo.
        editor.ModeLayer.SelectedObjects.AddRange(editor.Tracker.HitObjects.FindAll(h => h is SliderObject));
        RunDialog<ScaleBy>(editor, "realityEdit", form => Field<Button>(form, "ok").PerformClick());
        Assert.False(editor.ChangeHistory.IsUndoAllowed());
    }
}
