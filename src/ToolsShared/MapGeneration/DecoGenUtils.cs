/*
 * Looks up deco metadata from the static data table and turns it into generation values: metadata
 * per type and per object, the largest radius across object types, and a density value at a map
 * point. Each checked lookup throws KeyNotFoundException or Exception as soon as a table, type or
 * object is missing, so on those paths callers get a result or an exception, not a null. Density
 * is computed in two steps: GetDensityModifiers resolves the type's modifier IDs once through the
 * DensityModifiersService, and ComputeDesiredDensityAt multiplies their results at each
 * coordinate. GetObjectsInAreaDeferred turns a deferred layer query into a blocking call.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    public class DecoGenUtils
    {
        /// <summary>
        /// Resolves the metadata for inputs.DecoType. GetObjectMetadata(inputs, ...) and
        /// GetDensityModifiers start from this lookup, so a missing table or type makes them fail
        /// the same way.
        /// </summary>
        public static DecoTypeMetadata GetTypeMetadata(DecoGenerationInputs inputs)
        {
            DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
            if (metadataTable == null)
            {
                throw new KeyNotFoundException("Error: No deco metadata table found.");
            }

            DecoTypeMetadata typeMetadata;
            if (!metadataTable.TryGetMetadata(inputs.DecoType, out typeMetadata))
            {
                throw new KeyNotFoundException("Error: Could not find metadata for " + inputs.DecoType);
            }

            return typeMetadata;
        }

        /// <summary>
        /// Searches only the objects of inputs.DecoType, so this throws for an object ID that is
        /// registered under a different deco type.
        /// </summary>
        public static DecoObjectMetadata GetObjectMetadata(DecoGenerationInputs inputs, DataID objectID)
        {
            DecoTypeMetadata typeMetadata = GetTypeMetadata(inputs);
            DecoObjectMetadata objectMetadata;

            if (!typeMetadata.TryGetMetadata(objectID, out objectMetadata))
            {
                throw new KeyNotFoundException("Error: No metadata found for object " + objectID);
            }
            return objectMetadata;
        }

        /// <summary>
        /// Blocks the calling thread until the layer's query finishes. ThrowIfFailed turns a failed
        /// promise into an exception before Result is read. Each call passes a new list, so results
        /// from separate queries are not mixed.
        /// </summary>
        public static IEnumerable<IMapObject> GetObjectsInAreaDeferred(IMapLayer layer, MapRect area)
        {
            IPromise<IEnumerable<IMapObject>> deferTask = layer.GetObjectsInAreaDeferred(area, new List<IMapObject>());
            deferTask.Wait().ThrowIfFailed();

            return deferTask.Result;
        }

        public static IDecoLayerMapGenSettings GetSettings(DecoGenerationInputs inputs)
        {
            return inputs.MapGenInputs.Settings.GetLayerSettings<IDecoLayerMapGenSettings>();
        }

        public static DecoObjectMetadata GetObjectMetadata(DataID id)
        {
            DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
            return metadataTable.GetObjectMetadata(id);
        }

        /// <summary>
        /// Walks every object of every listed type and keeps the largest radius value. An empty
        /// sequence, or types with no objects, returns 0.
        /// </summary>
        public static float GetMaxRadiusOfObjectTypes(IEnumerable<DataID> objectTypes)
                        {
                            float maxRadius = 0;
                            DecoObjectMetadataTable metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();

                            foreach (DataID typeID in objectTypes)
                            {
                                DecoTypeMetadata decoTypeMetadata;
                                if (!metadataTable.TryGetMetadata(typeID, out decoTypeMetadata))
                                    throw new Exception("Error: No metadata found for type " + typeID.Name);

                                foreach (DataID objectID in decoTypeMetadata.GetObjectIDs())
                                {
                    DecoObjectMetadata objectMetadata;
                    if (!decoTypeMetadata.TryGetMetadata(objectID, out objectMetadata))
                                        throw new KeyNotFoundException("Error: No metadata for object " + objectID.Name);

                                    maxRadius = Math.Max(maxRadius, objectMetadata.MinRadius);
                                }
                            }

                            return maxRadius;
                        }
        /// <summary>
        /// Modifiers keep the order of typeMetadata.DensityModifiers. The first ID that can't be
        /// resolved throws, and no partial list is returned.
        /// </summary>
        public static IEnumerable<IDensityModifier> GetDensityModifiers(DecoGenerationInputs inputs)
        {
            DecoTypeMetadata typeMetadata = GetTypeMetadata(inputs);

            List<IDensityModifier> modifiers = new List<IDensityModifier>();
            foreach (DataID modifierID in typeMetadata.DensityModifiers)
            {
                IDensityModifier modifier = GetDensityModifier(modifierID);
                modifiers.Add(modifier);
            }

            return modifiers;
        }

        public static IDensityModifier GetDensityModifier(DataID densityModifierID)
        {
            var densityModifiersService = ServiceProvider.Current.GetRequiredService<DensityModifiersService>();
            IDensityModifier densityModifier;
            if (!densityModifiersService.TryGetDensityModifier(densityModifierID, out densityModifier))
            {
                throw new Exception("Error: No density modifier found with ID " + densityModifierID);
            }

            return densityModifier;
        }

        /// <summary>
        /// Starts from 1.0 and multiplies in each modifier's value, so modifiers combine
        /// multiplicatively. For example, multipliers 0.5, 2 and 0.25 give 0.25, a single
        /// multiplier of 0 zeroes the result, and an empty sequence leaves 1.0.
        /// </summary>
        public static float ComputeDesiredDensityAt(DecoGenerationInputs inputs, MapCoord coord, IEnumerable<IDensityModifier> modifiers)
        {
            float defaultDensity = 1.0f;

            // Run the modifiers to determine desired density at point
            foreach (IDensityModifier modifier in modifiers)
            {
                defaultDensity *= modifier.ComputeDensityMultiplierAt(inputs, coord);
            }

            return defaultDensity;
        }
    }
}
