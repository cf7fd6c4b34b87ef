namespace GameClient.Map
{
    using GameShared.Combat;
    using GameShared.Map;
    using Turbine.Threading.Deferrable;

    /// <summary>
    /// Handles common logic triggered when initiating an attack
    /// </summary>
    public class AttackPlayerCommand : AttackCommandBase
    {
        /// <summary>
        /// Adds nothing to the base checks; it exists as a distinct command type for players.
        /// </summary>
        protected override IPromise<AttackError> CanAttackDeferred(IMapObject selection)
        {
            return base.CanAttackDeferred(selection);
        }
    }
}
