/*
 * Turns a generic notification error status into a notification model. It looks up title and
 * message keys in the static error table and localizes them. NotificationErrorDisplay.Handle then
 * queues the model this returns.
 */
using GameClient;
using GameShared;
using GameShared.Error;
using GameShared.StaticData;
using System;
using Turbine;
using Turbine.Logging;

namespace GameClient.Error
{
    public class GenericNotificationErrorDisplay : NotificationErrorDisplay<GenericNotificationErrorStatus>
    {
        public override NotificationModel GetPanelForError(GenericNotificationErrorStatus errorStatus)
        {
            GenericNotificationErrorTable errorTable = StaticDataProvider.Get<GenericNotificationErrorTable>();
            string titleId = errorTable.GetTitle(errorStatus);
            string messageId = errorTable.GetMessage(errorStatus);

            const string UNKNOWN_ERROR_MESSAGE = "UNKNOWN_ERROR_MESSAGE";
            const string UNKNOWN_ERROR_TITLE = "UNKNOWN_ERROR_TITLE";

            // The unknown-error texts are fetched first as fallbacks. If localizing the table keys
            // throws, both keys are logged and the model keeps whichever fallback was not yet
            // replaced. For example, if the title succeeds but the message throws, the localized
            // title is paired with the unknown-error message. The result is never null, so Handle
            // always goes on to queue it.
            string errorMessage = LocalizationService.Current.Get(UNKNOWN_ERROR_MESSAGE);
            string errorTitle = LocalizationService.Current.Get(UNKNOWN_ERROR_TITLE);
            try
            {
                var localizationService = ServiceProvider.Current.GetRequiredService<LocalizationService>();
                errorTitle = localizationService.Get(titleId);
                errorMessage = localizationService.Get(messageId);
            }
            catch (Exception e)
            {
                LogManager.GetLogger<GenericNotificationErrorDisplay>().Error("LocalizationService failed to convert title [{0}] and id [{1}]! Error: [{2}]", titleId, messageId, e);
            }

            NotificationModel errorDialog = new NotificationErrorDialogModel()
            {
                TitleText = errorTitle,
                DescText = errorMessage,
            };
            return errorDialog;
        }
    }
}
