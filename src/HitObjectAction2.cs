/*
 * An abstract base for hit-object undo actions that adds batch lists for added, removed, old and
 * new object states and old and new sound types; its constructor only forwards the record and
 * modifier.
 */
using System.Collections.Generic;
using fenvivik.GameModes.Edit.Records;

internal abstract class HitObjectAction2 : HitObjectAction
{
    protected List<HitObjectRecord.ObjectBatch> addedObjects2;
    protected List<HitObjectRecord.ObjectBatch> removedObjects2;
    protected List<HitObjectRecord.ObjectBatch> oldStates;
    protected List<HitObjectRecord.ObjectBatch> newStates;
    protected List<HitObjectRecord.SoundTypeBatch> oldSamples;
    protected List<HitObjectRecord.SoundTypeBatch> newSamples;

    internal HitObjectAction2(HitObjectRecord record, Modifier modifier = Modifier.None) : base(record, modifier)
    {
    }
}
