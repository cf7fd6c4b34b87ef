/*
 * Runs a name-change confirmation in two ways: buying the change with gold or using an owned item.
 * Both commands are built on first access and cached in the base class fields, so each later read
 * returns the same command. Both commands call SetNameDeferred with the new name. They differ only
 * in the third argument and in the affordability check that buying runs first. On success each
 * one, on the Unity task scheduler, applies the returned inventory, shows a pending-rename cookie
 * and calls the confirm callback.
 */
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

using GameClient.UI;

namespace GameClient
{
    public class NameChangeDialogModel : ProfileChangeDialogModel
    {
        public string newName;

        public override ICommand ConfirmBuyCommand
        {
            get
            {
                confirmBuyCommand = confirmBuyCommand ?? new PromiseCommand(arg =>
                {
                    // Checking we can afford a name change before purchasing
                    if (!PurchaseUtils.CanAfford(GameShared.StaticDataProvider.Get<GameShared.ItemTable>().Get(ItemStaticData.DID), 1))
                    {
                        PurchaseUtils.HandleNotEnoughGold();
                        PanelViewService.Current.PanelViewQueue.ClosePanel();
                        this.OnCancelCallback();
                        // Returning null instead of a promise ends the command after the dialog
                        // has already been closed and the cancel callback has run.
                        return null;
                    }

                    // The error callback is notified, and then the exception is rethrown so the
                    // failure is still passed on past this handler.
                    return gamePlayerInfoService.SetNameDeferred(newName, false, true).Then(unityTaskScheduler, inventoryResponse =>
                    {
                        UpdateInventory(inventoryResponse);
                        DisplaySuccessCookie();
                        OnConfirmCallback?.Invoke();
                    }).Catch(ex => { OnErrorCallback?.Invoke(ex); throw ex; });
                });

                return confirmBuyCommand;
            }
        }

        private static void DisplaySuccessCookie()
        {
            DialogUtils.CreateCookie(LocalizationService.Current.Get("RENAME_PENDING_TITLE"), LocalizationService.Current.Get("NAMECHANGE_UPSELL_SAVED"));
        }

        public override ICommand ConfirmUseCommand
        {
            get
            {
                confirmUseCommand = confirmUseCommand ?? new PromiseCommand(arg =>
                {
                    return gamePlayerInfoService.SetNameDeferred(newName, false, false).Then(unityTaskScheduler, inventoryResponse =>
                    {
                        UpdateInventory(inventoryResponse);
                        DisplaySuccessCookie();
                        OnConfirmCallback?.Invoke();
                    }).Catch(exception => { OnErrorCallback?.Invoke(exception); throw exception; });
                });
                return confirmUseCommand;
            }
        }
    }
}
