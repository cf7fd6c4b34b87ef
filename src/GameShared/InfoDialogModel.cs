/*
 * Backs a data-bound information dialog whose texts and confirm target come from JSON, where only
 * JsonProperty fields are read, and whose item is set at runtime. Initialize accepts an
 * InventoryItem, which turns BodyText into a format string filled with the item's data name. The
 * confirm command is a relay command created on first access. Run with a dialog model as its
 * argument, it finds a service type in the GameClient namespace by reflection, reads a command
 * property by name, executes it with the stored parameter, and then calls ConfirmAction.
 */
using System;
using System.Linq;
using System.Reflection;

using Newtonsoft.Json;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class InfoDialogModel : NotificationObject, IInitializable
    {
        /// <summary>
        /// Not serialized; set only through Item, normally by Initialize.
        /// </summary>
        [NonSerialized]
        protected InventoryItem item;

        [JsonProperty("body_text")]
        protected string bodyText = string.Empty;

        [JsonProperty("header_text")]
        protected string headerText = string.Empty;

        [JsonProperty("confirm_text")]
        protected string confirmText = string.Empty;

        [JsonProperty("service_id")]
        protected string serviceId = string.Empty;

        [JsonProperty("confirm_command_id")]
        protected string comfirmCommandId = string.Empty;

        /// <summary>
        /// Passed as-is to the resolved confirm command when it executes.
        /// </summary>
        [JsonProperty("confirm_command_parameter")]
        protected object confirmCommandParameter;

        [NonSerialized]
        protected Turbine.ComponentModel.ICommand confirmDialogCommand;

        public Action ConfirmAction;

        public InventoryItem Item
        {
            get
            {
                return item;
            }

            set
            {
                SetProperty(ref item, value, "Item");
            }
        }

        public virtual string BodyText
        {
            get
            {
                if (Item != null)
                {
                    // With an item set, bodyText acts as a composite format string. For example,
                    // "Sell {0}?" with the data name "Sword" gives "Sell Sword?". Text without
                    // placeholders comes back unchanged, and stray braces make string.Format throw
                    // FormatException.
                    return string.Format(bodyText,
                        DataIDService.Current.GetDataIDByID(item.item_def).Name);
                }
                else
                {
                    return bodyText;
                }
            }

            set
            {
                SetProperty(ref bodyText, value, "BodyText");
            }
        }

        public virtual string HeaderText
        {
            get
            {
                return headerText;
            }

            set
            {
                SetProperty(ref headerText, value, "HeaderText");
            }
        }

        public virtual string ConfirmText
        {
            get
            {
                return confirmText;
            }

            set
            {
                SetProperty(ref confirmText, value, "ConfirmText");
            }
        }

        public virtual string ServiceId
        {
            get
            {
                return serviceId;
            }

            set
            {
                SetProperty(ref serviceId, value, "ServiceId");
            }
        }

        public virtual string ComfirmCommandId
        {
            get
            {
                return comfirmCommandId;
            }

            set
            {
                SetProperty(ref comfirmCommandId, value, "ComfirmCommandId");
            }
        }

        public virtual object ConfirmCommandParameter
        {
            get
            {
                return confirmCommandParameter;
            }

            set
            {
                SetProperty(ref confirmCommandParameter, value, "ConfirmCommandParameter");
            }
        }

        public virtual Turbine.ComponentModel.ICommand ConfirmDialogCommand
        {
            get
            {
                // Built once and cached, so every binding receives the same command instance.
                if (confirmDialogCommand == null)
                {
                    confirmDialogCommand = new Turbine.ComponentModel.RelayCommand((arg) =>
                        ConfirmDialog(arg));
                }
                return confirmDialogCommand;
            }
        }

        public virtual void ConfirmDialog(object arg)
        {
            var dialogInfo = arg as InfoDialogModel;
            // A null argument, or one that is not an InfoDialogModel, skips both the command and
            // ConfirmAction.
            if (dialogInfo == null)
                return;

            // Try getting the command with the given id from the given service id
            var comfirmCommand = GetCommandById(dialogInfo.ServiceId, dialogInfo.ComfirmCommandId);
            if (comfirmCommand != null)
            {
                // The parameter is this instance's confirmCommandParameter, not the argument's.
                comfirmCommand.Execute(confirmCommandParameter);
            }

            // ConfirmAction runs after the command, and also when no command was found.
            if (ConfirmAction != null)
                ConfirmAction();
        }

        public virtual void Initialize(object arg, object panelType)
        {
            // Any other argument type leaves the model untouched.
            if (arg is InventoryItem)
            {
                // BodyText depends on Item, so its change notifications are raised around the
                // assignment to make bindings reread the formatted text.
                RaisePropertyChanging("BodyText");
                Item = (InventoryItem)arg;
                RaisePropertyChanged("BodyText");
            }
        }

        protected virtual Turbine.ComponentModel.ICommand GetCommandById(string serviceId, string commandId)
        {
            // Each failed step returns null instead of throwing, so callers simply skip the
            // command.
            if (string.IsNullOrEmpty(serviceId) || string.IsNullOrEmpty(commandId))
                return null;

            // Example: serviceId "Foo" resolves the type GameClient.Foo in the assembly
            // Assembly-CSharp. An unknown name yields null.
            var serviceName = Type.GetType("GameClient." + serviceId + ",Assembly-CSharp");
            if (serviceName == null)
                return null;

            // The service must already be registered with the current service provider.
            var service = ServiceProvider.Current.GetService(serviceName);
            if (service == null)
                return null;

            // The command will be a read-only property (i.e. getter) that returns a command
            var command = service.GetType().GetProperty(commandId);
            if (command == null)
                return null;

            // A property value that is not an ICommand comes back as null.
            return command.GetValue(service) as Turbine.ComponentModel.ICommand;
        }
    }
}
