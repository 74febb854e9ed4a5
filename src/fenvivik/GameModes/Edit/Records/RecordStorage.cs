/*
 * Keeps the editor's undo and redo history. ChangeManager holds an ordered list of ChangeState
 * entries and an index into it. BeginChange opens or reuses a state and selects one ChangeRecord
 * per change type, the Record methods feed values into that record's current Action, and
 * CommitChange closes the state, dropping it when nothing stayed recorded and trimming the list to
 * 100 states. Undo and Redo move the index and replay whole states through each record's UndoAll
 * or RedoAll, with a flag set so that calls made during replay are not recorded. Each ChangeRecord
 * pairs its actions with undo and redo stacks of ActionHistoryEntry delegates, and EventAction
 * adds storage for storyboard transformations.
 */
using fenvivik.GameModes.Edit.Records;
using fenvivik_common.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace fenvivik.GameModes.Edit.Records
{
    public class ChangeManager
    {
        internal EditorMode2 Editor;
        
        /// <summary>
        /// Ordered history of states; _currentStateIndex points at the one most recently opened,
        /// undone or redone, and Undo and Redo use HasCompletedRecords to tell whether that state
        /// is currently done or undone.
        /// </summary>
        private List<ChangeState> _states;
        /// <summary>
        /// States cut from the redo end of _states when a new state opens; they are put back if
        /// that state is discarded, and they are dropped once it is committed with records.
        /// </summary>
        private Stack<ChangeManager.ChangeState> _undoStates;
        private ChangeManager.ChangeState _currentState;

        /// <summary>
        /// -1 while the history is empty.
        /// </summary>
        private int _currentStateIndex = -1;

        /// <summary>
        /// Record of the current state that the Record methods write into; null before a record is
        /// selected, after a discard or a new state, or when its change type is blocked.
        /// </summary>
        private ChangeRecord changesNow;
        
        internal HitObjectManager ComposeStore;
        internal Overlay DesignStore;

        /// <summary>
        /// Raised by SetUndoAllowed and SetRedoAllowed only when the flag actually changes.
        /// </summary>
        public BoolDelegate OnUndoAllowChanged;
        public BoolDelegate OnRedoAllowChanged;

        private bool _undoAllowed;
        private bool _redoAllowed;
        /// <summary>
        /// Value stateOpen had when the current state was opened; DiscardCurrentState clears
        /// stateOpen only when this is false.
        /// </summary>
        private bool _forceAllowAddNewState;
        internal bool stateOpen;

        /// <summary>
        /// Indexed by (int)ChangeType and stored inverted: true means the type is blocked, so
        /// AddRecord returns null for it and ChangeState.ApplyAll skips its records.
        /// </summary>
        private bool[] _avaliableRecords;

        /// <summary>
        /// Cached copy of the selected record's buffer flag (HasAccessToSave), pushed into
        /// whichever record RecordActionOf records into, so the setting carries over when another
        /// record is selected.
        /// </summary>
        private bool _modifierButtonsPressed;
        /// <summary>
        /// When true, CommitChange returns without closing the state; Undo and Redo reset it when
        /// they commit an open change.
        /// </summary>
        internal bool suppressed;
        /// <summary>
        /// When false, CommitChange does nothing either; Undo and Redo set it back to true before
        /// committing.
        /// </summary>
        internal bool commitAllowed = true;
        /// <summary>
        /// When true, BeginChange, RecordActionOf, OpenState and CanRecord all stop, so edits go
        /// unrecorded.
        /// </summary>
        internal bool ignoreChanges;
        /// <summary>
        /// Set by BeginChange and cleared when a state is committed, discarded or newly created;
        /// RecordActionOf records nothing unless it is set.
        /// </summary>
        private bool _dirtyState;
        /// <summary>
        /// True while Undo or Redo replays a state, so changes the replayed actions make are not
        /// recorded as new history.
        /// </summary>
        private bool _changingState;

        internal ChangeManager(EditorMode2 c)
        {
            _states = new List<ChangeState>();
            _undoStates = new Stack<ChangeState>();
            
            Editor = c;
            // Takes the tracker and canvas from the editor; with a null editor both stay null.
            BindEditorLayers();

            // All false, so every change type may be recorded until SetRecordEnabled blocks one.
            _avaliableRecords = new bool[5];
        }

        internal static bool defaultEnabled = true;
        
        internal bool IsUndoAllowed()
        {
            return _undoAllowed;
        }

        /// <summary>
        /// Does nothing when the value is unchanged, so listeners only hear real transitions.
        /// </summary>
        private void SetUndoAllowed(bool allowed)
        {
            if (allowed == _undoAllowed)
            {
                return;
            }
            _undoAllowed = allowed;
            if (OnUndoAllowChanged != null)
            {
                OnUndoAllowChanged(allowed);
            }
        }

        internal bool IsRedoAllowed()
        {
            return _redoAllowed;
        }

        /// <summary>
        /// Same change-only notification as SetUndoAllowed.
        /// </summary>
        private void SetRedoAllowed(bool allowed)
        {
            if (allowed == _redoAllowed)
            {
                return;
            }
            _redoAllowed = allowed;
            if (OnRedoAllowChanged != null)
            {
                OnRedoAllowChanged(allowed);
            }
        }

        private bool CanRecord()
        {
            // Recording needs a selected record whose IsRecording flag is on, with changes not
            // ignored and no undo or redo replay running; StateDirty is not checked here.
            return changesNow != null && changesNow.IsRecording && !ignoreChanges && !StateChangeInProgress;
        }

        internal bool IsBufferLocked()
        {
            // With a selected record the cached flag is refreshed from it first; without one the
            // last cached value is returned.
            if (changesNow != null)
            {
                this._modifierButtonsPressed = changesNow.HasAccessToSave();
            }
            return this._modifierButtonsPressed;
        }

        internal void SetBufferLocked(bool value)
        {
            // Pushing the value also resets the record's LockBuffer, and a false value empties its
            // buffered action types.
            this._modifierButtonsPressed = value;
            if (changesNow != null)
            {
                changesNow.SetBufferEnabled(this._modifierButtonsPressed);
            }
        }

        /// <summary>
        /// Returns if there is not completed state change
        /// </summary>
        public bool StateDirty
        {

            get { return _dirtyState; }

        }

        /// <summary>
        /// Marks the current state as dirty or clean
        /// </summary>
        /// <param name="value">Value that indicates, if state is dirty or not</param>
        private void SetStateDirty(bool value)
        {
            _dirtyState = value;
        }

        /// <summary>
        /// Returns if the state is actually changing
        /// </summary>
        public bool StateChangeInProgress
        {

            get { return _changingState; }

        }

        /// <summary>
        /// Marks whether a state is being undone or redone
        /// </summary>
        /// <param name="value">Value that indicates, if a state change is in progress</param>
        private void SetStateChangeInProgress(bool value)
        {
            _changingState = value;
        }

        internal ChangeType GetCurrentStoreType()
        {

            if (changesNow != null)
            {
                return changesNow.StoreType;
            }
            return ChangeType.None;
        }

        internal ActionType GetCurrentActionType()
        {
            if (changesNow != null)
            {
                return changesNow.GetCurrentType();
            }
            return ActionType.None;
        }

        internal void SetCurrentActionType(ActionType actionType)
        {
            if (changesNow != null)
            {
                // Ignored when the record has no action of that type yet.
                changesNow.SelectAction(actionType);
            }
        }

        internal void BindEditorLayers() 
        {
            if (Editor == null)
            {
                return;
            }

            ComposeStore = Editor.Tracker;
            DesignStore = Editor.Canvas;
        }

        /// <summary>
        /// Set the needs of the type to save or not to save the changes.
        /// </summary>
        /// <param name="value">if false it means that changing of ChangeType will be not avaliable for storing</param>
        internal void SetRecordEnabled(ChangeType changeType, bool value)
        {

            if (changeType == ChangeType.None)
            {
                return;
            }

            // Stored inverted: SetRecordEnabled(type, false) writes true, which makes AddRecord
            // refuse new records of that type and ApplyAll skip existing ones.
            this._avaliableRecords[(int)changeType] = !value;

        }

        /// <summary>
        /// Set the needs of the all records to save or to not
        /// </summary>
        /// <param name="value">If it's false - it means that changing of the ChangeType will be not avaliable for storing</param>
        internal void SetAllRecordsEnabled(bool value)
        {

            // Covers the five slots created in the constructor, each stored inverted as in
            // SetRecordEnabled.
            for (int i = 0; i < 5; i++)
            {
                _avaliableRecords[i] = !value;
            }

        }

        internal void SetRecordActive(ChangeType changeType, bool value)
        {
            // Needs an open state, and never creates a record; it only flags an existing one.
            if (_currentState == null)
            {
                return;
            }

            // Uses the selected record when its type matches, otherwise searches the current
            // state; a record with IsRecording false is skipped by CanRecord and RecordActionOf.
            ChangeRecord record = changesNow;
            if (record == null || record.StoreType != changeType) 
            {
                record = _currentState.FindRecord(changeType);
            }

            if (record == null)
            {
                return;
            }

            record.IsRecording = value;
        }

        
        internal bool HasChanges(ChangeType changeType)
        {
            if (_currentState == null)
            {
                return false;
            }

            // HasUndoEntries counts both stacks, so a record whose actions were all undone still
            // counts as changed.
            ChangeRecord record = _currentState.FindRecord(changeType);

            return record != null && record.HasUndoEntries();
        }

        private void SelectRecord(ChangeType changeType)
        {
            // A state holds at most one record per type, because a record is only added after
            // FindRecord found none.
            if (changeType == ChangeType.None || _currentState == null) 
            {
                return;
            }

            this.changesNow = _currentState.FindRecord(changeType);
            if (this.changesNow == null)
            {
                // A new record has no actions, so there is nothing to select; a blocked type
                // leaves changesNow null.
                this.changesNow = _currentState.AddRecord(changeType);
                return;
            }

            // Reselects the newest action so that further values go to it; without actions
            // LastActionType is None and SelectAction leaves currentAction unchanged.
            changesNow.SelectAction(changesNow.LastActionType());
        }
        
        /// <summary>
        /// Saving the Action
        /// </summary>
        internal void RecordAction(ActionType actionType, Modifier curModifier)
        {
            // Uses the selected record's type, so with no record selected the type is None and
            // nothing is recorded.
            RecordActionOf(this.GetCurrentStoreType(), actionType, curModifier);
        }

        internal void RecordActionOf(ChangeType changeType, ActionType actionType, Modifier curModifier)
        {
            if (ignoreChanges || StateChangeInProgress)
            {
                return;
            }

            // BeginChange must run first, because only it sets StateDirty.
            if (!StateDirty || changeType == ChangeType.None)
            {
                return;
            }

            // Switching type finds or creates the record for that type in the current state.
            if (this.changesNow == null || changesNow.StoreType != changeType)
            {
                this.SelectRecord(changeType);
            }

            // changesNow is null here when the type is blocked, and nothing is recorded then.
            if (this.changesNow != null && this.changesNow.IsRecording)
            {
                // Pushes the manager's buffer setting into the record before recording and reads
                // it back afterwards, because RecordAction turns buffering off once a buffered
                // value has been applied.
                if (changesNow.HasAccessToSave() != this._modifierButtonsPressed)
                {
                    changesNow.SetBufferEnabled(this._modifierButtonsPressed);
                }
                changesNow.RecordAction(actionType, curModifier);
                this._modifierButtonsPressed = changesNow.HasAccessToSave();
            }
        }

        internal void RecordActionState(ChangeType changeType, ActionType actionType, bool? needToStore)
        {
            RecordActionWithState(changeType, actionType, Modifier.None, needToStore);
        }

        internal void RecordActionWithState(ChangeType changeType, ActionType actionType, Modifier curModifier, bool? needToStore)
        {
            // BeginChange opens a state and selects the record for changeType, so RecordAction
            // then records under that type; while changes are ignored or a replay runs, both calls
            // do nothing.
            BeginChange(changeType, needToStore);
            RecordAction(actionType, curModifier);
        }

        internal void RecordListAction<T>(ChangeType changeType, ActionType actionType, List<T> value)
        {
            // default(bool?) leaves the buffer setting unchanged; the list is then stored as new
            // data, not as a replacement, because modifiedChanged is false.
            RecordActionState(changeType, actionType, default(bool?));
            RecordListFlag<T>(value, false);
        }

        internal void RecordObjectAction(ChangeType changeType, ActionType actionType, object value)
        {
            RecordActionState(changeType, actionType, default(bool?));
            RecordObjectFlag(value, false);
        }

        internal void BeginChange(ChangeType changeType, bool? needToStore)
        {
            if (ignoreChanges || StateChangeInProgress)
            {
                return;
            }

            // Opens a new state only when there is none yet or the current one already holds
            // stored data; otherwise the current state is reused.
            OpenState();
            // Continuing a change of the same type keeps the selected record and the buffer
            // setting as they are.
            if (changeType == GetCurrentStoreType() && StateDirty)
            {
                return;
            }

            // Set after OpenState, because constructing a new ChangeState clears the dirty flag.
            SetStateDirty(true);
            if (needToStore.HasValue)
            {
                SetBufferLocked(needToStore.Value);
            }
            this.SelectRecord(changeType);
        }

        /// <summary>
        /// Closes the open state
        /// </summary>
        /// <param name="discard">If it's true the state is dropped, else it is kept when something was recorded</param>
        /// <param name="revert">If it's true the recorded changes are undone before the state is dropped</param>
        internal void CommitChange(bool discard, bool revert)
        {
            // Needs a dirty, existing state, and commits that are neither blocked nor suppressed.
            if (!commitAllowed || suppressed || !StateDirty || this._currentState == null)
            {
                return;
            }

            suppressed = false;
            // Cleared before the work below, so the Undo called for a revert sees no dirty state
            // and does not commit again.
            SetStateDirty(false);
            try
            {
                if (discard)
                {
                    if (revert)
                    {
                        // CommitRecords drops actions that are still pending or hold no backup
                        // data, along with records left empty; only what remains is undone before
                        // the state is removed.
                        _currentState.CommitRecords();
                        if (_currentState.HasRecords())
                        {
                            Undo();
                        }
                    }
                    // Dropping the state also puts back any redo states that were cut off when it
                    // opened.
                    DiscardCurrentState();
                }
                else
                {
                    this._currentState.CommitRecords();
                    if (!_currentState.HasRecords())
                    {
                        // Empty states are not kept in history.
                        DiscardCurrentState();
                    }
                    else
                    {
                        // A kept state makes the redo states saved by BackupRedoStates
                        // unrecoverable.
                        _undoStates.Clear();
                    }
                }

                // Oldest states are removed first and the index moves down with them; for example,
                // with 102 states and index 101, two states are removed and the index becomes 99.
                if (this._states.Count > 100)
                {
                    while (this._states.Count > 100)
                    {
                        this._states.RemoveAt(0);
                        this._currentStateIndex--;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported, and the dirty flag stays cleared.
                StatsUploader.ReportError(new ExceptionFeedback(e)
                {
                    Feedback = StringTable.Lookup(1402523893)
                }, StringTable.Lookup(1402495593));
            }
        }

        internal void RecordListObjects<T>(List<T> value)
        {
            if (!CanRecord())
            {
                return;
            }
            // Feeds the list to every action of the record that is still pending, with buffering
            // switched off.
            changesNow.ApplyAllList<T>(value);
        }

        internal void RecordObject(object value)
        {
            if (!CanRecord())
            {
                return;
            }
            // Same as RecordListObjects, for a single object.
            changesNow.ApplyAllObjects(value);
        }

        /// <summary>
        /// Setting data for saving in action
        /// </summary>
        /// <param name="value">new value of obj</param>
        internal void RecordObjectFlag(object value, bool modifiedChanged)
        {
            RecordObjectModifier(value, Modifier.None, modifiedChanged);
        }

        /// <summary>
        /// Setting data for saving in action
        /// </summary>
        /// <param name="value">New value of list</param>
        internal void RecordListFlag<T>(List<T> value, bool modifiedChanged)
        {
            RecordListModifier<T>(value, Modifier.None, modifiedChanged);
        }

        /// <summary>
        /// Setting data for saving in action
        /// </summary>
        /// <param name="value">New value of obj</param>
        /// <param name="modifier">Modifier of value</param>
        /// <param name="modifiedChanged">If modified there only 1 change</param>
        internal void RecordObjectModifier(object value, Modifier modifier, bool modifiedChanged)
        {
            if (!CanRecord())
            {
                return;
            }
            // modifiedChanged replaces the current action's data instead of adding to it;
            // otherwise the value is stored, into every buffered action when buffering is on.
            if (modifiedChanged)
            {
                changesNow.UpdateObjectAction(value, modifier);
                return;
            }
            changesNow.ApplyObjectAction(value, modifier);
        }

        /// <summary>
        /// Setting data for saving in action
        /// </summary>
        /// <param name="value">New value of list</param>
        /// <param name="modifier">Modifier of value</param>
        internal void RecordListModifier<T>(List<T> value, Modifier modifier, bool modifiedChanged)
        {
            if (!CanRecord())
            {
                return;
            }
            // As in RecordObjectModifier: replace when modifiedChanged, otherwise store into the
            // current action or into all buffered actions.
            if (modifiedChanged)
            {
                changesNow.UpdateListAction<T>(value, modifier);
                return;
            }
            changesNow.ApplyListAction<T>(value, modifier);
        }

        internal void RecordFinalize()
        {
            if (!CanRecord())
            {
                return;
            }
            // Snapshots the current action's object count and clears its pending mark once it is
            // active.
            this.changesNow.FinishAction();
        }

        internal void RecordHitObjectPosition(SliderObject sender, int changesCode, Vector2 oldValue)
        {
            // Only a HitObject record accepts point changes; the cast below relies on CreateRecord
            // building a HitObjectRecord for that type.
            if (!CanRecord() || this.GetCurrentStoreType() != ChangeType.HitObject)
            {
                return;
            }
            if (sender == null) 
            {
                return;
            }
            HitObjectRecord hitObjectRecord = (HitObjectRecord) this.changesNow;
            HitObjectRecord.ObjectPoint ch = new HitObjectRecord.ObjectPoint(sender, changesCode, oldValue);
            hitObjectRecord.ApplyPointChange(ch, true);
        }

        internal void RecordHitObject(SliderObject sender, int changesCode)
        {
            if (!CanRecord() || this.GetCurrentStoreType() != ChangeType.HitObject)
            {
                return;
            }
            if (sender == null)
            {
                return;
            }
            HitObjectRecord hitObjectRecord = (HitObjectRecord)this.changesNow;
            HitObjectRecord.ObjectPoint ch = new HitObjectRecord.ObjectPoint(sender, changesCode);
            hitObjectRecord.ApplyPointChange(ch, true);
        }

        internal void RecordHitObjectValue(CurveType obj)
        {
            // Goes through ApplyObjectAction, so buffering applies just as it does for
            // RecordObjectModifier.
            if (!CanRecord() || this.GetCurrentStoreType() != ChangeType.HitObject)
            {
                return;
            }

            HitObjectRecord hitObjectRecord = (HitObjectRecord)this.changesNow;
            hitObjectRecord.ApplyObjectAction(obj, Modifier.None);
        }

        private void OpenState()
        {
            // A state with a record but no stored data yet is reused rather than left empty in
            // history. For example, a record whose ActionTypes is [Move] and PendingActions is
            // [Move] has no stored data, so no new state opens.
            if (ignoreChanges || StateDirty || _currentState != null && !_currentState.HasPendingRecords())
            {
                return;
            }

            // Remembers whether a state was already flagged open, so discarding this one does not
            // clear the flag in that case.
            _forceAllowAddNewState = stateOpen;
            stateOpen = true;

            // States from the current index on have been undone; they are moved to _undoStates and
            // cut, so the new state follows directly after the done states.
            if (_redoAllowed && _currentStateIndex >= 0)
            {
                BackupRedoStates();
                _states.RemoveRange(_currentStateIndex, _states.Count - _currentStateIndex);
            }

            // The ChangeState constructor clears changesNow and the dirty flag.
            _currentState = new ChangeState(this);
            _currentStateIndex = _states.Count;
            _states.Add(_currentState);

            SetUndoAllowed(true);
            SetRedoAllowed(false);
        }

        private void DiscardCurrentState()
        {
            if (_currentState == null || _states.Count == 0)
            {
                return;
            }

            SetStateDirty(false);
            if (!_forceAllowAddNewState)
            {
                stateOpen = false;
            }

            // The removed state's position decides which neighbour becomes current.
            _currentStateIndex = _states.IndexOf(_currentState);
            _states.Remove(_currentState);
            _currentState = null;
            this.changesNow = null;

            if (_states.Count > 0)
            {
                // When the removed state was last, the new last state becomes current.
                if (_currentStateIndex >= _states.Count)
                {
                    _currentStateIndex = _states.Count - 1;
                }
            }
            else
            {
                _currentStateIndex = -1;
            }

            // Cuts states after the current index and appends the saved redo states. For example,
            // take [A,B,C] with C undone: a new state D replaces C, giving [A,B,D]; discarding D
            // leaves [A,B] with index 1, and C is appended again to give [A,B,C].
            RestoreRedoStates();

            if (_currentStateIndex >= 0)
            {
                _currentState = _states[_currentStateIndex];
                // A done state can be undone, and redo is possible if a later state exists; in the
                // example, B is done and C follows, so both are allowed.
                if (_currentState.HasCompletedRecords())
                {
                    SetUndoAllowed(true);
                    SetRedoAllowed(_currentStateIndex < _states.Count - 1);
                    return;
                }
                // An undone current state can be redone; undo needs an earlier state.
                SetUndoAllowed(_currentStateIndex > 0);
                SetRedoAllowed(true);
                return;
            }

            SetUndoAllowed(false);
            SetRedoAllowed(false);
        }

        private void BackupRedoStates()
        {
            if (_currentStateIndex < 0 || _states.Count == 0)
            {
                return;
            }

            _undoStates.Clear();
            // Pushes from the last state down to the current one, so popping restores the original
            // order; for example, [A,B,C,D] with index 2 pushes D then C and pops C then D.
            for (int i = _states.Count - 1; _currentStateIndex <= i; i--)
            {
                _undoStates.Push(_states[i]);
            }
        }

        private void RestoreRedoStates()
        {
            // Anything after the current index is dropped before the saved states are appended.
            int firstRemoved = _currentStateIndex + 1;
            if (firstRemoved < _states.Count)
            {
                _states.RemoveRange(firstRemoved, _states.Count - firstRemoved);
            }

            while (_undoStates.Count > 0)
            {
                _states.Add(_undoStates.Pop());
            }

            // When an empty list gets its saved states back, the first one becomes current.
            if (_states.Count > 0 && _currentStateIndex < 0)
            {
                _currentStateIndex = 0;
            }

            SetRedoAllowed(_currentStateIndex >= 0 && _currentStateIndex < _states.Count);
        }

        internal void ClearHistory()
        {
            // The index and current state are left as they are; with an empty list, Undo and Redo
            // return at their range check.
            _states.Clear();
            _undoStates.Clear();
            SetUndoAllowed(false);
            SetRedoAllowed(false);
        }

        /// <summary>
        /// Realizing undoing
        /// </summary>
        internal void Undo()
        {
            try
            {
                if (GameBase.Mode == FenvivikModes.Edit)
                {
                    if (Editor.EditMode == EditStage.Compose)
                    {
                        Editor.ModeLayer.RefreshSelection(false);
                        if (Editor.ModeLayer.HasSelection || Editor.ModeLayer.IsSelectingMultiple())
                        {
                            Editor.IsSnapping = true;
                            Editor.IsPlaying = true;
                        }
                    }
                    Editor.SetMusic(true);
                }

                // An open change is committed first, with its blocking flags reset, so it becomes
                // a state in history and is the one undone.
                if (this.StateDirty)
                {
                    this.suppressed = false;
                    this.commitAllowed = true;
                    this.CommitChange(false, false);
                }

                if (_currentStateIndex < 0 || _currentStateIndex >= _states.Count)
                {
                    return;
                }

                // An already undone state has an empty undo stack, so the previous state is undone
                // instead. For example, in [A,B] with both done and index 1, the first Undo undoes
                // B at index 1, and the second steps to 0 and undoes A.
                _currentState = _states[_currentStateIndex];
                if (!_currentState.HasCompletedRecords())
                {
                    if (_currentStateIndex - 1 < 0)
                    {
                        return;
                    }
                    _currentStateIndex--;

                    _currentState = _states[_currentStateIndex];
                }
                // While set, BeginChange, RecordActionOf and CanRecord ignore the changes the
                // replayed actions make.
                this.SetStateChangeInProgress(true);

                _currentState?.ApplyAll(true);

                // Undo stays available only if an earlier state exists.
                SetUndoAllowed(_currentStateIndex > 0);
                SetRedoAllowed(true);
            }
            catch (Exception e)
            {
                StatsUploader.ReportError(new ExceptionFeedback(e)
                {
                    Feedback = StringTable.Lookup(1402523893)
                }, StringTable.Lookup(1402495593));
            }
            // Cleared outside the try, so a failed replay does not leave recording blocked.
            this.SetStateChangeInProgress(false);
        }

        /// <summary>
        /// Realizing redoing
        /// </summary>
        internal void Redo()
        {
            if(_currentStateIndex < 0 || _currentStateIndex >= _states.Count) 
                return;

            if (GameBase.Mode == FenvivikModes.Edit)
            {
                Editor.DoAutosave(true);
            }

            // As in Undo, an open change is committed first; if it is kept, it is the last state
            // and the redo below finds nothing after it.
            if (this.StateDirty)
            {
                this.suppressed = false;
                this.commitAllowed = true;
                this.CommitChange(false, false);
            }

            // Mirror of Undo: an undone current state is redone in place, and a done one moves the
            // index forward. For example, [A,B] with both undone and index 0 redoes A, then B on
            // the next call, and a third call returns.
            _currentState = _states[_currentStateIndex];
            
            if (_currentState.HasCompletedRecords())
            {
                if (_currentStateIndex + 1 >= _states.Count)
                {
                    return;
                }
                _currentStateIndex++;

                _currentState = _states[_currentStateIndex];
            }

            SetStateChangeInProgress(true);
            _currentState?.ApplyAll(false);
            
            SetUndoAllowed(true);
            SetRedoAllowed(_currentStateIndex < _states.Count - 1);

            SetStateChangeInProgress(false);
        }

        /// <summary>
        /// One undoable step: the records of the different change types changed together, replayed
        /// as a unit by Undo and Redo.
        /// </summary>
        protected class ChangeState
        {
            internal ChangeManager Manager;
            private List<ChangeRecord> _Changes;

            internal ChangeState(ChangeManager c)
            {
                // Creating a state resets the manager's selected record and dirty flag, so
                // BeginChange sets the flag again afterwards.
                Manager = c;
                Manager.changesNow = null;
                Manager.SetStateDirty(false);
                _Changes = new List<ChangeRecord>();
            }

            internal ChangeRecord AddRecord(ChangeType type)
            {
                // Blocked types yield null and add no record.
                if (Manager._avaliableRecords[(int)type]) 
                {
                    return null;
                }
                _Changes.Add(ChangeRecord.CreateRecord(type, Manager));
                return _Changes[RecordCount() - 1];       

            }

            internal void RemoveRecord(ChangeType changeType)
            {
                // Removes the first record of that type; SelectRecord keeps at most one per type.
                this._Changes.Remove(FindRecord(changeType));
            }

            internal bool HasRecordOf(ChangeType changeType)
            {
                return this._Changes.Find(record => record.StoreType == changeType) != null;
            }

            internal int IndexOfRecord(ChangeType changeType)
            {
                return this._Changes.FindIndex(record => record.StoreType == changeType);
            }

            internal ChangeRecord FindRecord(ChangeType changeType)
            {
                return this._Changes.Find(record => record.StoreType == changeType);
            }

            internal ChangeRecord GetRecordAt(int index)
            {
                // An index past the end returns null, which is how CommitRecords stops.
                if (_Changes.Count <= index)
                {
                    return null;
                }
                return this._Changes[index];
            }

            internal bool HasRecords()
            {
                return this._Changes.Count > 0;
            }

            internal bool HasPendingRecords()
            {
                // True when some record has an action that is no longer pending; for example,
                // ActionTypes [Move, Rotate] with PendingActions [Rotate] gives 2 != 1.
                return this._Changes.Find(record => record.HasPendingActions()) != null;
            }

            internal bool HasCompletedRecords()
            {
                // UndoAll empties a record's undo stack and RedoAll refills it, so this tells a
                // done state from an undone one.
                return this._Changes.Find(record => record.CountStack(true) > 0) != null;
            }

            internal int RecordCount()
            {
                return this._Changes.Count;
            }

            internal bool ContainsRecord(ChangeRecord changeRecord)
            {
                return this._Changes.Contains(changeRecord);
            }

            /// <summary>
            /// Checking if some change with such type contain actionType
            /// </summary>
            /// <param name="changeType">Type of the changes</param>
            /// <param name="actionType">Type of the action</param>
            internal bool HasRecordAction(ChangeType changeType, ActionType actionType)
            {
                ChangeRecord record = this.FindRecord(changeType);
                return record != null && record.ContainsAction(actionType);
            }

            internal void ApplyAll(bool undo)
            {
                VoidDelegate state;
                foreach (ChangeRecord aohere in _Changes)
                {

                    // Records of blocked types are not replayed.
                    if (Manager._avaliableRecords[(int)aohere.StoreType]) 
                    {
                        continue;
                    }
                    if (undo)
                    {
                        state = new VoidDelegate(aohere.UndoAll);
                    }
                    else
                    {
                        state = new VoidDelegate(aohere.RedoAll);
                    }
                    // Each record replays in its own try, so one failing record does not stop the
                    // rest; records run in insertion order in both directions.
                    try 
                    {
                        state();
                    }
                    catch (Exception e)
                    {
                        StatsUploader.ReportError(new ExceptionFeedback(e)
                        {
                            Feedback = StringTable.Lookup(1402523893)
                        }, StringTable.Lookup(1402495593));
                    }
                }
            }
            
            internal int CommitRecords()
            {
                int index = 0;
                int removed = 0;
                // The index only advances when a record is kept, because removing one shifts the
                // next into the same slot. For example, [empty HitObject, Timing with entries]
                // removes the first, finds Timing at 0, keeps it, and returns 1.
                ChangeRecord record = GetRecordAt(index);

                while (record != null)
                {
                    // Removes actions that are still pending or lack backup data before checking
                    // what is left.
                    record.UndoPendingActions();
                    if (!record.HasUndoEntries())
                    {
                        removed++;
                        RemoveRecord(record.StoreType);
                    }
                    else
                    {
                        index++;
                    }

                    record = GetRecordAt(index);
                }
                return removed;
            }
        }
    }

    public abstract partial class ChangeRecord
    {
        internal ChangeManager Manager;
        /// <summary>
        /// Actions in creation order; UndoAction removes a type from ActionTypes but leaves the
        /// action in this list.
        /// </summary>
        internal List<Action> Actions;


        /// <summary>
        /// Target of ApplyObjectAction, ApplyListAction, the Update methods and FinishAction.
        /// </summary>
        protected Action currentAction;

        private ChangeType changeType;

        /// <summary>
        /// Buffer flag, read through HasAccessToSave; when set, applied values go to every type in
        /// BufferedActionTypes.
        /// </summary>
        private bool _Main;

        /// <summary>
        /// Set once a buffered value has been applied; the next RecordAction of a type not yet
        /// buffered then turns buffering off.
        /// </summary>
        protected bool LockBuffer;
        /// <summary>
        /// Types in creation order; UndoAction treats position i as the i-th history entry, counted
        /// from the bottom of the undo stack and then on from the top of the redo stack.
        /// </summary>
        internal List<ActionType> ActionTypes;
        internal List<ActionType> ActionTypeLog;
        /// <summary>
        /// Types whose action has not yet received data; a type leaves this list once its action
        /// becomes active, when ApplyAllObjects or ApplyAllList processes it, or when UndoAction
        /// removes it.
        /// </summary>
        internal List<ActionType> PendingActions;
        internal List<ActionType> BufferedActionTypes;

        private Stack<ChangeRecord.ActionHistoryEntry> _undoOperations;
        private Stack<ChangeRecord.ActionHistoryEntry> _redoOperations;

        /// <summary>
        /// Factory for the subclass's action objects; RecordAction calls it for types not yet in
        /// ActionTypes.
        /// </summary>
        internal abstract Action CreateAction(ActionType actionType, Modifier curModifier);

        /// <summary>
        /// When false, CanRecord and RecordActionOf on the manager skip this record.
        /// </summary>
        internal bool IsRecording = true;
        
        protected ChangeRecord()
        {

        }

        internal ActionType GetCurrentType()
        {
            if (currentAction != null)
            {
                return currentAction.Type;
            }
            return ActionType.None;
        }

        private Action GetLastAction()
        {
            if (Actions != null && Actions.Count > 0)
            {
                return Actions[Actions.Count - 1];
            }
            return null;
        }

        internal ActionType LastActionType()
        {
            if (GetLastAction() != null)
            {
                return GetLastAction().Type;
            }
            return ActionType.None;
        }

        public ChangeType StoreType
        {
            get { return changeType; }
            protected set { changeType = value; }
        }

        internal Modifier GetCurrentModifier()
        {
            if (currentAction != null) 
            {
                return currentAction.ActiveModifier;
            }
            return Modifier.None;
        }

        internal bool HasAccessToSave() 
        {
            return _Main;
        }
        
        internal void SetBufferEnabled(bool value)
        {
            // LockBuffer is reset on every call, and turning buffering off also empties
            // BufferedActionTypes.
            this._Main = value;
            this.LockBuffer = false;
            if (!_Main)
            {
                this.BufferedActionTypes.Clear();
            }
        }
        
        internal static ChangeRecord CreateRecord(ChangeType changeType, ChangeManager c)
        {
            switch (changeType)
            {
                case ChangeType.HitObject:
                    return new HitObjectRecord(c);
                case ChangeType.Timing:
                    return new TimingRecord(c);
                case ChangeType.Event:
                    return new EventRecord(c);
                case ChangeType.Bookmark:
                    return new BookmarkRecord(c);
                case ChangeType.PreviewPoint:
                    return new PreviewPointRecord(c);
                // None and any other type give null.
                default:
                    return null;
            }
        }

        protected void InitializeRecord(ChangeType type, ChangeManager manager)
        {
            // Subclass constructors call this; the lists stay null until then.
            this.StoreType = type;
            this.Manager = manager;
            Actions = new List<Action>();
            ActionTypes = new List<ActionType>();
            ActionTypeLog = new List<ActionType>();
            PendingActions = new List<ActionType>();
            BufferedActionTypes = new List<ActionType>();
            _undoOperations = new Stack<ChangeRecord.ActionHistoryEntry>();
            _redoOperations = new Stack<ChangeRecord.ActionHistoryEntry>();
            this.SetBufferEnabled(false);
        }
        
        internal void SelectAction(ActionType actionType)
        {
            // Unknown types leave currentAction unchanged.
            if (ContainsAction(actionType))
            {
                currentAction = FindAction(actionType);
            }
        }

        internal virtual void RecordAction(ActionType actionType, Modifier curModifier)
        {
            try
            {
                // Selects the existing action of this type, or clears currentAction when there is
                // none, so that a new action is created below.
                SetCurrentAction(actionType);
                if (this.currentAction == null)
                {
                    this.AddAction(CreateAction(actionType, curModifier));
                }
                // While buffering, each new type joins the buffer until a buffered value has been
                // applied, and after that the next new type switches buffering off. For example,
                // recording Move and then Rotate gives [Move, Rotate]; applying a value fills both
                // and sets LockBuffer; recording Scale then clears the buffer.
                if (HasAccessToSave() && !BufferedActionTypes.Contains(actionType))
                {
                    if (LockBuffer)
                    {
                        SetBufferEnabled(false);
                    }
                    else
                    {
                        BufferedActionTypes.Add(actionType);
                    }
                }
            }
            catch (Exception e)
            {
                NotificationHub.ShowMessage(StringTable.Lookup(1402523668),
                        Color.YellowGreen, 1000, null);
                StatsUploader.ReportError(new ExceptionFeedback(e)
                {
                    Feedback = StringTable.Lookup(1402523893)
                }, StringTable.Lookup(1402495593));
            }
        }

        private void AddAction(Action action)
        {
            if (action == null || action.Type == ActionType.None)
            {
                return;
            }
            this.ActionTypes.Add(action.Type);
            this.PendingActions.Add(action.Type);
            this.Actions.Add(action);
            // The history entry calls the action's ApplyState; adding a new action clears this
            // record's redo stack, so its undone actions can no longer be redone.
            _undoOperations.Push(new ChangeRecord.ActionHistoryEntry(new ChangeRecord.ActionDelegate(action.ApplyState)));
            _redoOperations.Clear();
            currentAction = action;
        }
        
        private void SetCurrentAction(ActionType actionType)
        {
            if (ContainsAction(actionType))
            {
                if (currentAction == null || currentAction.Type != actionType)
                {
                    currentAction = FindAction(actionType);
                }
                if (currentAction == null)
                {
                    // Thrown when ActionTypes lists the type but Actions holds no action of it;
                    // RecordAction catches it.
                    throw new NullReferenceException(StringTable.Lookup(1402524121));
                }
                return;
            }
            currentAction = null;
        }

        internal virtual void ApplyListAction<T>(List<T> value, Modifier curModifier)
        {
            // Buffered: the same list goes to every buffered type, and LockBuffer is set even when
            // the buffer is empty.
            if (HasAccessToSave())
            {
                foreach (ActionType actionType in BufferedActionTypes)
                {
                    SelectAction(actionType);
                    currentAction.StoreAndBackupList<T>(value, curModifier);
                    if (currentAction.IsActive)
                    {
                        PendingActions.Remove(currentAction.Type);
                    }
                }
                LockBuffer = true;
                return;
            }

            // Unbuffered: only the current action stores the value.
            if (currentAction != null)
            {
                currentAction.StoreAndBackupList<T>(value, curModifier);
                if (currentAction.IsActive)
                {
                    PendingActions.Remove(currentAction.Type);
                }
            }
        }

        internal virtual void ApplyObjectAction(object value, Modifier curModifier)
        {
            if (HasAccessToSave())
            {
                foreach (ActionType type in BufferedActionTypes)
                {
                    SelectAction(type);
                    currentAction.StoreAndBackupObject(value, curModifier);
                    if (currentAction.IsActive)
                    {
                        PendingActions.Remove(currentAction.Type);
                    }
                }
                LockBuffer = true;
                return;
            }
            if (currentAction != null)
            {
                currentAction.StoreAndBackupObject(value, curModifier);
                if (currentAction.IsActive)
                {
                    PendingActions.Remove(currentAction.Type);
                }
            }
            
        }

        internal void ApplyAllObjects(object value)
        {
            // Buffering is off, so ApplyObjectAction writes only to currentAction.
            SetBufferEnabled(false);
            while (PendingActions.Count > 0)
            {
                currentAction = FindAction(PendingActions[0]);
                this.ApplyObjectAction(value, Modifier.None);
                // Each pass removes the first pending type, inside ApplyObjectAction when the
                // action became active or here when it did not, so the loop ends.
                if (!currentAction.IsActive)
                {
                    PendingActions.Remove(currentAction.Type);
                }
            }
        }

        internal void ApplyAllList<T>(List<T> value)
        {
            SetBufferEnabled(false);
            while (PendingActions.Count > 0)
            {
                currentAction = FindAction(PendingActions[0]);
                this.ApplyListAction<T>(value, Modifier.None);
                if (!currentAction.IsActive)
                {
                    PendingActions.Remove(currentAction.Type);
                }
            }
        }

        internal virtual void UpdateListAction<T>(List<T> value, Modifier curModifier)
        {
            // Replaces the current action's data instead of adding to it, and ignores the buffer.
            if (this.currentAction == null)
            {
                return;
            }
            this.currentAction.ReplaceAndBackupList<T>(value, curModifier);
            if (this.currentAction.IsActive)
            {
                this.PendingActions.Remove(this.currentAction.Type);
            }
        }

        internal virtual void UpdateObjectAction(object value, Modifier curModifier)
        {
            if (this.currentAction == null)
            {
                return;
            }
            this.currentAction.ReplaceAndBackupObject(value, curModifier);
            if (this.currentAction.IsActive)
            {
                this.PendingActions.Remove(this.currentAction.Type);
            }
        }

        internal virtual void FinishAction()
        {
            if (this.currentAction == null)
            {
                return;
            }
            // Only the current action is finalized; its pending mark is cleared once it is active.
            this.currentAction.SnapshotNewCount();
            if (this.currentAction.IsActive)
            {
                this.PendingActions.Remove(this.currentAction.Type);
            }
        }

        internal Action FindAction(ActionType actionType)
        {
            return Actions.Find(action => action.Type == actionType);
        }
        
        internal bool HasPendingActions()
        {
            // True when at least one action has left PendingActions; a record without actions
            // gives false.
            return ActionTypes.Count > 0 && ActionTypes.Count != PendingActions.Count;
        }

        internal bool IsCurrentActive()
        {
            return currentAction != null && currentAction.IsActive;
        }

        internal bool HasModifier(Modifier modifier) 
        {
            // None matches only a modifier with no flags; other values match when any flag bit is
            // shared, so asking for Storyboard on Storyboard combined with another flag gives
            // true.
            if (modifier == Modifier.None)
            {
                return GetCurrentModifier() == Modifier.None;
            }
            return ((GetCurrentModifier() & modifier) > 0);
        }

        internal Action GetActionAt(int i)
        {
            if (i >= 0 && i < Actions.Count)
            {
                return Actions[i];
            }
            return null;
               
        }

        internal int IndexOfAction(ActionType actionType, bool lastChanged) 
        {
            if (lastChanged)
            {
                return ActionTypeLog.IndexOf(actionType);
            }
            return ActionTypes.IndexOf(actionType);
        }
       
        internal int CountStack(bool onUndo) 
        {
            if (!onUndo)
            {
                return _redoOperations.Count;
            }
            return _undoOperations.Count;
        }

        internal bool HasUndoEntries()
        {
            // Undone entries count too.
            return _undoOperations.Count > 0 || _redoOperations.Count > 0;
        }
        
        internal bool ContainsAction(ActionType actionType)
        {
            return ActionTypes.Contains(actionType);
        }

        internal void UndoAction()
        {
            if (currentAction == null) 
            {
                return;
            }
            int indexOfOperation;
            int count;
            Stack<ChangeRecord.ActionHistoryEntry> tempStack;
            Action changedAction = currentAction;
            try
            {
                // Removes the current action's type and its history entry; the Action object
                // itself stays in Actions and only its storage is released.
                PendingActions.Remove(changedAction.Type);
                indexOfOperation = -1;
                int indexOfLoggedType = this.IndexOfAction(changedAction.Type, true);
                // For the newest action, the entry comes from the top of the undo stack when that
                // stack holds one entry per type, and otherwise from the top of the redo stack.
                if (changedAction == GetLastAction())
                {

                    indexOfOperation = ActionTypes.Count - 1;


                    int countOfActions = ActionTypes.Count;
                    int countOfChanges = _undoOperations.Count;

                    if (countOfActions == countOfChanges)
                        _undoOperations.Pop();
                    else
                        _redoOperations.Pop();


                    ActionTypes.RemoveAt(indexOfOperation);
                    if (indexOfLoggedType >= 0)
                    {
                        ActionTypeLog.RemoveAt(indexOfLoggedType);
                    }
                }
                else
                {
                    // For other actions the entry is found by position. For example, with
                    // ActionTypes [Move, Rotate, Scale] and three undo entries, removing Rotate
                    // (index 1) moves Scale aside, pops Rotate's entry and pushes Scale back.
                    indexOfOperation = ActionTypes.IndexOf(changedAction.Type);
                    if (indexOfOperation >= 0)
                    {
                        ActionTypes.RemoveAt(indexOfOperation);
                        if (indexOfLoggedType >= 0)
                        {
                            ActionTypeLog.RemoveAt(indexOfLoggedType);
                        }

                        count = _undoOperations.Count;
                        tempStack = new Stack<ChangeRecord.ActionHistoryEntry>();

                        if (indexOfOperation < count)
                        {
                            indexOfOperation = indexOfOperation + 1;

                            while (_undoOperations.Count > indexOfOperation)
                            {
                                tempStack.Push(_undoOperations.Pop());
                            }
                            _undoOperations.Pop();

                            while (tempStack.Count > 0)
                            {
                                _undoOperations.Push(tempStack.Pop());
                            }
                        }
                        else
                        {
                            // Past the undo stack, the position continues from the top of the redo
                            // stack; with one undo entry, index 2 skips one redo entry and pops
                            // the next.
                            indexOfOperation -= count;
                            for (; indexOfOperation > 0; indexOfOperation--)
                            {
                                tempStack.Push(_redoOperations.Pop());
                            }

                            _redoOperations.Pop();
                            while (tempStack.Count > 0)
                                _redoOperations.Push(tempStack.Pop());
                        }
                    }
                    else
                    {
                        // A type missing from ActionTypes leaves everything as it is, its storage
                        // included.
                        return;
                    }
                }

                changedAction.ReleaseStorage();

            }
            catch (Exception e)
            {
                StatsUploader.ReportError(new ExceptionFeedback(e)
                {
                    Feedback = StringTable.Lookup(1402523893)
                }, StringTable.Lookup(1402495593));
            }
        }

        internal void UndoPendingActions()
        {
            // Walks Actions from the end; UndoAction never changes Actions, so the positions stay
            // valid during the walk.
            int index = ActionTypes.Count - 1;
            Action lastAction = GetLastAction();
            while (lastAction != null)
            {
                // Actions that are still pending or have no backup data are removed; the others
                // stay.
                if (PendingActions.Contains(lastAction.Type) || !lastAction.HasBackupData())
                {
                    this.currentAction = lastAction;
                    this.UndoAction();
                }
                index--;
                lastAction = GetActionAt(index);
            }
        }

        internal void UndoAll()
        {
            // Newest entries are undone first and pushed onto redo, leaving the undo stack empty;
            // RedoAll replays them oldest first.
            while (_undoOperations.Count > 0)
            {
                ChangeRecord.ActionHistoryEntry operation = _undoOperations.Pop();
                operation.Undo();
                this._redoOperations.Push(operation);
            }
        }

        internal void RedoAll()
        {
            while (_redoOperations.Count > 0)
            {

                ChangeRecord.ActionHistoryEntry operation = _redoOperations.Pop();
                operation.Redo();
                this._undoOperations.Push(operation);
            }
        }

        internal sealed partial class ActionHistoryEntry
        {
            /// <summary>
            /// Tracks whether the wrapped action is applied; it starts in Redo because the entry is
            /// created when the action is added.
            /// </summary>
            private State _State;

            private ActionDelegate _ActionDelegate;

            internal ActionHistoryEntry(ChangeRecord.ActionDelegate del)
            {
                if (del == null)
                {
                    throw new System.ArgumentNullException(StringTable.Lookup(1402523875));
                }
                _ActionDelegate = del;
                _State = State.Redo;
            }

            internal void Undo()
            {
                // Only a real transition calls the delegate, so a repeated Undo or Redo has no
                // effect.
                if (_State == State.Undo)
                    return;
                _ActionDelegate(State.Undo);
                _State = State.Undo;
            }

            internal void Redo()
            {
                if (_State == State.Redo)
                    return;
                _ActionDelegate(State.Redo);
                _State = State.Redo;
            }
        }

        /// <summary>
        /// Receives the state to switch to.
        /// </summary>
        public delegate void ActionDelegate(State s);
    }

    public abstract class EventAction : Action
    {
        /// <summary>
        /// Transformations stored through StoreAndBackupObject, without duplicates.
        /// </summary>
        internal List<Transformation> AddedObjects;
        /// <summary>
        /// Entries kept by an AddTransformation action; RemovedTransformations holds those kept by
        /// a RemoveTransformation action.
        /// </summary>
        internal List<EventRecord.TransformationEntry> AddedTransformations;
        internal List<EventRecord.TransformationEntry> RemovedTransformations;
        /// <summary>
        /// Created only by Initialize, and null until a subclass calls it.
        /// </summary>
        protected List<int> startOffsets;   
        protected List<int> endOffsets;

        internal EventAction(EventRecord eventRecord, Modifier modifier)
            : base(eventRecord, modifier)
        {
            AddedObjects = new List<Transformation>();
            AddedTransformations = new List<EventRecord.TransformationEntry>();
            RemovedTransformations = new List<EventRecord.TransformationEntry>();
        }

        internal override void StoreAndBackupObject(object value, Modifier curModifier)
        {
            // Dispatches on the runtime type; any other value goes to the base Action.
            if (value is Transformation)
            {
                AddObject((Transformation)value);
                return;
            }
            if (value is EventRecord.TransformationEntry)
            {
                AddTransformationEntry((EventRecord.TransformationEntry) value);
                return;
            }
            base.StoreAndBackupObject(value, curModifier);
        }

        private void AddObject(Transformation obj)
        {
            // A repeated transformation is ignored; a new one marks the action active, which lets
            // the record drop it from PendingActions, and resets newObjectCount.
            if (!AddedObjects.Contains(obj))
            {
                IsActive = true;
                AddedObjects.Add(obj);
                IsStorageEmpty();
                newObjectCount = 0;
            }
        }

        private void AddTransformationEntry(EventRecord.TransformationEntry eventData)
        {
            if (eventData == null)
            {
                return;
            }

            // This action's own type decides which list is used; entries are compared by
            // reference.
            switch(Type)
            {
                case ActionType.AddTransformation:
                    if(!AddedTransformations.Contains(eventData))
                    {
                        IsActive = true;
                        AddedTransformations.Add(eventData);
                        IsStorageEmpty();
                        newObjectCount = 0;
                    }
                    break;
                case ActionType.RemoveTransformation:
                    if(!RemovedTransformations.Contains(eventData))
                    {
                        IsActive = true;
                        RemovedTransformations.Add(eventData);
                        IsStorageEmpty();
                        newObjectCount = 0;
                    }
                    break;
                default:
                    // Any other action type given an entry throws, for example a MoveTimeline
                    // action.
                    throw new NotImplementedException();
            }
        }

        protected void Initialize()
        {
            startOffsets = new List<int>();
            endOffsets = new List<int>();
        }


        internal void SelectStoryboardObject(TimelineItem obj)
        {
            // Outside the edit mode nothing is selected.
            if (GameBase.Mode != FenvivikModes.Edit)
                return;

            ActiveManager.Editor.layerControl.WorkingStoryboardObject = obj;
            ActiveManager.Editor.layerControl.ChangeWorkingObject(obj, false);
        }

        /// <summary>
        /// Remaking storyboard(if it was modified in design-mode by this action)
        /// </summary>
        protected void RefreshEventList()
        {
            EditorMode2 t = ActiveManager.Editor;
            // Runs only for actions carrying the Storyboard modifier while the editor is in
            // Design; ChangedCommand is called only if the working object is in this action's
            // storage, while the object list is flagged for refresh either way.
            if (HasModifier(Modifier.Storyboard) && t.EditMode == EditStage.Design) 
            {
                TimelineItem storyboardObject = t.layerControl.WorkingStoryboardObject;
                
                if (storyboardObject != null && this.defaultStorage.Contains(storyboardObject))
                {
                    t.ChangedCommand();
                }

                t.layerControl.objectListNeedsRefresh = true;
            }
        }
    }
}
