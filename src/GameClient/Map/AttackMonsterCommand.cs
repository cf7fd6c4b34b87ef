/*
 * Monster attack variant: it rejects a null selection with NodeIsNull and a full march count with
 * OutOfMarches before the shared distance and troop checks, and it pops the top panel when the
 * base CanMarch refuses.
 */
namespace GameClient.Map
{
    using GameShared.Combat;
    using GameShared.Map;
    using Turbine;
    using Turbine.Threading.Deferrable;

    /// <summary>
    /// Handles common logic triggered when initiating an attack
    /// </summary>
    public class AttackMonsterCommand : AttackCommandBase
    {
        protected override IPromise<AttackError> CanAttackDeferred(IMapObject selection)
        {
            // Is not a player node, so assume a monster node
            if (selection == null)
            {
                return Promise<AttackError>.FromValue(AttackError.NodeIsNull);
            }

            // Execute already checked the cap through CanMarch, so this only changes the outcome
            // if the march count rises while the army model check is pending.
            if (MyMarchesCache.Current.AtMaxMarchCount())
            {
                return Promise<AttackError>.FromValue(AttackError.OutOfMarches);
            }

            return base.CanAttackDeferred(selection);
        }

        protected override bool CanMarch()
        {
            bool result = base.CanMarch();
            if (result == false)
            {
                ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PopPanel();
            }
            return result;
        }
    }
}
