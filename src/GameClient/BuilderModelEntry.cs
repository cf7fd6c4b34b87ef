/*
 * Holds one builder slot: its ownership, permanence, temporary end time and the ID of what it is
 * producing. Assigning a nonzero ProducingID looks that item up in the inventory cache and gets
 * the matching building entry from BuildingModel. A new, non-null building entry gets one-way
 * bindings that feed SecondsRemaining, InstantFinish and TotalTime from its production model. The
 * SecondsRemaining setter then derives CompletionRatio and InProgress, which BuilderModel reads to
 * sort, count and choose builders.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Bindings;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    public class BuilderModelEntry:NotificationObject
    {
        /// <summary>
        /// Registered by property name for public instance properties, so each string must match a
        /// property below; SetUpBindings targets these.
        /// </summary>
        public static readonly IBindingTarget SecondsRemainingProperty = PropertyBindingTarget.Register<BuilderModelEntry>("SecondsRemaining", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        public static readonly IBindingTarget TotalTimeProperty = PropertyBindingTarget.Register<BuilderModelEntry>("TotalTime", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
        public static readonly IBindingTarget InstantFinishProperty = PropertyBindingTarget.Register<BuilderModelEntry>("InstantFinish", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

        private BindingsCollection bindingsCollection;

        private Boolean isPermanent;
        private bool isOwned;
        private int slot;
        private long producingID;
        private BuildingModelEntry modelEntry;
        private DateTime tempBuilderEndTime;
        private int secondsRemaining;
        private bool inProgress;
        private float totalTime;
        private float completionRatio;
        private bool instantFinish;
        private ICommand selectBuilderCommand;
        private ICommand finishNowFreeCommand;
        private ICommand finishNowGoldCommand;

        /// <summary>
        /// IsPermanent is set first because UpdateFromInventoryItem reads it to decide whether to
        /// copy the buff end time.
        /// </summary>
        public BuilderModelEntry(InventoryItem item)
        {
            Slot = item.slot;
            IsPermanent = ReservedDataID.BuilderPermanent == item.item_def;
            UpdateFromInventoryItem(item);
        }
        /// <summary>
        /// Builds an unowned placeholder for a slot; every other value keeps its default, including
        /// ProducingID 0 and no building entry.
        /// </summary>
        public BuilderModelEntry(int slot)
        {
            Slot = slot;
        }
        /// <summary>
        /// Makes a new collection on each call, so bindings from a previous building entry are
        /// replaced; the paths run through ModelEntry, which must be non-null.
        /// </summary>
        void SetUpBindings()
        {
            bindingsCollection = new BindingsCollection(this);
            BindingBase secondsRemainingBinding = Binding.Create(this, "ModelEntry.ProductionModel.SecondsRemaining", BindingMode.OneWay, null, null,
                null, null, null, null, null, null);
            bindingsCollection.SetBinding(SecondsRemainingProperty, secondsRemainingBinding);

            BindingBase instantFinishBinding = Binding.Create(this, "ModelEntry.ProductionModel.InstantFinish", BindingMode.OneWay, null, null,
                null, null, null, null, null, null);
            bindingsCollection.SetBinding(InstantFinishProperty, instantFinishBinding);

            BindingBase totalTimeBinding = Binding.Create(this, "ModelEntry.ProductionModel.TotalDuration", BindingMode.OneWay, null, null,
                null, null, null, null, null, null);
            bindingsCollection.SetBinding(TotalTimeProperty, totalTimeBinding);
        }

        /// <summary>
        /// Only the permanent and temporary builder item definitions count as owned. A permanent
        /// builder leaves its end time untouched.
        /// </summary>
        public void UpdateFromInventoryItem(InventoryItem item)
        {
            IsOwned = ReservedDataID.BuilderPermanent == item.item_def || ReservedDataID.BuilderTemporary == item.item_def;
            ProducingID = item.producing_id;
            if (!IsPermanent)
                TempBuilderEndTime = item.buff_end_time;
        }

        public Boolean IsPermanent
        {
            get
            {
                return isPermanent;
            }
            set
            {
                SetProperty(ref isPermanent, value);
            }
        }

        public Boolean IsOwned
        {
            get
            {
                return isOwned;
            }
            set
            {
                SetProperty(ref isOwned, value);
            }
        }

        public Int32 Slot
        {
            get
            {
                return slot;
            }
            set
            {
                SetProperty(ref slot, value);
            }
        }

        public Int64 ProducingID
        {
            get
            {
                return producingID;
            }
            set
            {
                // The lookup below runs on every assignment, even with an unchanged value, so each
                // inventory refresh re-resolves the building; zero means idle and clears
                // ModelEntry.
                SetProperty(ref producingID, value);
                if (ProducingID == 0)
                {
                    ModelEntry = null;
                }
                else
                {
                    KeyValuePair<DataID, InventoryItem> kvp = ServiceProvider.Current.GetRequiredService<InventoryCache>().GetItem(producingID);
                    ModelEntry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetOrCreateBuildingModelEntry(kvp.Value);
                }
            }
        }
        
        public BuildingModelEntry ModelEntry
        {
            get { return modelEntry; }
            set
            {
                // Bindings are created only when the value actually changes to a non-null entry,
                // so reassigning the same building does not rebind.
                if(SetProperty(ref modelEntry, value))
                {
                    if (modelEntry != null)
                        SetUpBindings();
                }
            }
        }

        public DateTime TempBuilderEndTime 
        {
            get
            {
                return tempBuilderEndTime;
            }
            set
            {
                SetProperty(ref tempBuilderEndTime, value);
            }
        }

        public int SecondsRemaining
        {
            get { return secondsRemaining; }
            set
            {
                SetProperty(ref secondsRemaining, value);
                // Example: TotalTime 100 with 25 seconds remaining gives a ratio of 0.75 and
                // InProgress true; 0 seconds gives 1 and false. A TotalTime of 0 forces ratio 0
                // and not in progress, and also avoids dividing by zero.
                if (TotalTime == 0)
                {
                    CompletionRatio = 0;
                    InProgress = false;
                }
                else
                {
                    CompletionRatio = 1 - ((float)SecondsRemaining / totalTime);
                    InProgress = (SecondsRemaining > 0);
                }
            }
        }

        public bool InProgress
        {
            get { return inProgress; }
            set { SetProperty(ref inProgress, value); }
        }

        public float TotalTime
        {
            get { return totalTime; }
            set { SetProperty(ref totalTime, value); }
        }

        public float CompletionRatio
        {
            get { return completionRatio; }
            set { SetProperty(ref completionRatio, value); }
        }

        public bool InstantFinish
        {
            get { return instantFinish; }
            set { SetProperty(ref instantFinish, value); }
        }

        public ICommand SelectBuilderCommand
        {
            get
            {
                if (selectBuilderCommand == null)
                {
                    selectBuilderCommand = new RelayCommand((arg) => SelectBuilder());
                }
                return selectBuilderCommand;
            }
        }

        /// <summary>
        /// With InstantFinish set it finishes the building at once with both flags true and ignores
        /// the promise; otherwise it navigates to the building. ModelEntry must be non-null either
        /// way.
        /// </summary>
        public void SelectBuilder()
        {
            if (instantFinish)
            {
                ModelEntry.FinishNowDeferred(true, true);
            }
            else
            {
                BuildingModel buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
                buildingModel.GoToBuildingModelEntry(ModelEntry, true);
            }
        }

        /// <summary>
        /// Both finish commands wrap FinishNowDeferred in a PromiseCommand built on first read,
        /// differing only in the free flag.
        /// </summary>
        public ICommand FinishNowFreeCommand
        {
            get
            {
                if (finishNowFreeCommand == null)
                {
                    finishNowFreeCommand = new PromiseCommand(arg => FinishNowDeferred(true));
                }
                return finishNowFreeCommand;
            }
        }

        public ICommand FinishNowGoldCommand
        {
            get
            {
                if (finishNowGoldCommand == null)
                {
                    finishNowGoldCommand = new PromiseCommand(arg => FinishNowDeferred(false));
                }
                return finishNowGoldCommand;
            }
        }

        /// <summary>
        /// Passes false as the second argument, unlike SelectBuilder; ModelEntry must be non-null,
        /// so this works only while the builder is producing.
        /// </summary>
        public IPromise FinishNowDeferred(bool free)
        {
            return ModelEntry.FinishNowDeferred(free, false);
        }
    }
}
