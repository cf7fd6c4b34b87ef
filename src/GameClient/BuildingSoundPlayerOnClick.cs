/*
 * Marks a click sound as a building select or harvest sound and carries the building model entry
 * it belongs to.
 */
namespace GameClient
{
    public class BuildingSoundPlayerOnClick : SoundPlayerOnClick
    {
        public enum Type
        {
            Invalid = 0,
            Select = 1,
            Harvest = 2,
        }

        public BuildingModelEntry buildingEntry;
        public Type type;

        public BuildingModelEntry BuildingEntry { get { return buildingEntry; } set { buildingEntry = value; } }
    }
}
