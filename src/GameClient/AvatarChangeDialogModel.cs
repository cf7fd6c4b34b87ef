/*
 * Confirmation dialog model for changing the player's avatar, either by paying gold or by using an
 * owned item. Both commands go through SetAvatarPromise. It sends the change, updates inventory,
 * shows a success notice, reports an analytics event and calls the confirm callback. On failure it
 * shows an error notice, calls the error callback and rethrows. The buy command first checks
 * affordability, and when the player can't pay it handles the shortfall and closes the panel.
 */
using System;
using System.Collections.Generic;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class AvatarChangeDialogModel : ProfileChangeDialogModel
    {
        private Avatar avatarDescription;

        public AvatarChangeDialogModel()
        {

        }

        public Avatar AvatarDescription
        {
            get { return avatarDescription; }
            set { SetProperty(ref avatarDescription, value, "AvatarDescription"); }
        }

        public override ICommand ConfirmBuyCommand
        {
            get
            {
                if (null == confirmBuyCommand)
                {
                    confirmBuyCommand = new PromiseCommand((object arg) =>
                    {
                        // Affordability is checked for a single unit of the dialog's item.
                        if (!PurchaseUtils.CanAfford(StaticDataProvider.Get<ItemTable>().Get(ItemStaticData.DID), 1))
                        {
                            PurchaseUtils.HandleNotEnoughGold();
                            PanelViewService.Current.PanelViewQueue.ClosePanel();
                            // Returns an already-completed promise, so the command finishes
                            // normally even though nothing was bought.
                            return Promise.Success;
                        }

                        return SetAvatarPromise(true);
                    });
                }
                return confirmBuyCommand;
            }
        }

        public override ICommand ConfirmUseCommand
        {
            get
            {
                if (null == confirmUseCommand)
                {
                    confirmUseCommand = new PromiseCommand((object arg) =>
                    {
                        return SetAvatarPromise(false);
                    });
                }
                return confirmUseCommand;
            }
        }

        private IPromise SetAvatarPromise(bool useGold)
        {
            // We need to know what it is before we set the new one for the analytics event
            Avatar oldAvatar = PlayerModel.Current.MyPlayer.AvatarDescription;
            // The cost is read before the request. The analytics event reports it as the item
            // cost, and also as gold spent, but only on the gold path.
            int itemCost = PurchaseUtils.GetCostFromItemTable(ItemStaticData.DID);
            // useGold is true from the buy command and false from the use command.
            return gamePlayerInfoService.SetAvatarDeferred(AvatarDescription.DID, useGold)
                .Then(unityTaskScheduler, (InventoryResponse inventoryResponse) =>
                {
                    UpdateInventory(inventoryResponse);
                    DisplaySuccessCookie(AvatarDescription);
                    // With gold, the item DID goes in the second list and gold spent equals
                    // itemCost. Otherwise the DID goes in the first list and gold spent is 0. For
                    // example, with a cost of 50, buying reports 50 spent and using reports 0.
                    AnalyticEventUtils.AvatarChanged(oldAvatar, AvatarDescription, useGold, useGold ? new List<DataID>() : new List<DataID>() { ItemStaticData.DID }, useGold ? new List<DataID>() { ItemStaticData.DID } : new List<DataID>(), itemCost, useGold ? itemCost : 0);
                    if (null != OnConfirmCallback)
                    {
                        OnConfirmCallback.Invoke();
                    }
                })
                .Catch((Exception exception) =>
                {
                    DisplayErrorCookie();
                    if (null != OnErrorCallback)
                    {
                        OnErrorCallback.Invoke(exception);
                    }

                    // Rethrown so the promise returned to the command still ends in failure after
                    // the error handling.
                    throw exception;
                });
        }

        private static void DisplayErrorCookie()
        {
            DialogUtils.CreateCookie(LocalizationService.Current.Get("AVATAR_SELECT_ERROR_TITLE", true), LocalizationService.Current.Get("AVATAR_SELECT_ERROR", true), DialogUtils.CookieType.SLOW);
        }

        private static void DisplaySuccessCookie(Avatar avatarDescr)
        {
            DialogUtils.CreateCookie(LocalizationService.Current.Get("SUCCESS", true), LocalizationService.Current.Get("AVATAR_SELECT_SAVED", true), DialogUtils.CookieType.SLOW, avatarDescr.Icon);
        }
    }
}
