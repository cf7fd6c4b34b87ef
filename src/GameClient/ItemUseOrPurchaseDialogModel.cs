/*
 * The model backs a dialog that either uses an item the player owns or buys it from the store.
 * Setting ItemStaticData or BuyOnly reruns UpdateItemModel, which picks a path and fills
 * PlayerItem, StoreItem, HasUsableItem, BodyText and TotalCost from the player's item model or the
 * store table. The view binds to these through SetProperty notifications and runs
 * ConfirmUseCommand, ConfirmBuyCommand or CancelCommand. Their outcomes reach the caller only
 * through the confirm, cancel and error callbacks. LocalizableUseText and LocalizablePurchaseText
 * should be set before the update runs, since BodyText copies whichever one applies at that
 * moment.
 */
using System;
using GameClient.UI;
using Turbine.ComponentModel;
using GameShared;
using GameShared.Error;
using UnityEngine;
using BoostServiceClient;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Logging;

namespace GameClient
{
    public class ItemUseOrPurchaseDialogModel : NotificationObject, IInitializable
    {
        private GameShared.Item itemStaticData;
        private global::ItemModelEntry playerItemModelEntry;
        /// <summary>
        /// This is zero on the use path and the store entry's cost on the purchase path. It is zero
        /// as well when no store entry exists.
        /// </summary>
        private long totalCost;
        private GameShared.StoreItemEntry storeItem;
        /// <summary>
        /// When true, the purchase path is taken even if the player owns the item.
        /// </summary>
        private bool buyOnly;
        private bool hasUsableItem;
        private string localizablePurchaseText;
        private string localizableUseText;

        protected string bodyText = string.Empty;
        protected string headerText = string.Empty;

        public GameShared.Item ItemStaticData
        {
            get { return itemStaticData; }
            set
            {
                SetProperty(ref itemStaticData, value, "ItemStaticData");
                // The model is recomputed on every set and reads the DID, so setting this to null
                // throws inside UpdateItemModel.
                UpdateItemModel();
            }
        }

        public global::ItemModelEntry PlayerItem
        {
            get { return playerItemModelEntry; }
            set { SetProperty(ref playerItemModelEntry, value, "PlayerItem"); }
        }

        public long TotalCost
        {
            get { return totalCost; }
            set { SetProperty(ref  totalCost, value, "TotalCost"); }
        }

        public GameShared.StoreItemEntry StoreItem
        {
            get { return storeItem; }
            set { SetProperty(ref storeItem, value, "StoreItem"); }
        }

        public bool BuyOnly
        {
            get { return buyOnly; }
            set
            {
                SetProperty(ref buyOnly, value, "BuyOnly");
                // Both branches of UpdateItemModel read ItemStaticData.DID, so this setter throws
                // if ItemStaticData has not been set yet.
                UpdateItemModel();
            }
        }

        /// <summary>
        /// All three callbacks are optional. Each command checks for null before invoking them.
        /// </summary>
        public Action OnConfirmCallback { get; set; }
        public Action OnCancelCallback { get; set; }
        public Action<Exception> OnErrorCallback { get; set; }

        public bool HasUsableItem
        {
            get { return this.hasUsableItem; }
            // Only UpdateItemModel and subclasses set this. It is true only after the owned-item
            // path is taken.
            protected set { SetProperty(ref this.hasUsableItem, value, "HasUsableItem"); }
        }

        public virtual string BodyText
        {
            get { return this.bodyText; }
            set { SetProperty(ref this.bodyText, value, "BodyText"); }
        }

        public virtual string LocalizablePurchaseText
        {
            get { return this.localizablePurchaseText; }
            set { SetProperty(ref this.localizablePurchaseText, value, "LocalizablePurchaseText"); }
        }

        public virtual string LocalizableUseText
        {
            get { return this.localizableUseText; }
            set { SetProperty(ref this.localizableUseText, value, "LocalizableUseText"); }
        }

        public virtual string HeaderText
        {
            get { return this.headerText; }
            set { SetProperty(ref this.headerText, value, "HeaderText"); }
        }

