/*
 * Extends the info dialog model with a cancel path: serialized cancel text and command id, plus a
 * relay command built on first access that calls CancelDialog. CancelDialog expects a dialog model
 * as its argument. It runs this instance's CancelAction first, then resolves the named command
 * through the base class's reflection lookup and executes it.
 */
using System;

using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ConfirmDialogModel : InfoDialogModel
    {
        [JsonProperty("cancel_text")]
        protected string cancelText = string.Empty;

        [JsonProperty("cancel_command_id")]
        protected string cancelCommandId = string.Empty;

        [NonSerialized]
        protected Turbine.ComponentModel.ICommand cancelDialogCommand;

        public Action CancelAction;

        public virtual string CancelText
        {
            get
            {
                return cancelText;
            }

            set
            {
                SetProperty(ref cancelText, value, "CancelText");
            }
        }

        public virtual string CancelCommandId
        {
            get
            {
                return cancelCommandId;
            }

            set
            {
                SetProperty(ref cancelCommandId, value, "CancelCommandId");
            }
        }

        public virtual Turbine.ComponentModel.ICommand CancelDialogCommand
        {
            get
            {
                if (cancelDialogCommand == null)
                {
                    cancelDialogCommand = new Turbine.ComponentModel.RelayCommand((arg) =>
                        CancelDialog(arg));
                }
                return cancelDialogCommand;
            }
        }

        public virtual void CancelDialog(object arg)
        {
            // Any argument that is not a ConfirmDialogModel, including null, makes cancel a no-op,
            // so CancelAction does not run either.
            var dialogInfo = arg as ConfirmDialogModel;
            if (dialogInfo == null)
                return;

            if (CancelAction != null)
                CancelAction();

            // Try getting the command with the given id from the given service id
            var cancelCommand = GetCommandById(dialogInfo.ServiceId, dialogInfo.CancelCommandId);
            if (cancelCommand == null)
                return;

            // The cancel command always receives null as its parameter.
            cancelCommand.Execute(null);
        }

    }
}
