/*
 * Base class for undoable edit actions that belong to a ChangeRecord. Each action keeps three
 * object lists, for changed, added and removed objects. Setting Type picks one of them as the
 * default storage, and a subclass that allows list swapping can redirect stores to another list
 * through Modifier flags. The Store and Replace entry points follow one sequence: choose the list,
 * append objects while counting how many are new, then backupData marks the action active if new
 * data landed in the default list. Subclasses supply ApplyState and the storage checks, and
 * ReleaseStorage clears every list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using fenvivik.GameModes.Edit.Forms;

using fenvivik.Helpers;
using fenvivik_common.Helpers;

namespace fenvivik.GameModes.Edit.Records
{
    /// <summary>
    /// Represents an edit action that can have undo/redo states
    /// </summary>
    public abstract class Action
    {
        private ActionType _type;
        private Modifier _modifier;
        
        /// <summary>
        /// The record this action belongs to; ActiveManager is taken from it in the constructor.
        /// </summary>
        protected ChangeRecord ActiveRecord;
        protected ChangeManager ActiveManager;
        
        private bool _isActive; 
        /// <summary>
        /// The list that store and replace calls write to. It is normally defaultStorage, is
        /// redirected by swapList, and stays null until Type is set.
        /// </summary>
        private List<object> _activeStorage;
        
        protected List<object> defaultStorage;
        
        protected List<object> changedObjects;
        protected List<object> addedObjects;
        protected List<object> removedObjects;
        
        /// <summary>
        /// Count of objects appended since the last reset; the last newObjectCount entries of
        /// _activeStorage form the current batch. backupData, swapList and storeObjects reset it.
        /// </summary>
        protected int newObjectCount;

        internal abstract bool IsStorageEmpty();
        internal abstract bool HasBackupData();
        internal abstract void ApplyState(State state);

        /// <summary>
        /// ReleaseStorage clears these lists together with the three storage lists, then empties
        /// this list.
        /// </summary>
        protected List<IList> removeList = new List<IList>();

        internal Action(ChangeRecord activeChange, Modifier modifier = Modifier.None)
        {
            if (activeChange == null)
                throw new ArgumentNullException();
            
            IsActive = false;
            ActiveRecord = activeChange;
            ActiveManager = activeChange.Manager;
            ActiveModifier = modifier;
            
            // Only creates the lists. Type is not set here, so defaultStorage and _activeStorage
            // stay null until a subclass assigns Type.
            InitializeStorage();
        }
        
        
        /// <summary>
        /// Get the Type of Action represented
        /// </summary>
        public ActionType Type
        {
            get { return _type; }
            
            protected set
            {
                // Keeps references to the lists, so Type must be assigned after InitializeStorage;
                // a list replaced later is not picked up. Assigning Type also sends the active
                // storage back to the default list.
                switch (value) {
                    case ActionType.Add:
                        defaultStorage = addedObjects;
                        break;
                    case ActionType.Remove:
                        defaultStorage = removedObjects;
                        break;
                    default:
                        defaultStorage = changedObjects;
                        break;
                }
                
                _activeStorage = defaultStorage;
                
                _type = value;
            }
        }

        /// <summary>
        /// Get this action's associated Modifier
        /// </summary>
        public Modifier ActiveModifier
        {
            get { return _modifier; }
            
            protected set
            {
                _modifier = value;
            }
        }
        
        /// <summary>
        /// Gets a value describing whether this action is active
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            
            protected set
            {
                _isActive = value;
            }
        }
        
        protected virtual bool usesActiveStorage
        {
            get { return true; }
        }

        protected bool initializeStorage
        {
            // True when the active list is missing or holds only the current batch, e.g. 3 entries
            // with newObjectCount 3.
            get { return usesActiveStorage && (_activeStorage == null || _activeStorage.Count == newObjectCount); }
        }

        protected int storageIndex
        {
            // Index where the current batch starts, e.g. 5 entries with newObjectCount 2 gives 3.
            // It is -1 when storage is unused or unset.
            get { return (!usesActiveStorage || _activeStorage == null ? -1 : _activeStorage.Count - newObjectCount); }
        }

        protected bool hasNewData
        {
            get {
                // True when the batch has between 1 and Count entries.
                return newObjectCount > 0 && newObjectCount <= _activeStorage.Count;
            }
        }
        
        protected bool allowBackup
        {
            // A subclass without active storage can always back up. Otherwise the backup needs new
            // data in the default list, so objects stored into a swapped-in list do not activate
            // the action.
            get { return !usesActiveStorage || hasNewData && _activeStorage == defaultStorage; }
        }
        
        protected virtual bool allowListSwapping
        {
            get { return false; }
        }

        internal virtual void InitializeStorage()
        {
            changedObjects = new List<object>();
            addedObjects = new List<object>();
            removedObjects = new List<object>();
        }

        #region Store Action objects for save state

        /// <summary>
        /// Appends to the chosen list without clearing it; objects already present are skipped.
        /// </summary>
        internal virtual void StoreAndBackupList<T>(List<T> objects,  Modifier modifier)
        {
            swapList(modifier);
            
            storeObjects(objects);
            
            backupData(true);
        }

        internal virtual void StoreAndBackupObject(object obj, Modifier modifier)
        {
            swapList(modifier);

            storeObject(obj);
                
            backupData(true);
        }

        /// <summary>
        /// Unlike the Store variants, the chosen list is cleared before the new objects go in.
        /// </summary>
        internal virtual void ReplaceAndBackupList<T>(List<T> objects, Modifier modifier)
        {
            swapList(modifier);

            replaceObjects(objects);
            backupData();
        }

        internal virtual void ReplaceAndBackupObject(Object obj, Modifier modifier)
        {
            swapList(modifier);
            
            replaceObjects(obj);

            backupData();
        }

        internal virtual void SnapshotNewCount()
        {
            // Treats the whole active list as new data. backupData(false) keeps the currently
            // chosen list instead of reverting to the default.
            newObjectCount = _activeStorage.Count;
            
            backupData(false);
        }

        protected void backupData(bool defaultActive = true)
        {
            if (allowBackup) {
                IsActive = true;
                
                IsStorageEmpty();
            }
            
            // Reset whether or not the backup was allowed.
            newObjectCount = 0;
            
            if (defaultActive)
                _activeStorage = defaultStorage;
        }
        
        #endregion
        
        internal virtual void ReleaseStorage()
        {
            IsActive = false;
            
            // A subclass with usesActiveStorage false only gets the lists it placed in removeList
            // cleared.
            if (usesActiveStorage) {
                removeList.Add(addedObjects);
                removeList.Add(removedObjects);
                removeList.Add(changedObjects);
            }

            ListHelper.ClearAll(removeList);

            removeList.Clear();
        }

        protected virtual void storeObject(object obj)
        {
            // Duplicates are ignored and do not change newObjectCount.
            if (_activeStorage.Contains(obj))
                return;
            
            //Duplicating edits for different actions
            if (Type != ActionType.Add) {
                // Checks the object against this record's Add action, if it has one.
                var t = ActiveRecord.FindAction(ActionType.Add);
                
                if (t != null) {
                    if (Type == ActionType.Remove) {
                        // Removing an object that the Add action still holds takes it out of that
                        // action's active list and records nothing, so an add followed by a remove
                        // in one record cancels out.
                        if (t._activeStorage.Remove(obj))
                            return;
                    } else {
                        // Other action types skip objects already recorded as added.
                        if (t.ContainsInStorage(obj))
                            return;
                    }
                }
            }
            
            newObjectCount++;
            _activeStorage.Add(obj);
        }
        
        protected virtual void storeObjects<T>(List<T> objects)
        {
            // A null list does nothing and leaves newObjectCount as it was.
            if (objects == null)
                return;
                
            // Reset so the count reflects only the objects this call appends.
            newObjectCount = 0;
            
            foreach (var obj in objects)
                storeObject(obj);
        }

        protected virtual void replaceObjects(object obj)
        {
            _activeStorage.Clear();
            storeObject(obj);
        }

        protected virtual void replaceObjects<T>(List<T> objects)
        {
            _activeStorage.Clear();
            storeObjects(objects);
        }
        
        internal bool ContainsInStorage(object obj)
        {
            if (!usesActiveStorage || _activeStorage == null)
                return false;
            
            return _activeStorage.Contains(obj);
        }
        
        internal bool HasModifier(Modifier mod)
        {
            // None matches only an exact None; any other value matches if it shares a flag, e.g.
            // ActiveModifier UseAddStorage|UseRemoveStorage matches UseRemoveStorage.
            if (mod == Modifier.None)
                return ActiveModifier == Modifier.None;
            else
                return (ActiveModifier & mod) > 0;
        }


        
        /// <summary>
        /// Undo the action associated with this object
        /// </summary>
        internal void ActivateChanges()
        {
            ApplyState(State.Undo);
        }
        
        /// <summary>
        /// Redo the action associated with this object
        /// </summary>
        internal void DeactivateChanges()
        {
            ApplyState(State.Redo);
        }

        private void swapList(Modifier mod)
        {
            if (!allowListSwapping)
                return;
            
            // UseAddStorage wins when both storage flags are set; with neither flag, the default
            // list is restored.
            if ((mod & Modifier.UseAddStorage) > 0) {
                _activeStorage = addedObjects;
            } else if ((mod & Modifier.UseRemoveStorage) > 0) {
                _activeStorage = removedObjects;
            } else {
                _activeStorage = defaultStorage;
            }
            
            // Starts a fresh batch count for the list just chosen.
            newObjectCount = 0;
        }

        protected class NotEnoughObjectsException : Exception
        {
            internal NotEnoughObjectsException(string message = "Not enough objects to initiate backup data")
                : base(message) {
            }
        }
    }
}
