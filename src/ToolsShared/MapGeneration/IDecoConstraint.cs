/*
 * Contract for a decoration constraint over map objects: a float total with per-object costs, a
 * float result while filling a caller-supplied dictionary of critical violations, and per-object
 * MapCoord gradients.
 */
using System.Collections.Generic;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    internal interface IDecoConstraint
    {
        float GetCosts(DecoGenerationInputs inputs, IEnumerable<IMapObject> objectsToConstrain, out IDictionary<IMapObject, float> costs);

        float GetCriticalViolations(DecoGenerationInputs inputs, IEnumerable<IMapObject> objectsToConstrain, IDictionary<IMapObject, float> criticalViolationObjects);

        void GetGradients(DecoGenerationInputs inputs, DecoConstrainedObjectsInfo optimizationState, out IDictionary<IMapObject, MapCoord> gradients);
    }
}
