/*
 * Gathers, for one map object and one epicenter, level and density figures taken from a population
 * post-processor and the epicenter subset table. All the work happens once, in the constructor's
 * call to Init. Init first checks that the object has population settings and finds the
 * epicenter's map location. It then reads the final level at that spot and the average density
 * nearby. Expected level and falloff are only filled in when a valid subset entry exists. Any
 * early return leaves the remaining properties at zero.
 */
using System;
using GameShared;
using GameShared.Map;
using Turbine.Logging;
using ToolsShared.MapGeneration;

namespace GameClient.MapGeneration {
    public class MapObjectEpicenterEntry {
        /// <summary>
        /// This is a half-width. The sampling window runs from 10 below the center to just under 10
        /// above it on each axis, which gives 20 by 20 samples.
        /// </summary>
        private const float AVERAGE_DENSITY_DIST = 10f;
        public MapObjectEpicenterEntry(DataID mapObject, DataID epicenterID, DataID epicenterSubsetID, DynamicPopulationInfoPostProcessor postProcessor) {
            MapObject = mapObject;
            EpicenterID = epicenterID;
            EpicenterSubsetID = epicenterSubsetID;
            Log = LogManager.GetLogger<MapObjectEpicenterEntry>();
            Init(postProcessor);
        }
        public DataID MapObject{get;private set;}
        public DataID EpicenterID{get;private set;}
        public int FinalAverageLevelAtCenter{get;private set;}
        public int ExpectedAverageLevelAtCenter{get;private set;}
        public float DistancePerLevelFalloff{get;private set;}
        public float AverageDensityNearby{get;private set;}

        private DataID EpicenterSubsetID{get;set;}
        private EpicenterSubsetTable SubsetTable {
            get { return StaticDataProvider.Get<EpicenterSubsetTable>(); }
        }

        private ILogger Log{get;set;}

        private void Init(DynamicPopulationInfoPostProcessor postProcessor) {
            DynamicMapPopulationSettings populationSettings;
            // If the object has no population settings, this returns before anything is computed,
            // so every numeric property stays 0.
            if (!EpicenterReportUtils.TryGetPopulationSettings(MapObject, out populationSettings)) {
                Log.Error("No population settings found for Map object: {0}", MapObject);
                return;
            }

            var coord = EpicenterReportUtils.FindLocation(EpicenterID);

            FinalAverageLevelAtCenter = DetermineFinalLevel(coord, postProcessor);
            AverageDensityNearby = DetermineAverageDensityNearby(coord, postProcessor);

            EpicenterSubset.EpicenterData data;
            // An invalid subset ID, or a subset without this epicenter, leaves
            // ExpectedAverageLevelAtCenter and DistancePerLevelFalloff at 0, while the final level
            // and density above are kept.
            if(!EpicenterSubsetID.IsValid() || !TryGetEpicenterData(EpicenterSubsetID, out data)) {
                return;
            }
            
            ExpectedAverageLevelAtCenter = DetermineExpectedLevel(data, populationSettings);
            DistancePerLevelFalloff = DetermineFalloffPerLevel(data, ExpectedAverageLevelAtCenter);
        }

        /// <summary>
        /// A missing subset logs an error and returns false with a default result. A found subset
        /// is searched by EpicenterID, and a missing key there returns false without logging.
        /// </summary>
        private bool TryGetEpicenterData(DataID epicenterSubsetID, out EpicenterSubset.EpicenterData result) {
            EpicenterSubset epicenterSubset;

            if(!SubsetTable.TryGet(EpicenterSubsetID, out epicenterSubset)) {
                Log.Error("Error: no epicenter subset found with ID: {0}", EpicenterSubsetID);
                result = new EpicenterSubset.EpicenterData();
                return false;
            }

            return epicenterSubset.Data.TryGetValue(EpicenterID, out result);
        }

        private int DetermineFinalLevel(MapCoord coord, DynamicPopulationInfoPostProcessor postProcessor) {
            var result = postProcessor.GetResult(coord);
            return result.Level;
        }

        private int DetermineExpectedLevel(EpicenterSubset.EpicenterData data, DynamicMapPopulationSettings populationSettings) {
            float multiplier = data.StartingMultiplier;
            float maxLevel = populationSettings.MaxLevel;

            // The cast truncates toward zero. For example, a MaxLevel of 50 with a multiplier of
            // 0.45 gives 22.5, which becomes 22.
            return (int)(maxLevel * multiplier);
        }

        private float DetermineFalloffPerLevel(EpicenterSubset.EpicenterData data, int startingLevel) {
            // A starting level of 0 would mean dividing by zero, so the result is 0 instead.
            // Otherwise, for example, a total falloff of 100 over level 25 gives 4 distance per
            // level.
            if(startingLevel == 0) { return 0f; }
            var totalFalloff = data.Falloff;
            return totalFalloff/startingLevel;
        }

        private float DetermineAverageDensityNearby(MapCoord coord, DynamicPopulationInfoPostProcessor postProcessor) {
            var sum = 0f;
            var n = 0;

            var position = new MapCoord();

            for(float yCoord = coord.y - AVERAGE_DENSITY_DIST; yCoord < coord.y + AVERAGE_DENSITY_DIST; yCoord++) {
                position.y = yCoord;
                for(float xCoord = coord.x - AVERAGE_DENSITY_DIST; xCoord < coord.x + AVERAGE_DENSITY_DIST; xCoord++) {
                    position.x = xCoord;
                    float density = 0f;
                    try{
                        density = postProcessor.GetResult(position).Density;
                    } catch(IndexOutOfRangeException) {
                        density = 0;
                    }
                    sum += density;
                    // Only positive samples are counted in the divisor, so empty cells do not pull
                    // the average down. For example, 100 of 400 samples at 0.5 each gives 50 / 100
                    // = 0.5, not 50 / 400.
                    if(density > 0) { n++; }
                }
            }

            // If no sample has positive density, this returns 0 and avoids dividing by zero.
            if(n == 0) { return 0f; }

            return sum/n;
        }
    }
}
