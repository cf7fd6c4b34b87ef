using GameShared;
using GameShared.Map;
using System.Collections.Generic;

namespace ToolsShared.MapGeneration
{
    /// <summary>
    /// Modifies how many assets can be spawned given their distance from an epicenter.
    /// Configured by using the floating point coordinates on the map.
    /// </summary>
    public class DistanceFromEpicenterValueModifier : LinearFalloffDistanceValueModifier
    {
        /// <summary>
        /// Stores information about the epicenters in the system.
        /// </summary>
        protected EpicenterSubset mySubset;

        /// <summary>
        /// The epicenter subset this modifier measures distances from.
        /// </summary>
        public EpicenterSubset Epicenters
        {
            get { return mySubset; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DistanceFromEpicenterValueModifier" /> class.
        /// </summary>
        /// <param name="idOfSubset">Epicenter subset DID in GameStaticData.</param>
        public DistanceFromEpicenterValueModifier(DataID idOfSubset)
        {
            // The subset is read once at construction; later changes to the static table are not
            // seen.
            mySubset = StaticDataProvider.Get<EpicenterSubsetTable>().Get(idOfSubset);
        }

        #region LinearFalloffDistanceValueModifier

        /// <summary>
        /// The epicenter list is rebuilt on every call; the subset out value is always the one
        /// loaded at construction.
        /// </summary>
        protected override IEnumerable<DynamicNodeEpicenterMetadata> GetAllEpicenters(MapRect rect, PostProcessorInputs inputs, out EpicenterSubset subset)
        {
            IEnumerable<DynamicNodeEpicenterMetadata> epicenters = CalculateEpicenters();
            subset = mySubset;
            return epicenters;
        }

        protected override float GetFalloffDistance(MapRect rect, PostProcessorInputs inputs, EpicenterSubset.EpicenterData subsetData)
        {
            return subsetData.Falloff;
        }

        /// <summary>
        /// Any epicenter ID in the subset that has no metadata entry stops generation with an
        /// exception instead of being skipped.
        /// </summary>
        private List<DynamicNodeEpicenterMetadata> CalculateEpicenters()
        {
            List<DynamicNodeEpicenterMetadata> epicenters = new List<DynamicNodeEpicenterMetadata>();
            DynamicNodeEpicenterMetadataTable nodeEpicenterMetadataTable = StaticDataProvider.Get<DynamicNodeEpicenterMetadataTable>();
            foreach (DataID id in mySubset.GetAllEpicenterIDs())
            {
                DynamicNodeEpicenterMetadata nodeEpicenter;
                if (nodeEpicenterMetadataTable.TryGet(id, out nodeEpicenter))
                {
                    epicenters.Add(nodeEpicenter);
                }
                else
                {
                    throw new System.Exception($"Invalid epicenter {id} specified in the subset {mySubset}.");
                }
            }
            return epicenters;
        }
        #endregion
    }
}
