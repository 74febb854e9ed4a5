/*
 * Records storyboard event edits for undo and redo. The constructor registers the record under the
 * Event change type with its manager. CreateAction is the factory that ChangeRecord.RecordAction
 * calls when a type is not yet in the record's action list, and it binds each new action to this
 * record and the given modifier. TransformationEntry pairs a timeline item with one of its
 * transformations and an order value, and EventAction keeps these entries when transformations are
 * added or removed.
 */
using Microsoft.Xna.Framework;
using System;

namespace fenvivik.GameModes.Edit.Records
{
    public class EventRecord : ChangeRecord
    {
        public EventRecord(ChangeManager manager)
        {
            // InitializeRecord must run before anything is recorded: it creates the action lists
            // and both history stacks and starts with buffering off.
            this.InitializeRecord(ChangeType.Event, manager);
        }

        internal override Action CreateAction(ActionType actionType, Modifier curModifier)
        {
            switch (actionType)
            {
                case ActionType.MoveGamefield:
                    return new MoveGamefieldAction2(this, curModifier);
                case ActionType.MoveTimeline:
                    return new MoveTimelineAction2(this, curModifier);
                case ActionType.Add:
                    return new AddObjectsEvent(this, curModifier);
                case ActionType.Remove:
                    return new RemoveEventAction(this, curModifier);
                case ActionType.AddTransformation:
                    return new AddTransformationAction(this, curModifier);
                case ActionType.RemoveTransformation:
                    return new RemoveTransformationAction(this, curModifier);
                case ActionType.Scale:
                    return new ScaleObjectsAction(this, curModifier);
                case ActionType.Fade:
                    return new ModifyFadeEvent(this, curModifier);
                case ActionType.VectorScale:
                    return new VectorScaleAction(this, curModifier);
                case ActionType.Rotate:
                    return new RotateAction(this, curModifier);
                case ActionType.Colour:
                    return new ColourChangeAction(this, curModifier);
                case ActionType.Flip:
                    return new FlipAction(this, curModifier);
                case ActionType.Tween:
                    return new SpriteTweenAction(this, curModifier);
                case ActionType.Easing:
                    return new EasingChangeAction(this, curModifier);
                case ActionType.Origin:
                    return new OriginChangeAction(this, curModifier);
                case ActionType.ChangeLength:
                    return new ChangeSpinnerLengthAction(this, curModifier);               
                // Any other type, None included, throws; RecordAction catches it, shows a
                // notification and reports the error, so no action is added.
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Container for Event and Transformation
        /// </summary>
        internal sealed class TransformationEntry
        {

            internal TimelineItem StoryboardObject;
            internal Transformation Transformation;
            internal int Order;

            /// <summary>
            /// The class has no Equals override, so EventAction's Contains checks treat two entries
            /// with the same fields as different entries.
            /// </summary>
            internal TransformationEntry(TimelineItem obj, Transformation transformation, int position)
            {
                this.StoryboardObject = obj;
                this.Transformation = transformation;
                this.Order = position;
            }
            
        }
    }
}
