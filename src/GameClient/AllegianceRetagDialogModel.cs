/*
 * Sets the alliance tag to newTag through gamePlayerInfoService.SetAllegianceTagDeferred, offering
 * a buy command and a use command. Each command is built lazily on its first get and then reused.
 * Both follow the same chain: the server call, then on unityTaskScheduler the inventory update,
 * the success cookie and the optional confirm callback. A failure first goes to the optional error
 * callback.
 */
using GameShared;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    /// <summary>
    /// Changes the alliance tag, either by paying gold (the buy path) or by using an item (the use
    /// path).
    /// </summary>
    public class AllegianceRetagDialogModel : ProfileChangeDialogModel
    {
        /// <summary>
        /// Each command reads this field when it runs, not when it is built, so it must be set
        /// before Execute.
        /// </summary>
        public string newTag;

        public override ICommand ConfirmBuyCommand
        {
            get
            {
                if (confirmBuyCommand == null)
                {
                    // Affordability is checked for a quantity of 1 of the item looked up by
                    // ItemStaticData.DID in the ItemTable.
                    confirmBuyCommand = new PromiseCommand(arg =>
                    {
                        // If gold is short, the dialog closes and the cancel callback runs. The
                        // command then returns null instead of a promise.
                        if (!PurchaseUtils.CanAfford(StaticDataProvider.Get<ItemTable>().Get(ItemStaticData.DID), 1))
                        {
                            PurchaseUtils.HandleNotEnoughGold();
                            PanelViewService.Current.PanelViewQueue.ClosePanel();
                            OnCancelCallback();
                            return null;
                        }

                        // The two paths differ only in the gold check and in the third argument of
                        // this call, which is true here and false in the use path.
                        return
                            gamePlayerInfoService.SetAllegianceTagDeferred(newTag, false, true)
                                .Then(unityTaskScheduler, (inventoryResponse) =>
                                {
                                    // The inventory response is applied before the cookie and the
                                    // confirm callback run.
                                    UpdateInventory(inventoryResponse);
                                    DisplaySuccessCookie();
                                    if (OnConfirmCallback != null)
                                    {
                                        OnConfirmCallback();
                                    }
                                })
                                .Catch(ex =>
                                {
                                    if (OnErrorCallback != null)
                                    {
                                        OnErrorCallback(ex);
                                    }
                                    // The error is thrown again after the callback, so the
                                    // command's promise still ends in failure.
                                    throw ex;
                                });
                    });
                }

                return confirmBuyCommand;
            }
        }

        /// <summary>
        /// Both paths show this same localized cookie, of the SLOW type, on success.
        /// </summary>
        private static void DisplaySuccessCookie()
        {
            DialogUtils.CreateCookie(LocalizationService.Current.Get("RENAME_PENDING_TITLE"),
                                     LocalizationService.Current.Get("ALLEGIANCERETAG_UPSELL_SAVED"), DialogUtils.CookieType.SLOW);
        }

        public override ICommand ConfirmUseCommand
        {
            get
            {
                if (confirmUseCommand == null)
                {
                    // Unlike the buy path, this path has no affordability check, so the server
                    // call is made every time the command runs.
                    confirmUseCommand = new PromiseCommand(arg =>
                        gamePlayerInfoService.SetAllegianceTagDeferred(newTag, false, false)
                            .Then(unityTaskScheduler, (inventoryResponse) =>
                            {
                                UpdateInventory(inventoryResponse);
                                DisplaySuccessCookie();
                                if (OnConfirmCallback != null)
                                {
                                    OnConfirmCallback();
                                }
                            })
                            .Catch(exception =>
                            {
                                if (OnErrorCallback != null)
                                {
                                    OnErrorCallback(exception);
                                }
                                throw exception;
                            }));
                }
                return confirmUseCommand;
            }
        }
    }
}
