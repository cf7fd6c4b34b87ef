using Newtonsoft.Json;

using Turbine.ComponentModel;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SliderDialogModel : ConfirmDialogModel
    {
        /// <summary>
        /// Quantity and MinValue carry no JsonProperty, so dialog data never sets them.
        /// </summary>
        protected long quantity = 0;

        private int minValue = 1;

        public long Quantity
        {
            get
            {
                return quantity;
            }

            set
            {
                SetProperty(ref quantity, value, "Quantity");
            }
        }

        public int MinValue
        {
            get
            {
                return minValue;
            }

            set
            {
                SetProperty(ref minValue, value, "MinValue");
            }
        }

        /// Override this function to pass the dataId and quantity of
        /// the item in question to the confirm command
        public override void ConfirmDialog(object arg)
        {
            var dialogInfo = (SliderDialogModel)arg;
            if (dialogInfo == null)
                return;

            // Try getting the command with the given id from the given service id
            var comfirmCommand = GetCommandById(dialogInfo.serviceId, dialogInfo.ComfirmCommandId);
            if (comfirmCommand == null)
                return;

            // Item must already be set, normally through Initialize with an InventoryItem. The
            // command gets a two-element array of data entry and this instance's quantity, and
            // ConfirmAction is not run.
            comfirmCommand.Execute(new object[] { DataIDService.Current.GetDataIDByID(item.item_def), quantity });
        }
    }
}
