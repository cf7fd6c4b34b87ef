/*
 * Exposes the map selection as one service. CurrentSelection holds the committed selection; its
 * property changes are re-raised here under the same names, and its DataPopulated callback is
 * forwarded as SelectionChanged. Taps go to SetLocationFromInput, which resolves the coordinate
 * into a separate pending selection. When that finishes, the result either clears the current
 * selection (tapping the selected node again, or tapping empty ground while something is selected)
 * or is copied into it through SetFromSelectionData. Input locks keyed by reason suppress taps
 * while any is held.
 */
using GameShared.Map;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Turbine;
using Turbine.ComponentModel;

namespace GameClient.Map
{
    [Service]
    public class MapSelectionModel : DisposableNotificationObject
    {
        #region INPUT_LOCK_REASONS
        public enum InputLockReason
        {
            tutorial
        }
        #endregion  INPUT_LOCK_REASONS

        #region Fields

        /// <summary>
        /// Committed selection. It is replaced only through the CurrentSelection setter, which
        /// moves the DataPopulated and PropertyChanged subscriptions to the new instance.
        /// </summary>
        private MapSelectionData selectionData;
        /// <summary>
        /// Scratch selection reused by every tap. Nothing here subscribes to it, so resolving a tap
        /// raises nothing until its values are copied into CurrentSelection.
        /// </summary>
        private MapSelectionData pendingSelectionData;
        /// <summary>
        /// Fired each time the current selection's DataPopulated fires.
        /// </summary>
        public Action SelectionChanged;
        /// <summary>
        /// A set, so adding one reason twice needs only a single removal.
        /// </summary>
        HashSet<InputLockReason> lockReasons = new HashSet<InputLockReason>();
        private bool isPlayerKeep;

        #endregion Fields

        #region Commands

        /// <summary>
        /// Created on the first read of ClearSelectionCommand, and refreshed on every inner
        /// property change so its can-execute state follows SelectedMapCoord.
        /// </summary>
        private ICommand clearSelectionCommand;

        #endregion Commands

        #region Constructors

        public MapSelectionModel()
        {
            CurrentSelection = new MapSelectionData();
            pendingSelectionData = new MapSelectionData();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// This method will register a function to be called when the CurrentSelectionData has all the data populated.
        /// </summary>
        /// <param name="callback"></param>
        public void RegisterForSelectionChangedDelegate(Action callback)
        {
            SelectionChanged -= callback;
            SelectionChanged += callback;
        }

        public void UnregisterForSelectionChangedDelegate(Action callback)
        {
            SelectionChanged -= callback;
        }

        void CurrentSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged();
            }
        }

        #endregion Methods

        #region Properties

        public MapSelectionData CurrentSelection
        {
            get { return selectionData; }
            private set
            {
                // DataPopulated is moved from the old instance to the new one around SetProperty,
                // whose callback moves the PropertyChanged handler.
                if (CurrentSelection != null)
                {
                    CurrentSelection.UnregisterForDataPopulated(CurrentSelectionChanged);
                }

                SetProperty(ref selectionData, value, "CurrentSelection", OnCurrentSelectionChanged);

                if (CurrentSelection != null)
                {
                    CurrentSelection.RegisterForDataPopulated(CurrentSelectionChanged);
                }

            }
        }

