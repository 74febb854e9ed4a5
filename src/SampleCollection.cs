/*
 * Creates one IconSprite per layout column on the given sprite manager, passing each its column
 * index, and logs once. The icons can then be enumerated or reset together through StopAll.
 */
using System.Collections;
using System.Collections.Generic;
using fenvivik_common.Helpers;

internal sealed class SampleCollection : IEnumerable<IconSprite>
{
    #region Fields

    private List<IconSprite> icons;
    private StartupScreen screen;

    #endregion

    #region Constructors

    internal SampleCollection(StartupScreen playfield, SpriteManager2 sprites)
    {
        screen = playfield;

        if (icons == null)
        {
            // Capacity is preset to the column count; the count is read again on each loop pass.
            icons = new List<IconSprite>(ScreenLayout.GetColumnCount());

            for (short i = 0; i < ScreenLayout.GetColumnCount(); ++i)
                icons.Add(new IconSprite(sprites, 1f, i));

            fenvivik_common.Helpers.Logger.Log(StringTable.Lookup(1402534734), LoggingTarget.Runtime, LogLevel.Information);
        }
        else if (fenvivik.GameBase.Mode == fenvivik.FenvivikModes.BeatmapImport)
        {
            foreach (IconSprite t in icons)
                t.Reset();
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    public IEnumerator<IconSprite> GetEnumerator() { return icons.GetEnumerator(); }

    /// <summary>
    /// The non-generic enumerator defers to the generic one.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    /// <summary>
    /// Puts every indicator back to idle.
    /// </summary>
    internal void StopAll()
    {
        foreach (IconSprite t in icons)
            t.Reset();
    }

    #endregion
}
