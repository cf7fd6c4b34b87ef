/*
 * Builds a registry of density modifiers keyed by DataID once, at construction. It holds three
 * fixed modifiers under literal names, then one DecoTypeNearbyDensityModifier per row of the
 * near-deco-type table and one NoiseDensityModifier per row of the noise table. Callers either
 * enumerate all of them to call Init or look one up by ID.
 */
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;

namespace ToolsShared.MapGeneration
{
    public class DensityModifiersService
    {
        private Dictionary<DataID, IDensityModifier> m_densityModifiers;

        public DensityModifiersService()
        {
            InitModifiers();
        }

        public IEnumerable<IDensityModifier> GetAllModifiers()
        {
            return m_densityModifiers.Values;
        }

        public bool TryGetDensityModifier(DataID densityModifierID, out IDensityModifier densityModifier)
        {
            return m_densityModifiers.TryGetValue(densityModifierID, out densityModifier);
        }

        private void InitModifiers()
        {
            m_densityModifiers = new Dictionary<DataID, IDensityModifier>();

            // All modifiers share one dictionary, and AddDensityModifier uses Dictionary.Add. A
            // table ID equal to one of these names, or an ID present in both tables, therefore
            // throws ArgumentException and the service is never built.
            AddDensityModifier(DataID.GetOrCreate("TerrainTypeDensityModifier"), new TerrainTypeDensityModifier());
            AddDensityModifier(DataID.GetOrCreate("NotOnPOIDensityModifier"), new NotOnPOIDensityModifier());
            AddDensityModifier(DataID.GetOrCreate("NotOnDecoDensityModifier"), new NotOnDecoDensityModifier());

            AddNearDecoTypeDensityModifiers();
            AddNoiseDecoTypeDensityModifiers();
        }

        private void AddNearDecoTypeDensityModifiers()
        {
            var modifiersTable = StaticDataProvider.Get<NearDecoTypeDensityModifiersTable>();

            foreach (DataID modifierID in modifiersTable.GetIDs())
            {
                AddDensityModifier(modifierID, new DecoTypeNearbyDensityModifier(modifierID));
            }
        }

        private void AddNoiseDecoTypeDensityModifiers()
        {
            var modifiersTable = StaticDataProvider.Get<NoiseDensityModifiersTable>();

            foreach (DataID modifierID in modifiersTable.GetIDs())
            {
                AddDensityModifier(modifierID, new NoiseDensityModifier(modifierID));
            }
        }

        private void AddDensityModifier(DataID id, IDensityModifier modifier)
        {
            m_densityModifiers.Add(id, modifier);
        }
    }
}
