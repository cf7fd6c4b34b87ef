/*
 * Confirmation dialog model for changing the player's banner, either by a gold purchase or by
 * using an owned item. Both commands send the chosen banner through gamePlayerInfoService with a
 * true or false flag. On success they update inventory, show a success notice and call the confirm
 * callback. On failure they show an error notice, call the error callback and rethrow. The buy
 * command first checks affordability, and when the player is short it handles the lack of gold and
 * closes the panel.
 */
using System;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class BannerChangeDialogModel : ProfileChangeDialogModel
    {
        private BannerDesc bannerDescription;

        public BannerChangeDialogModel()
        {

        }

        public BannerDesc BannerDescription
        {
            get { return bannerDescription; }
            set { SetProperty(ref bannerDescription, value, "BannerDescription"); }
        }

        public override ICommand ConfirmBuyCommand
        {
            get
            {
                if (null == confirmBuyCommand)
                {
                    confirmBuyCommand = new PromiseCommand((object arg) =>
                    {
                        // Affordability is checked for a single unit of the dialog's item before
                        // any request is sent.
                        if (!PurchaseUtils.CanAfford(StaticDataProvider.Get<ItemTable>().Get(ItemStaticData.DID), 1))
                        {
                            PurchaseUtils.HandleNotEnoughGold();
                            PanelViewService.Current.PanelViewQueue.ClosePanel();
                            return null;
                        }

                        // The buy path passes true, while the use path below passes false for the
                        // same banner.
                        return gamePlayerInfoService.SetBannerDeferred(BannerDescription, true)
                            .Then(unityTaskScheduler, (InventoryResponse inventoryResponse) =>
                            {
                                // The server's inventory response is applied before the success
                                // notice is shown.
                                UpdateInventory(inventoryResponse);
                                DisplaySuccessCookie();

                                if (null != OnConfirmCallback)
                                {
                                    OnConfirmCallback.Invoke();
                                }
                            })
                            .Catch((Exception ex) =>
                            {
                                DisplayErrorCookie();
                                if (null != OnErrorCallback)
                                {
                                    OnErrorCallback.Invoke(ex);
                                }

                                // Rethrown so the command's promise still fails after the notice
                                // and callback have run.
                                throw ex;
                            });
                    });
                }
                return confirmBuyCommand;
            }
        }

        private static void DisplayErrorCookie()
        {
            // Shared by both commands, so a failed purchase and a failed use show the same error
            // text.
            DialogUtils.CreateCookie(LocalizationService.Current.Get("BANNERMAKER_ERROR_TITLE", true), LocalizationService.Current.Get("BANNERMAKER_ERROR", true), DialogUtils.CookieType.SLOW);
        }

        private static void DisplaySuccessCookie()
        {
            // Both the buy path and the use path show the same success text key.
            DialogUtils.CreateCookie(LocalizationService.Current.Get("SUCCESS", true), LocalizationService.Current.Get("BANNER_UPSELL_SAVED", true), DialogUtils.CookieType.SLOW);
        }

        public override ICommand ConfirmUseCommand
        {
            get
            {
                if (null == confirmUseCommand)
                {
                    confirmUseCommand = new PromiseCommand((object arg) =>
                    {
                        // Unlike the buy path, there is no affordability check before sending the
                        // request.
                        return gamePlayerInfoService.SetBannerDeferred(BannerDescription, false)
                            .Then(unityTaskScheduler, (InventoryResponse inventoryResponse) =>
                            {
                                UpdateInventory(inventoryResponse);
                                DisplaySuccessCookie();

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

                                throw exception;
                            });
                    });
                }

                return confirmUseCommand;
            }
        }
    }
}
