/*
 * Common base for bookmark actions, binding each to a BookmarkRecord.
 */
namespace fenvivik.GameModes.Edit.Records
{
    public abstract class BookmarkAction : Action
    {
        internal BookmarkAction(BookmarkRecord activeChange, Modifier modifier)
            : base(activeChange, modifier)
        {
        }
    }
}
