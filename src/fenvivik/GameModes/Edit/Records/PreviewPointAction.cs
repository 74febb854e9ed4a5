/*
 * Binds the song preview point to the change manager. PreviewPointRecord registers under
 * ChangeType.PreviewPoint and can create only a timeline-move action; every other type throws.
 * PreviewPointAction is the base for actions on such a record.
 */
using System;

namespace fenvivik.GameModes.Edit.Records
{
    public abstract class PreviewPointAction : Action
    {
        internal PreviewPointAction(PreviewPointRecord record, Modifier modifier) : base(record, modifier)
        {
        }
    }

    public class PreviewPointRecord : ChangeRecord
    {
        public PreviewPointRecord(ChangeManager manager)
        {
            InitializeRecord(ChangeType.PreviewPoint, manager);
        }

        internal override Action CreateAction(ActionType type, Modifier modifier)
        {
            if (type == ActionType.MoveTimeline) return new MovePreviewPointAction(this, modifier);
            throw new NotImplementedException();
        }
    }
}
