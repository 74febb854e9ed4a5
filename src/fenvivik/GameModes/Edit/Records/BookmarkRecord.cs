/*
 * Change record of type Bookmark that builds bookmark-specific actions, mapping timeline moves,
 * additions and removals to their own Action subclasses.
 */
using System;

using fenvivik.Helpers;

namespace fenvivik.GameModes.Edit.Records
{
    public class BookmarkRecord : ChangeRecord
    {
        #region Constructors
        
        public BookmarkRecord(ChangeManager manager)
        {
            InitializeRecord(ChangeType.Bookmark, manager);
        }
        
        #endregion

        #region Change State
        
        /// <summary>
        /// Any ActionType other than MoveTimeline, Add or Remove throws NotImplementedException, so
        /// bookmark records support only those three.
        /// </summary>
        internal override Action CreateAction(ActionType type, Modifier mod)
        {
            switch (type)
            {
                case ActionType.MoveTimeline:
                    return new MoveBookmarkAction(this, mod);
                case ActionType.Add:
                    return new AddBookmarkAction(this, mod);
                case ActionType.Remove:
                    return new BookmarkRemoveAction(this, mod);
                default:
                    throw new NotImplementedException();
            }
        }

        #endregion
    }
}
