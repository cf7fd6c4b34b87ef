/*
 * Gathering variant of the attack command: its march type is always gathering, and it clears the
 * map selection after opening the army builder. Before marching it checks that the selected
 * resource's item does not need a higher castle level. Nodes missing from the resource or item
 * tables make CanMarch throw plain exceptions.
 */
namespace GameClient.Map
{
    using System;
    using GameShared;
    using GameShared.Error;
    using GameShared.Map;
    using Turbine;
    using Turbine.Logging;

    internal class AttackResourceCommand : AttackCommandBase
    {
        protected override bool CanMarch()
        {
            bool canMarch = true;
            // With no selection or no node, every check is skipped, including the base march-slot
            // check, and marching is allowed.
            if (this.SelectionData != null && this.SelectionData.SelectedMapNode != null)
            {
                var resource = StaticDataProvider.Get<ResourcesSharedDataTable>().Get((long)this.SelectionData.SelectedMapNode.TypeID);
                if (resource == null)
                {
                    throw new Exception("Selected node, " + this.SelectionData.SelectedMapNode.TypeID.Name + " isnt a resource node");
                }

                var item = StaticDataProvider.Get<ItemTable>().Get((long) resource.ResourceItem);
                if (item == null)
                {
                    throw new Exception(resource.ResourceItem.Name + " is not a valid item");
                }

                var itemRequirement = item.RequiredCastleLevel;
                // A null requirement means no castle level limit; otherwise a castle at level 4
                // against a requirement of 5 shows TooLowLevel.
                if (itemRequirement != null
                    && ServiceProvider.Current.GetRequiredService<BuildingModel>().CurrentCastleLevel < itemRequirement)
                {
                    // Can not gather resource due to player's castle level
                    canMarch = false;
                    var error = new GameException<GatherResourceError>(GatherResourceError.TooLowLevel, null);
                    error.AsGenericNotificationError().Handle();
                }
                // The base check still runs after a level failure, so the player can see both the
                // level notification and the march-slot dialog.
                if (base.CanMarch() == false)
                {
                    canMarch = false;
                }
            }
            return canMarch;
        }

        protected override string GetMarchType()
        {
            return "gathering";
        }

        protected override void ShowArmyBuilder()
        {
            base.ShowArmyBuilder();

            var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
            mapSelectionModel.ClearSelection();
        }

        public enum GatherResourceError
        {
            TooLowLevel,
        }
    }
}