        /// <summary>
        /// PlayerItem and StoreItem are cleared first, so a path that does not match leaves neither
        /// of them stale.
        /// </summary>
        public virtual void UpdateItemModel()
        {
            this.PlayerItem = null;
            this.StoreItem = null;

            global::ItemModelEntry playerItem = null;
            // A player item counts only when the player owns at least one of it and BuyOnly is
            // off.
            if (!this.BuyOnly && ItemModel.Current.TryGetItemEntry(ItemStaticData.DID, out playerItem) && playerItem.Quantity > 0)
            {
                this.PlayerItem = playerItem;
                this.StoreItem = null;
                this.HasUsableItem = true;
                // The text is copied, not linked. A later change to LocalizableUseText shows only
                // after UpdateItemModel runs again.
                BodyText = LocalizableUseText;
                TotalCost = 0;
            }

            // With BuyOnly set, this branch runs even when a usable item was found. The purchase
            // text and the store cost then replace the use text.
            if (this.PlayerItem == null || this.BuyOnly)
            {
                this.PlayerItem = null;
                this.StoreItem = StaticDataProvider.Get<GameShared.StoreItemTable>().GetEntryForItemDID(ItemStaticData.DID);
                this.HasUsableItem = false;
                BodyText = LocalizablePurchaseText;
                // This needs a store entry for the item's DID. Without one, StoreItem is null
                // here.
                TotalCost = this.StoreItem != null ? this.StoreItem.Cost : 0;
            }
        }

        /// <summary>
        /// Both arguments are ignored. The call only recomputes the state from the current
        /// inventory and store table.
        /// </summary>
        public virtual void Initialize(object arg, object panelType)
        {
            UpdateItemModel();
        }

        /// <summary>
        /// The field is protected so that subclasses overriding the command can cache their own
        /// version in it.
        /// </summary>
        protected ICommand confirmBuyCommand;

        public virtual ICommand ConfirmBuyCommand
        {
            get
            {
                // The command is built on first read and cached. Its body reads StoreItem each
                // time it runs, so it needs the purchase path to have found a store entry.
                confirmBuyCommand = confirmBuyCommand ?? new PromiseCommand(arg =>
                {
                    var itemTable = StaticDataProvider.Get<ItemTable>();
                    // The item is looked up by the store entry's item DID, not by ItemStaticData.
                    var item = itemTable.Get(StoreItem.Item);

                    // Items that grant a boost are bought through the boost service, which returns
                    // an inventory update. All other items go through the store's get-and-use
                    // call.
                    if (item.BoostGranted != DataID.Invalid)
                    {
                        var boostService = ServiceProvider.Current.GetService<BoostService>();
                        return boostService.BoostDeferred(StoreItem.Item, true).Then(response =>
                        {
                            // The inventory change from the response is applied before the confirm
                            // callback, so code run by the callback sees the new counts.
                            InventoryCache.UpdateInventoryCache(response,
                                InventoryUpdateType.AutoInventory);

                            if (OnConfirmCallback != null)
                            {
                                OnConfirmCallback();
                            }
                        }).Catch(ex =>
                        {
                            // An error that no one has handled gets the common handler before the
                            // caller's error callback. After both, it is rethrown so the promise
                            // stays rejected.
                            if (!ex.TryHandle())
                            {
                                CommonErrorHandler.Handle(ex);
                            }

                            if (OnErrorCallback != null)
                            {
                                OnErrorCallback(ex);
                            }

                            throw ex;
                        });
                    }

                    var storeService = ServiceProvider.Current.GetService<StoreService>();
                    // This path sends the whole store entry rather than just the item DID.
                    return storeService.GetAndUseItem(StoreItem).Then(() =>
                    {
                        if (OnConfirmCallback != null)
                        {
                            OnConfirmCallback();
                        }
                    }).Catch(ex =>
                        {
                            if (OnErrorCallback != null)
                            {
                                OnErrorCallback(ex);
                            }

                            // Unlike the boost path, no common handler runs here. The error only
                            // goes to the caller's callback and is then rethrown.
                            throw ex;
                        });
                });

                return confirmBuyCommand;
            }
        }

        protected ICommand confirmUseCommand;

        public virtual ICommand ConfirmUseCommand
        {
            get
            {
                // PlayerItem is set only on the owned-item path. With BuyOnly on, or with no owned
                // copy, it is null and running this command throws.
                confirmUseCommand = confirmUseCommand ?? new PromiseCommand(arg =>
                {
                    // Exactly one owned item is used, whatever quantity the dialog shows.
                    return PlayerItem.UseItem(1).Then(() =>
                    {
                        if (OnConfirmCallback != null)
                        {
                            OnConfirmCallback();
                        }
                    }).Catch(exception =>
                        {
                            if (OnErrorCallback != null)
                            {
                                OnErrorCallback(exception);
                            }

                            throw exception;
                        });
                });
                return confirmUseCommand;
            }
        }

        /// <summary>
        /// This field is private and CancelCommand is not virtual, so subclasses cannot replace the
        /// cancel behavior.
        /// </summary>
        private ICommand cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                // This is a plain RelayCommand rather than a promise command. It only forwards to
                // the cancel callback and changes no model state.
                this.cancelCommand = this.cancelCommand ?? new RelayCommand(arg =>
                {
                    if (OnCancelCallback != null)
                    {
                        OnCancelCallback();
                    }
                });

                return this.cancelCommand;
            }
        }
    }
}
