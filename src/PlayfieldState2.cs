/*
 * HitObjectManager for a lane stage. It uses a PatternGenerator as its playfield factory, builds
 * the stage on the first column lookup, and disposes the stage before the base manager.
 */
using System.Collections.Generic;

internal sealed class PlayfieldState2 : HitObjectManager
{
    internal int Column;

    internal int ActiveIndex;

    internal int ColumnCount;

    protected List<Sprite> Notes;

    private List<TimingPoint> timingPoints;

    private List<TimingPoint> activeTimingPoints;

    private bool isLoaded;

    private LaneMarker[] markers;

    private int[] columnStarts;

    private int[] columnEnds;

    internal int CurrentIndex;

    private int lastIndex;

    private HitObject2 lastObject;

    internal int PlayfieldWidth = 178;

    internal int NoteHeight = 20;

    internal int JudgementOffset = 60;

    internal int MinTime = int.MaxValue;

    internal int MaxTimeBound = int.MinValue;

    internal int PreviousTime = int.MinValue;

    internal PlayfieldState2(bool withRenderer = true) : base(withRenderer)
    {
        this.CurrentIndex = 0;
        this.lastIndex = 0;
    }

    public override void Dispose()
    {
        if (this.Scoring != null)
        {
            this.Scoring.Dispose();
        }
        base.Dispose();
    }

    internal override HitObjectFactory CreatePlayfield()
    {
        return new PatternGenerator(this);
    }

    /// <summary>
    /// The stage column a beatmap column plays in.
    /// </summary>
    internal int GetColumn(int column)
    {
        if (Scoring == null)
        {
            // The key count comes from the beatmap and the active mods; the second argument is
            // true when there is no renderer.
            Scoring = new ManiaStage(new fenvivik.Graphics.Skinning.SkinMania(ManiaStage.GetKeyCount(Beatmap, (fenvivik_common.Mods)ActiveMods)), Renderer == null);
            ColumnCount = Scoring.Columns.Count;
        }
        // Clamps to the last column: on a four-column stage, 6 maps to 3. Negative values pass
        // through unchanged, as does any column when the stage is empty.
        return ColumnCount > 0 ? System.Math.Min(column, ColumnCount - 1) : column;
    }
}
