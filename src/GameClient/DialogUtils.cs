/*
 * Static helpers that fill dialog or notification models and queue them as panels through the
 * PanelViewService. The info, confirm, slider and gold-spend dialogs are fire-and-forget. The item
 * use, purchase and change dialogs return a promise instead: it resolves true on confirm, resolves
 * false on cancel, or fails on error, and SetupAndRunItemUseDialogBox does their shared setup.
 * Short notifications, called cookies here, go to the separate notification queue with a duration
 * chosen by CookieType.
 */
using GameShared;
using GameShared.Map;
using GameShared.StaticData;
using System;
using System.Text;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    public class DialogUtils
    {
        /// <summary>
        /// Picks the notification duration in CreateCookie. SLOW is also the fallback for any value
        /// cast outside the three named members.
        /// </summary>
        public enum CookieType
        {
            SLOW,
            MED,
            FAST
        }

        const float SLOW_COOKIE_TIME = 3f;
        const float MED_COOKIE_TIME = 1.5f;
        const float FAST_COOKIE_TIME = 1f;

        /// <summary>
        /// Shows the localized text for ID_ERR_UNHANDLED_DESC in an info dialog with the default
        /// header, and passes confirmAction through to the dialog model.
        /// </summary>
        public static void UnkownErrorDialog(Action confirmAction = null)
        {
            string bodyText = LocalizationService.Current.Get("ID_ERR_UNHANDLED_DESC");
            InfoDialog(bodyText, confirmAction);
        }

        /// <summary>
        /// Optional values are copied onto the model only when they are non-null, so the model
        /// keeps its own defaults otherwise. A null headerText is replaced by the localized
        /// INFO_ALERT text. Any exception is logged and then rethrown to the caller.
        /// </summary>
        public static void InfoDialog(string text, Action confirmAction = null, string serviceId = null, string confirmCommandId = null, string headerText = null)
        {
            try
            {
                var model = new InfoDialogModel();

                model.BodyText = text;
                model.ConfirmText = LocalizationService.Current.Get("ACCEPT_TEXT");
                if (confirmAction != null)
                {
                    model.ConfirmAction = confirmAction;
                }
                
                if (serviceId != null)
                {
                    model.ServiceId = serviceId;
                }
                
                if (confirmCommandId != null)
                {
                    model.ComfirmCommandId = confirmCommandId;
                }

                model.HeaderText = (headerText == null ? LocalizationService.Current.Get("INFO_ALERT") : headerText);

                var options = new PanelOptions();
                options.panelType = PanelType.InfoDialog;
                options.DataContext = model;

                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.PanelViewQueue.EnqueuePanel(options);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("DialogUtils").Error("{0}", ex);
                throw ex;
            }
        }

        /// <summary>
        /// A two-button version of InfoDialog with different defaults. A null header becomes an
        /// empty string, not a localized title. Null confirm or cancel texts fall back to the
        /// localized ACCEPT_TEXT and CANCEL_TEXT. panelOverride lets a caller show the same model
        /// in another panel type. The actions are combined into the model's delegates with +=, and
        /// combining with null leaves a delegate unchanged.
        /// </summary>
        public static void ConfirmDialog(string bodyText, string serviceId = null, string confirmCommandId = null, string headerText = null, string confirmText = null, string cancelText = null, object confirmCommandParameter = null, Action confirmAction = null, Action cancelAction = null, PanelType panelOverride = PanelType.ConfirmDialog)
        {
            try
            {
                var model = new ConfirmDialogModel();

                model.BodyText = bodyText;
                model.HeaderText = headerText != null ? headerText : string.Empty;
                model.ConfirmText = confirmText != null ? confirmText : LocalizationService.Current.Get("ACCEPT_TEXT");
                model.CancelText = cancelText != null ? cancelText : LocalizationService.Current.Get("CANCEL_TEXT");
                model.ConfirmCommandParameter = confirmCommandParameter;
                model.ConfirmAction += confirmAction != null ? confirmAction : null;
                model.CancelAction += cancelAction != null ? cancelAction : null;

                if (serviceId != null)
                {
                    model.ServiceId = serviceId;
                }

                if (confirmCommandId != null)
                {
                    model.ComfirmCommandId = confirmCommandId;
                }

                var options = new PanelOptions();
                options.panelType = panelOverride;
                options.DataContext = model;

                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.PanelViewQueue.EnqueuePanel(options);

            } catch (Exception ex)
            {
                LogManager.GetLogger("DialogUtils").Error("{0}", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Generic item dialog built on the base model. The last argument is false, so the use text
        /// never includes the owned quantity here.
        /// </summary>
        public static IPromise<bool> ItemUseOrPurchaseDialogDeferred(
            Item item, 
            string localizableHeaderTag,
            string localizableBuyText,
            string localizableUseText)
        {
            var deferrable = new Deferred<bool>();
            var model = new ItemUseOrPurchaseDialogModel();

            SetupAndRunItemUseDialogBox(
                model, 
                item, 
                localizableHeaderTag, 
                localizableBuyText, 
                localizableUseText,
                deferrable,
                false);

            return deferrable.Promise;
        }

        /// <summary>
        /// This dialog and the banner, retag and rename dialogs below differ only in the model
        /// subclass and the one value stored on it. Each also stores the scheduler on the model,
        /// and showItemQuantity decides whether the use text gets the owned count.
        /// </summary>
        public static IPromise<bool> AvatarChangeDialog(
            Avatar desc, 
            Item item, 
            string localizableHeaderTag, 
            string localizableBuyText,
            string localizableUseText,
            Turbine.Threading.Tasks.IUnityTaskScheduler scheduler,
            bool showItemQuantity = false)
        {
            var deferrable = new Deferred<bool>();
            var model = new AvatarChangeDialogModel();
            model.AvatarDescription = desc;
            model.unityTaskScheduler = scheduler;

            SetupAndRunItemUseDialogBox(model, item, localizableHeaderTag, localizableBuyText, localizableUseText, deferrable, showItemQuantity);

            return deferrable.Promise;
        }
        
        public static IPromise<bool> BannerChangeDialog(
            BannerDesc desc, 
            Item item, 
            string localizableHeaderTag, 
            string localizableBuyText,
            string localizableUseText, 
            Turbine.Threading.Tasks.IUnityTaskScheduler scheduler,
            bool showItemQuantity = false)
        {
            var deferrable = new Deferred<bool>();
            var model = new BannerChangeDialogModel();
            model.BannerDescription = desc;
            model.unityTaskScheduler = scheduler;

            SetupAndRunItemUseDialogBox(model, item, localizableHeaderTag, localizableBuyText, localizableUseText, deferrable, showItemQuantity);

            return deferrable.Promise;
        }

        public static IPromise<bool> AllegianceRetagDialog(
            string newTag,
            Item item,
            string localizableHeaderTag,
            string localizableBuyText,
            string localizableUseText,
            Turbine.Threading.Tasks.IUnityTaskScheduler scheduler,
            bool showItemQuantity = false)
        {
            var deferrable = new Deferred<bool>();
            var model = new AllegianceRetagDialogModel();
            model.newTag = newTag;
            model.unityTaskScheduler = scheduler;

            SetupAndRunItemUseDialogBox(model, item, localizableHeaderTag, localizableBuyText, localizableUseText,
                deferrable, showItemQuantity);

            return deferrable.Promise;
        }

        public static IPromise<bool> NameChangeDialog(
            string newName,
            Item item,
            string localizableHeaderTag,
            string localizableBuyText,
            string localizableUseText,
            Turbine.Threading.Tasks.IUnityTaskScheduler scheduler,
            bool showItemQuantity = false)
        {
            var deferrable = new Deferred<bool>();
            var model = new NameChangeDialogModel();
            model.newName = newName;
            model.unityTaskScheduler = scheduler;

            SetupAndRunItemUseDialogBox(model, item, localizableHeaderTag, localizableBuyText, localizableUseText,
                deferrable, showItemQuantity);

            return deferrable.Promise;
        }

        /// <summary>
        /// Fills the localized texts and connects the model's cancel, confirm and error callbacks
        /// to settle the deferred, then queues a PurchaseDialog panel. Unlike InfoDialog, this does
        /// not rethrow: exceptions are logged and turned into a failed promise, so callers still
        /// receive a promise they can observe.
        /// </summary>
        private static void SetupAndRunItemUseDialogBox(
            ItemUseOrPurchaseDialogModel model, 
            Item item, 
            string localizableHeaderTag,
            string localizableBuyText,
            string localizableUseText,
            Deferred<bool> deferred,
            bool showItemQuantity)
        {
            try
            {
                model.ItemStaticData = item;
                // The item's Name is a localization key. Its localized text becomes the {0}
                // argument of both the buy and the use formats.
                var localizedItemName = LocalizationService.Current.Get(model.ItemStaticData.Name);
                model.LocalizablePurchaseText = string.Format(LocalizationService.Current.Get(localizableBuyText), localizedItemName);
                model.LocalizableUseText = GetLocalizableUseTextFormatting(model, localizableUseText, showItemQuantity, localizedItemName);
                // string.Format still parses the text even with no arguments. Doubled braces
                // collapse to single ones, and a {0} placeholder throws FormatException, which the
                // catch below turns into a failed promise.
                model.HeaderText = string.Format(LocalizationService.Current.Get(localizableHeaderTag));

                model.OnCancelCallback = delegate ()
                {
                    deferred.Succeed(false);
                };
                model.OnConfirmCallback = delegate ()
                {
                    deferred.Succeed(true);
                };
                model.OnErrorCallback = ((Exception ex) =>
                {
                    deferred.Fail(ex);
                });

                var options = new PanelOptions();
                options.panelType = PanelType.PurchaseDialog;
                options.DataContext = model;

                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.PanelViewQueue.EnqueuePanel(options);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("DialogUtils").Error("{0}", ex);
                deferred.Fail(ex);
            }
        }

        /// <summary>
        /// Without quantity, the format gets only the item name. With quantity, it also gets the
        /// owned count as {1}, looked up in ItemModel by the item's DID, or "0" when no entry comes
        /// back. Example: the format "{0} x{1}" with the name Horn and 3 owned gives "Horn x3".
        /// </summary>
        private static string GetLocalizableUseTextFormatting(
            ItemUseOrPurchaseDialogModel model, 
            string localizableUseText,
            bool showItemQuantity,
            string localizedItemName)
        {
            if (!showItemQuantity)
            {
                return string.Format(LocalizationService.Current.Get(localizableUseText), localizedItemName);
            }

            ItemModelEntry itemEntry;
            ItemModel.Current.TryGetItemEntry(model.ItemStaticData.DID, out itemEntry);
            return string.Format(LocalizationService.Current.Get(localizableUseText), localizedItemName, itemEntry != null? itemEntry.Quantity.ToString() : "0");
        }

        /// <summary>
        /// Buy-only variant for a store item. The item's static data is looked up in the item table
        /// by the store item's ID. The buy text goes into BodyText rather than
        /// LocalizablePurchaseText. Errors inside the try make the promise fail instead of
        /// throwing, but the item-table fetch above the try can still throw out of this method.
        /// </summary>
        public static IPromise<bool> PurchaseDialog(StoreItemEntry item, string localizableHeaderText, string localizableBuyText)
        {
            var deferrable = new Deferred<bool>();
            var itemTable = StaticDataProvider.Get<ItemTable>();

            try
            {
                var model = new ItemUseOrPurchaseDialogModel();
                model.ItemStaticData = itemTable.Get(item.Item.ID);

                var localizedItemName = LocalizationService.Current.Get(model.ItemStaticData.Name);

                model.StoreItem = item;
                model.BuyOnly = true;
                model.BodyText = string.Format(LocalizationService.Current.Get(localizableBuyText), localizedItemName);
                model.HeaderText = string.Format(LocalizationService.Current.Get(localizableHeaderText));

                model.OnCancelCallback = delegate ()
                {
                    deferrable.Succeed(false);
                };

                model.OnConfirmCallback = delegate ()
                {
                    deferrable.Succeed(true);
                };

                model.OnErrorCallback = delegate (Exception ex)
                {
                    deferrable.Fail(ex);
                };

                var options = new PanelOptions();
                options.panelType = PanelType.PurchaseDialog;
                options.DataContext = model;
                var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                panelService.PanelViewQueue.EnqueuePanel(options);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("DialogUtils").Error("{0}", ex);
                deferrable.Fail(ex);
            }

            return deferrable.Promise;
        }

        /// <summary>
        /// Queues a slider panel with an optional data context and optional init arguments. It
        /// reaches the service through PanelViewService.Current instead of the service provider,
        /// and rethrows any exception after logging it.
        /// </summary>
        public static void SliderDialog(object dataContext = null, object initArgs = null)
        {
            try
            {
                var options = new PanelOptions();
                options.panelType = PanelType.SliderDialog;
                options.DataContext = dataContext;
                options.ModelInitArg = initArgs;

                PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("DialogUtils").Error("{0}", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The model goes to the notification queue, not the panel queue, and is passed as
        /// ModelInitArg rather than DataContext. A null or empty spriteName leaves the model's
        /// sprite unset.
        /// </summary>
        public static void CreateCookie(string title, string message, CookieType type = CookieType.SLOW, string spriteName = "")
        {
            NotificationModel model = new NotificationModel()
            {
                TitleText = title,
                DescText = message
            };
            if (!string.IsNullOrEmpty(spriteName))
            {
                model.SpriteName = spriteName;
            }
            // Example: MED gives a Duration of 1.5. SLOW, or any unnamed value, falls to the
            // default and gives 3.
            switch (type)
            {
                case CookieType.FAST:
                    model.Duration = FAST_COOKIE_TIME;
                    break;
                case CookieType.MED:
                    model.Duration = MED_COOKIE_TIME;
                    break;
                default:
                    model.Duration = SLOW_COOKIE_TIME;
                    break;
            }
            PanelOptions options = new PanelOptions
            {
                panelType = PanelType.Notification,
                ModelInitArg = model
            };
            PanelViewService panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            panelService.NotificationQueue.EnqueuePanel(options);
        }

        /// <summary>
        /// With gold-spend confirmation turned off, the command runs at once and no panel is shown;
        /// otherwise the panel's confirm runs it. Either way it gets commandArgs.
        /// </summary>
        public static void ConfirmGoldSpendDialog(string headerText, string bodyText, ICommand confirmCommand, object commandArgs = null)
        {
            if (!GoldSpendConfirmationUtils.GoldSpendConfirmEnabled())
            {
                confirmCommand.Execute(commandArgs);
                return;
            }

            PanelOptions options = new PanelOptions
            {
                panelType = PanelType.GoldSpendConfirm
            };

            // When commandArgs is non-null, the command is wrapped so that both Execute and
            // CanExecute receive commandArgs, whatever argument the panel passes. When commandArgs
            // is null, the command is handed over as is.
            GoldSpendConfirmationParameters goldSpendParameters = new GoldSpendConfirmationParameters
            {
                HeaderText = headerText,
                BodyText = bodyText,
                ConfirmCommand = commandArgs == null ? confirmCommand : new RelayCommand(arg => confirmCommand.Execute(commandArgs), arg => confirmCommand.CanExecute(commandArgs)),
            };
            options.ModelInitArg = goldSpendParameters;

            PanelViewService panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            panelService.PanelViewQueue.EnqueuePanel(options);
        }

        /// <summary>
        /// Builds a confirm dialog explaining why no march slot can be added. The body starts with
        /// a prompt, then adds one reason line chosen by ownershipReason, and the confirm button
        /// runs an action that takes the player to the cause. A reason outside the four handled
        /// cases adds no line and leaves the action null.
        /// </summary>
        public static void AddMarchSlotDialog(MarchOwnership ownershipReason)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(LocalizationService.Current.Get("ADD_MARCH_SLOT_PROMPT"));
            builder.AppendLine();

            Action goToOwnershipReasonAction = null;
            switch (ownershipReason)
            {
                case MarchOwnership.CurrentlyGathering:
                {
                    builder.AppendLine(LocalizationService.Current.Get("ADD_MARCH_SLOT_GATHERING"));
                    goToOwnershipReasonAction = () => {HUDSidebarManager.Current.OpenContainerNoToggle(HUDSidebarManager.TabOpenType.Marches); };
                    break;
                }

                case MarchOwnership.RequiresKeepLevel:
                {
                    // The keep level shown comes from the Maester's Tower's
                    // InitialRequiredCastleLevel in the building table.
                    var maestersGateTable = StaticDataProvider.Get<BuildingTable>();
                    Building meastersGate = maestersGateTable.Get((long)ReservedDataID.MaestersTower);
                    builder.AppendLine(string.Format(LocalizationService.Current.Get("ADD_MARCH_SLOT_KEEP_TOO_LOW"), meastersGate.InitialRequiredCastleLevel));
                    var buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
                    goToOwnershipReasonAction = () => {buildingModel.GoToBuilding(ReservedDataID.MaestersTower, true); };
                    break;
                }

                case MarchOwnership.RequiresMaester:
                {
                    builder.AppendLine(LocalizationService.Current.Get("ADD_MARCH_SLOT_NO_MAESTER_TOWER"));
                    var buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
                    goToOwnershipReasonAction = () => {buildingModel.GoToBuilding(ReservedDataID.MaestersTower, true); };
                    break;
                }

                case MarchOwnership.RequiresResearch:
                {
                    // The returned research is used without a null check, so this case relies on
                    // an incomplete march research existing.
                    ResearchModelEntry research = ResearchModel.Current.GetIncompleteMarchResearch();
                    string researchName = research.TechStaticData.Name;
                    builder.AppendLine(string.Format(LocalizationService.Current.Get("ADD_MARCH_SLOT_REQUIRES_RESEARCH"), 
                    LocalizationService.Current.Get(researchName)));
                    goToOwnershipReasonAction = () => { MarchSlotUtils.GoToNextMarchSlotResearch(); };
                    break;
                }
            }

            //Is gathering extender required?
            bool gatheringSlotRequired = false;
            // If the reason is not already gathering, any active march whose marchDef is
            // "gathering" adds the gathering note at the end. The note is added once, however many
            // gathering marches are found.
            if (ownershipReason != MarchOwnership.CurrentlyGathering)
            {
                foreach (MarchResponseObject march in MyMarchesCache.Current.MyActiveMarches)
                {
                    if (march.marchDef == "gathering")
                    {
                        gatheringSlotRequired=true;
                    }
                }
            }

            if (gatheringSlotRequired)
            {
                builder.AppendLine();
                builder.AppendLine(LocalizationService.Current.Get("ADD_MARCH_SLOT_GATHERING"));
            }

            string panelBodyText = builder.ToString();
            string panelHeaderText = LocalizationService.Current.Get("ADD_MARCH_SLOT_TITLE");
            string confirmText = LocalizationService.Current.Get("GO_TO_BUTTON");
            // The positional arguments mean: no service or command IDs, the default cancel text,
            // no command parameter, and the go-to action as confirmAction.
            ConfirmDialog(panelBodyText, null, null, panelHeaderText, confirmText, null, null, goToOwnershipReasonAction);
        }
    }
}
