/*
 * Builds the full set of deco placement constraints once and caches it: four fixed constraints,
 * then one near-deco-type constraint for each ID listed in the near-deco settings table.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    public class DecoConstraintsService
    {
        // Maintain cache of constraints, for performance
        ICollection<IDecoConstraint> m_constraints;

        internal ICollection<IDecoConstraint> GetAllConstraints()
        {
            // Built lazily on the first call; later calls return the same instances, so changes to
            // the settings table after that first call are not picked up.
            if (m_constraints == null)
            {
                m_constraints = BuildConstraints();
            }

            return m_constraints;
        }

        private ICollection<IDecoConstraint> BuildConstraints()
        {
            List<IDecoConstraint> decoTypeConstraints = new List<IDecoConstraint>();
            decoTypeConstraints.Add(new DoesNotOverlapDecoConstraint());
            decoTypeConstraints.Add(new NotInWaterDecoConstraint());
            decoTypeConstraints.Add(new NotOnLedgeDecoConstraint());
            decoTypeConstraints.Add(new DoesNotOverlapPOIConstraint());

            AddNearDecoTypeConstraints(decoTypeConstraints);
            return decoTypeConstraints;
        }

        private void AddNearDecoTypeConstraints(ICollection<IDecoConstraint> constraints)
        {
            var nearDecoConstraintSettingsTable = StaticDataProvider.Get<NearDecoConstraintSettingsTable>();
            // Each ID yields its own constraint instance, so the total count is four plus the
            // number of IDs in the table.
            foreach (DataID typeId in nearDecoConstraintSettingsTable.GetIDs())
            {
                constraints.Add(new NearDecoTypeDecoConstraint(typeId));
            }
        }
    }
}
