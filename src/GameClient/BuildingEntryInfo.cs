/*
 * Shows the name of a building type in a UI text field, looking it up in the static BuildingTable
 * whenever BuildingType is set to a valid id.
 */
using UnityEngine;
using UnityEngine.UI;
using GameShared;


namespace GameClient
{
    public class BuildingEntryInfo : MonoBehaviour
    {
        private DataID buildingType;
        public DataID BuildingType
        {
            get
            {
                return buildingType;
            }

            set
            {
                buildingType = value;

                // An Invalid id skips the lookup, so setting Invalid in the constructor never
                // touches the table or the text field.
                if (buildingType != DataID.Invalid)
                {
                    UpdateFields();
                }
            }
        }

        [SerializeField]
        private Text text = null;

        public BuildingEntryInfo()
        {
            BuildingType = DataID.Invalid;
        }

        void UpdateFields()
        {
            BuildingTable table = StaticDataProvider.Get<BuildingTable>();
            // The DataID is converted to long for the table lookup, and the entry's Name is
            // written straight to the text.
            Building entry = table.Get((long)BuildingType);
            text.text = entry.Name;
        }
    }
}
