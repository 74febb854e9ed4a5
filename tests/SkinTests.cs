/*
 * Tests skin loading: how KeyValueToken splits a skin.ini line, how SkinFenvivik reads the
 * [General], [Colours], [Fonts] and [Mania] sections, how SkinResources lists and loads skin
 * folders under SkinsRoot, the sidebar's skin list, and combo colours in play. Line builds each
 * ini line in the form the parser splits. Tests that create a skin folder delete it in a finally
 * block. Those that load a skin return to the default with LoadSkin(null), because the loaded skin
 * is static and later tests share it.
 */
using System.IO;
using fenvivik.Graphics.Skinning;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

public class SkinTests
{
    // The key/value separator of skin.ini is a hidden string; a second colon ends the value.
    static string Line(string key, string value) => key + ":" + value + ":" + StringTable.Lookup(1402488860);

    [Fact]
    public void KeyValueTokenSplitsKeyAndValue()
    {
        // Spaces around the value are trimmed, so " My Skin " becomes "My Skin", and the line
        // index is kept as given. A line without the separator has a null Value.
        KeyValueToken t = new KeyValueToken(Line("Name", " My Skin "), 3);
        Assert.Equal("Name", t.Key);
        Assert.Equal("My Skin", t.Value);
        Assert.Equal(3, t.Index);
        Assert.Null(new KeyValueToken("plain", 1).Value);
    }

    [Fact]
    public void SkinIniIsRead()
    {
        string ini = Path.GetTempFileName();
        // Colours take three or four components, the fourth being alpha, so "1,2,3,4" gives
        // Color(1, 2, 3, 4). Keys in [Mania] adds one mania skin, whose Columns is 4.
        File.WriteAllLines(ini, new[]
        {
            "[General]", Line("Name", "Test"), Line("Version", "2.4"),
            "[Colours]", Line("Combo1", "10,20,30"), Line("Accent", "1,2,3,4"),
            "[Fonts]", Line("ScorePrefix", "nums"), Line("ScoreOverlap", "3"),
            "[Mania]", Line("Keys", "4"),
        });
        SkinFenvivik skin = new SkinFenvivik();
        skin.LoadFile(ini);
        // The file is deleted straight after loading, so the asserts read only the parsed values.
        File.Delete(ini);

        Assert.Equal("Test", skin.Name);
        Assert.Equal(2.4, skin.Version);
        Assert.Equal(new Color(10, 20, 30), skin.Colours["Combo1"]);
        Assert.Equal(new Color(1, 2, 3, 4), skin.Colours["Accent"]);
        Assert.Equal("nums", skin.FontScore);
        Assert.Equal(3f, skin.FontScoreOverlap);
        Assert.Single(skin.ManiaSkins);
        Assert.Equal(4, skin.ManiaSkins[0].Columns);
    }

    [Fact]
    public void ChosenSkinFolderIsListedAndLoaded()
    {
        string folder = Path.Combine(SkinResources.SkinsRoot, "TestSkinFolder");
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllLines(Path.Combine(folder, "skin.ini"), new[] { "[General]", Line("Version", "1.5") });
            Assert.Contains("TestSkinFolder", SkinResources.GetSkinNames());
            SkinResources.LoadSkin("TestSkinFolder");
            Assert.Equal(1.5, SkinResources.DefaultSkin.Version);
            Assert.Equal(folder, SkinResources.SkinFolderPath);
            // LoadSkin(null) returns to the built-in default skin, whose version is
            // SkinFenvivik.LatestVersion.
            SkinResources.LoadSkin(null);
            Assert.Equal(SkinFenvivik.LatestVersion, SkinResources.DefaultSkin.Version);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // The skin list shows the default skin as chosen while it is in use, before the skin folders.
    [Fact]
    public void SkinListShowsTheDefaultSkinWhileItIsInUse()
    {
        string folder = Path.Combine(SkinResources.SkinsRoot, "AListedSkinFolder");
        Directory.CreateDirectory(folder);
        try
        {
            // An empty selected name means the default skin is in use; the folder made above gives
            // the list a skin folder it could have shown instead.
            ConfigBindings.SelectedSkinName.Value = string.Empty;
            CollapsibleSection list = new CollapsibleSection(new SpriteManager2(true), string.Empty, Microsoft.Xna.Framework.Vector2.Zero);
            SidebarOverlay.GetSkinData(list);
            Assert.NotEqual("AListedSkinFolder", list.Label);
            // The tag holds the chosen skin's name, which is empty for the default skin.
            Assert.Equal(string.Empty, list.Tag);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    // The chosen skin's combo colours colour the combos in play; the default skin's come back with it.
    [Fact]
    public void SkinComboColoursColourTheCombos()
    {
        string folder = Path.Combine(SkinResources.SkinsRoot, "ComboSkinFolder");
        Directory.CreateDirectory(folder);
        try
        {
            File.WriteAllLines(Path.Combine(folder, "skin.ini"), new[] { "[Colours]", Line("Combo1", "10,20,30"), Line("Combo2", "40,50,60") });
            SkinResources.LoadSkin("ComboSkinFolder");
            HitObjectWrapper manager = new HitObjectWrapper(false);
            manager.SetBeatmap(new fenvivik.GameplayElements.Beatmaps.Beatmap { isParsed = true }, fenvivik_common.Mods.None);
            // Both circles start a new combo (true), at 0 and 500 ms, so UpdateCombos gives the
            // first one Combo1 and the second Combo2.
            HitCircle first = new HitCircle(manager, Microsoft.Xna.Framework.Vector2.Zero, 0, true), second = new HitCircle(manager, Microsoft.Xna.Framework.Vector2.Zero, 500, true);
            manager.HitObjects.AddRange(new[] { first, second });
            manager.UpdateCombos(false);
            Assert.Equal(new Color(10, 20, 30), first.Colour);
            Assert.Equal(new Color(40, 50, 60), second.Colour);
        }
        finally
        {
            SkinResources.LoadSkin(null);
            Directory.Delete(folder, true);
        }
        // With the default skin restored in finally, the first combo colour is the default's (255,
        // 192, 0) again.
        Assert.Equal(new Color(255, 192, 0), SkinResources.ComboColors[0]);
    }
}
