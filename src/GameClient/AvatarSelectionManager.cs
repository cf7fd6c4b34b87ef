/*
 * Drives an avatar picker. On Start it fills ModelEntries with the avatars that can be shown and
 * selects the player's saved one. SelectEntry records a choice and refreshes the cost fields, and
 * SaveCommand commits it through a confirmation dialog for the avatar-change item, so only a
 * confirmed result reaches the player model. UpdateBindings is the shared refresh step: it
 * re-checks whether saving is allowed and recomputes the item count, ShouldShowGoldCost and
 * AvatarItemCost, so it runs after every selection and after a confirmed save.
 */
using Avro;
using GameShared;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameClient
{
    public class AvatarSelectionManager : NotificationMonoBehaviour
    {
        private GameShared.Avatar selectedAvatar;
        /// <summary>
        /// Filled once in Start with Add, which changes the list in place, so the additions raise
        /// no change notification through the setter.
        /// </summary>
        private List<AvatarModelEntry> modelEntries = new List<AvatarModelEntry>();

        private long avatarItemCost;
        private bool shouldShowGoldCost;
        private int itemAndTokenTotal;

        private ICommand saveCommand;

        public AvatarSelectionManager() { }

		public List<AvatarModelEntry> ModelEntries
        {
            get
            {
                return modelEntries;
            }
            set
            {
                SetProperty(ref modelEntries, value);
            }
        }

        private ILogger Log { get; set; }

        public GameShared.Avatar SelectedAvatar
        {
            get { return selectedAvatar; }
            set
            {
                SetProperty(ref selectedAvatar, value);
            }
        }

        /// <summary>
        /// Falls back to the table's default avatar when the player has none stored, so a player
        /// without a saved avatar starts on the default.
        /// </summary>
        private GameShared.Avatar SavedAvatar
        {
            get
            {
                var ret = PlayerModel.Current.MyPlayer.AvatarDescription;
                return ret != null ? ret : StaticDataProvider.Get<AvatarTable>().GetDefaultAvatar();
            }
        }

        public long AvatarItemCost
        {
            get {  return avatarItemCost; }
            set { SetProperty(ref avatarItemCost, value); }
        }

        public bool ShouldShowGoldCost
        {
            get { return shouldShowGoldCost; }
            set { SetProperty(ref shouldShowGoldCost, value); }
        }

        public int ItemAndTokenTotal
        {
            get { return itemAndTokenTotal; }
            set { SetProperty(ref itemAndTokenTotal, value); }
        }

        /// <summary>
        /// Created on first access. It can run only while the selection differs from the saved
        /// avatar, and UpdateBindings calls SafeUpdate on it so that check is re-evaluated after
        /// each change.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new RelayCommand(args => SaveEntry(),
                                                                      args => SelectedAvatar != SavedAvatar));
            }
        }

        private void Start()
        {
            Log = LogManager.GetLogger<BannermakerPanel>();
            var avatarTable = StaticDataProvider.Get<AvatarTable>();
            // Entries follow the table's SortOrder. Deprecated avatars and avatars whose icon
            // asset is missing are skipped, so they never appear in the list.
            foreach (var avatar in avatarTable.Values.OrderBy(x => x.SortOrder))
            {
                if (avatar.Deprecated)
                    continue;
                if (!GameShared.AssetUtils.HasAsset(avatar.Icon))
                    continue;

                ModelEntries.Add(new AvatarModelEntry(this, avatar));
            }

            // Runs after the list is built, so the initial selection and the cost bindings reflect
            // the stored avatar.
            SelectEntry(SavedAvatar);
        }

        public void SelectEntry(GameShared.Avatar modelEntry)
        {
            SelectedAvatar = modelEntry;
            UpdateBindings();
        }

        private void SaveEntry()
        {
            var unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // Captured before the dialog opens, so the avatar saved is the one selected when
            // saving began, even if the selection changes while the dialog is up.
            var selected = SelectedAvatar;

            ConfirmUseAvatarChangeItem()
                .Then(unityTaskScheduler, (confirmed) => {
                    // A declined dialog leaves the player model untouched. The continuation is
                    // scheduled on the Unity task scheduler passed to Then.
                    if (confirmed)
                    {
                        var player = PlayerModel.Current.MyPlayer;
                        player.AvatarDescription = selected;
                        // Refreshes after the save so SaveCommand sees that the selection now
                        // equals SavedAvatar, and so the item count reflects any item used.
                        UpdateBindings();
                    }
                    Log.Info("Saved avatar [{0}]! \n{1}", this.SelectedAvatar.DID, this.SavedAvatar.DID);
                }).Catch((exc) =>
                {
                    Log.Error("Unable to save avatar [{0}]! \n{1}", this.SelectedAvatar.DID, exc);
                    CommonErrorHandler.Handle(exc);
                });
        }

		/// <summary>
		/// Counts owned avatar-change items, and loads the gold price from the item table only when
		/// none are owned. Example: owning 2 gives ItemAndTokenTotal 2 and hides the gold cost,
		/// while owning 0 shows it and fetches the price. While items are owned, AvatarItemCost
		/// keeps its last value.
		/// </summary>
		private void UpdateBindings() {
			SaveCommand.SafeUpdate();

            ItemModelEntry avatarChange;
            if (ItemModel.Current.TryGetItemEntry(ReservedDataID.AvatarChange, out avatarChange))
            {
                // Quantity is narrowed to int for the binding.
                ItemAndTokenTotal = (int)avatarChange.Quantity;
            }
            else
            {
                ItemAndTokenTotal = 0;
            }
            
            ShouldShowGoldCost = ItemAndTokenTotal == 0;
            if (ShouldShowGoldCost)
            {
                //Update gold cost to chage avatar if we do not own the item.
                AvatarItemCost = PurchaseUtils.GetCostFromItemTable((long)ReservedDataID.AvatarChange);
            }
		}

        /// <summary>
        /// Opens the avatar-change dialog for the current selection, passing the avatar-change item
        /// and the header and button text keys. The returned promise resolves to whether the player
        /// confirmed.
        /// </summary>
        public IPromise<bool> ConfirmUseAvatarChangeItem()
        {
            var unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            return DialogUtils.AvatarChangeDialog(SelectedAvatar, StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.AvatarChange), "AVATAR_UPSELL_DIALOG_HEADER", "AVATAR_UPSELL_BUY_DIALOG", "AVATAR_UPSELL_USE_DIALOG", unityTaskScheduler);
        }
    }
}
