/*
 * A confirm dialog that carries a store item and a sprite name. Initialize accepts a
 * StoreItemEntry instead of an InventoryItem, so Item stays unset.
 */
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PurchaseDialogModel : ConfirmDialogModel
    {
        /// <summary>
        /// Not JsonProperty fields, so opt-in serialization never reads them from JSON.
        /// </summary>
        protected StoreItemEntry storeItem;
        protected string sprite;

        public StoreItemEntry StoreItem
        {
            get
            {
                return storeItem;
            }

            set
            {
                SetProperty(ref storeItem, value, "StoreItem");
            }
        }

        public string Sprite
        {
            get
            {
                return sprite;
            }

            set
            {
                SetProperty(ref sprite, value, "Sprite");
            }
        }

        /// <summary>
        /// Overridden so the getter returns the stored text unformatted, with no item-name
        /// substitution.
        /// </summary>
        public override string BodyText
        {
            get
            {
                return bodyText;
            }

            set
            {
                base.BodyText = value;
                SetProperty(ref bodyText, value, "BodyText");
            }
        }

        public override void Initialize(object arg, object panelType)
        {
            if (arg is StoreItemEntry)
            {
                StoreItem = (StoreItemEntry)arg;
            }
        }
    }
}