        private void OnCurrentSelectionChanged(MapSelectionData oldValue, MapSelectionData newValue)
        {
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= OnInnerPropertyChanged;
            }
            if (newValue != null)
            {
                newValue.PropertyChanged += OnInnerPropertyChanged;
            }
        }

        /// <summary>
        /// Re-raises each inner property under its own name, so bindings on this model see changes
        /// made directly on CurrentSelection.
        /// </summary>
        private void OnInnerPropertyChanged(object sender, PropertyChangedEventArgs propertyArgs)
        {
            RaisePropertyChanged(propertyArgs.PropertyName);
            clearSelectionCommand.SafeUpdate();
        }

        public MapCoord? SelectedMapCoord
        {
            get
            {
                return CurrentSelection.SelectedMapCoord;
            }
            private set
            {
                // Goes through SetSelectedMapCoord, so assigning a coordinate starts a fresh
                // asynchronous lookup on the current selection rather than only storing the value.
                CurrentSelection.SetSelectedMapCoord(value);
            }
        }

        public IMapObject SelectedMapNode
        {
            get
            {
                return CurrentSelection.SelectedMapNode;
            }
            private set
            {
                CurrentSelection.SelectedMapNode = value;
                RaisePropertyChanged("SelectedMapNode");
                // IsPlayerKeep is recomputed only when the node is assigned through this setter;
                // nodes that CurrentSelection picks on its own do not update it.
                IsPlayerKeep = (value is PlayerKeepNode);

               

            }
        }

        public bool IsPlayerKeep
        {
            get { return isPlayerKeep; }
            set { SetProperty(ref isPlayerKeep, value, "IsPlayerKeep"); }
        }

        public NodeTypeMetadata SelectedNodeType
        {
            get
            {
                return CurrentSelection.SelectedNodeType;
            }
            private set
            {
                CurrentSelection.SelectedNodeType = value;
                RaisePropertyChanged("SelectedNodeType");
            }
        }

        public MapRect? SelectedMapRect
        {
            get
            {
                return CurrentSelection.SelectedMapRect;
            }
            private set
            {
                CurrentSelection.SelectedMapRect = value;
                RaisePropertyChanged("SelectedMapRect");
            }
        }

        public IMapObject SelectedTerrainObject
        {
            get
            {
                return CurrentSelection.SelectedTerrainObject;
            }
            private set
            {
                CurrentSelection.SelectedTerrainObject = value;
                RaisePropertyChanged("SelectedTerrainObject");
            }
        }


        #region Commands

        /// <summary>
        /// Does nothing when no coordinate is selected. Otherwise the null coordinate clears the
        /// node, and the resulting DataPopulated fires SelectionChanged.
        /// </summary>
        public void ClearSelection()
        {
            if (!CanClearSelection())
            {
                return;
            }

            CurrentSelection.SetSelectedMapCoord(null);

        }

        private bool CanClearSelection()
        {
            return SelectedMapCoord.HasValue;
        }


        public ICommand ClearSelectionCommand
        {
            get
            {
                if (clearSelectionCommand == null)
                {
                    clearSelectionCommand = new RelayCommand(arg => ClearSelection(), arg => CanClearSelection());
                }
                return clearSelectionCommand;
            }
        }

        #endregion Commands

        public void AddMapSelectionLock(InputLockReason reason)
        {
            lockReasons.Add(reason);
        }

        public void RemoveMapSelectionLock(InputLockReason reason)
        {
            lockReasons.Remove(reason);
        }

        public bool MapSelectionLocked
        {
            get
            {
                return lockReasons.Count > 0;
            }
        }

        /// <summary>
        /// Ignored while any lock reason is held.
        /// </summary>
        public void SetLocationFromInput(MapCoord location)
        {
            if (MapSelectionLocked)
            {
                return;
            }
            pendingSelectionData.SetSelectedMapCoord(location, () =>
            {
                // Nodes are compared by reference once the pending lookup completes. Tapping A
                // selects A, tapping A again clears it, tapping empty ground clears it, and
                // tapping B while A is selected copies B in.
                if (pendingSelectionData.SelectedMapNode != null &&
                    pendingSelectionData.SelectedMapNode == CurrentSelection.SelectedMapNode)
                {
                    //allow de-selecting the currently selected node by tapping it again.
                    CurrentSelection.SetSelectedMapCoord(null);
                }
                else if (pendingSelectionData.SelectedMapNode == null && 
                         CurrentSelection.SelectedMapCoord.HasValue)
                {
                    // if we're clicking off a node, de-select existing selections
                    CurrentSelection.SetSelectedMapCoord(null);
                }
                else
                {
                    SetFromSelectionData(pendingSelectionData);
                }
            });
        }

        /// <summary>
        /// Copies the coordinate, rect, node, type and terrain in that order. The coordinate goes
        /// through SetSelectedMapCoord, which also starts a lookup on the current selection; the
        /// later assignments each set one copied value and raise its property change.
        /// </summary>
        public void SetFromSelectionData(MapSelectionData data)
        {
            SelectedMapCoord = data.SelectedMapCoord;
            SelectedMapRect = data.SelectedMapRect;
            SelectedMapNode = data.SelectedMapNode;
            SelectedNodeType = data.SelectedNodeType;
            SelectedTerrainObject = data.SelectedTerrainObject;
        }

        /// <summary>
        /// Setting CurrentSelection to null runs the setter and the SetProperty callback, detaching
        /// DataPopulated and PropertyChanged from the old selection.
        /// </summary>
        protected override void OnDisposed()
        {
            if (CurrentSelection != null)
            {
                CurrentSelection.UnregisterForDataPopulated(CurrentSelectionChanged);
            }
            
            CurrentSelection = null;
            pendingSelectionData = null;
        }

        #endregion Properties

    }
}
