using GameShared;
using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// One crafting material at one level, with how many of it the player holds.
    /// </summary>
    public class MaterialModelEntry : NotificationObject
    {
        private long quantity;
        private bool isCurrent;

        public MaterialModelEntry(DataID materialDID, int level)
        {
            MaterialDID = materialDID;
            Level = level;
            MaterialStaticData = StaticDataProvider.Get<ItemTable>().Get((long)materialDID);
        }

        public DataID MaterialDID { get; private set; }

        /// <summary>
        /// The material's level, from 0; its rarity is Level + 1.
        /// </summary>
        public int Level { get; private set; }

        public Item MaterialStaticData { get; private set; }

        /// <summary>
        /// The id of the inventory item holding this material and level, 0 while the player has none.
        /// </summary>
        public long ID { get; set; }

        public long Quantity
        {
            get { return quantity; }
            set { SetProperty(ref quantity, value, "Quantity"); }
        }

        /// <summary>
        /// Whether this entry is the one the synthesis panel is showing.
        /// </summary>
        public bool IsCurrent
        {
            get { return isCurrent; }
            set { SetProperty(ref isCurrent, value, "IsCurrent"); }
        }
    }
}
