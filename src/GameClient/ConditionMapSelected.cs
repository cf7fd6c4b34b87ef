using GameShared.ClientLogic;
using GameClient.Map;
using Turbine;

namespace GameClient
{
    /// <summary>
    /// Condition with no members shown.
    /// </summary>
    internal class ConditionMapSelected : IClientConditionLogic
    {
        /// <summary>
        /// Met while a location on the map is selected.
        /// </summary>
        public bool MeetsCondition(string[] parameters)
        {
            var mapSelectionModel = ServiceProviderExtensions.GetRequiredService<MapSelectionModel>(ServiceProvider.Current);
            return mapSelectionModel.SelectedMapCoord.HasValue;
        }
    }
}
