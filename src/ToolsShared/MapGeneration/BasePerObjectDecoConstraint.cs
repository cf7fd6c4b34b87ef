using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;

namespace ToolsShared.MapGeneration
{
    // An abstract class to use to make it easier to write a deco placement constraint.
    // Each constraint has the opportunity to provide a cost for each object, a gradient giving the direction
    // in which we can vary each deco object to minimize cost, and a critical violation cost.

    internal abstract class BasePerObjectDecoConstraint : IDecoConstraint
    {
        private DataID m_constraintID = DataID.Invalid;
        private DecoObjectMetadataTable metadataTable;

        public BasePerObjectDecoConstraint()
        {
            metadataTable = StaticDataProvider.Get<DecoObjectMetadataTable>();
    }

        public virtual DataID ConstraintID
        {
            get
            {
                // the constraint ID is derived from the constraint's type name
                if (m_constraintID == DataID.Invalid)
                {
                    m_constraintID = DataID.GetOrCreate(GetType().Name);
                }

                return m_constraintID;
            }
        }
    
        // determines whether a constraint applies at all to an object, before we do anything else to it
        protected virtual bool AppliesToObject(IMapObject decoObject, DecoObjectMetadata objectMetadata)
    {
            DecoTypeMetadata typeMetadata;
            // The TryGetMetadata result is ignored, so this relies on every object type having
            // metadata.
            metadataTable.TryGetMetadata(objectMetadata.TypeID, out typeMetadata);
            return typeMetadata.Constraints.Contains(ConstraintID);
    }

        protected abstract float GetCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs);
    
        // provides the gradient for the object, and the objects that contributed to its cost
        protected abstract bool TryGetGradient(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, out HashSet<IMapObject> decoObjectsContributing, out MapCoord gradient);

        // returns the critical violation cost of the object, given the critical violators found so far.
        protected abstract float GetCriticalViolationCost(IMapObject decoObject, DecoObjectMetadata objectMetadata, DecoGenerationInputs inputs, IDictionary<IMapObject, float> criticalViolatorsSoFar);

        protected DecoObjectMetadata GetObjectMetadata(DataID id)
    {
            return metadataTable.GetObjectMetadata(id);
    }

        public float GetCosts(DecoGenerationInputs inputs, IEnumerable<IMapObject> objectsToConstrain, out IDictionary<IMapObject, float> costs)
    {
            costs = new Dictionary<IMapObject, float>();
            float totalCost = 0;
            foreach (IMapObject decoObject in objectsToConstrain)
        {
                DecoObjectMetadata objectMetadata = GetObjectMetadata(decoObject.TypeID);
                if (!AppliesToObject(decoObject, objectMetadata))
            {
                    continue;
            }

                float cost = GetCost(decoObject, objectMetadata, inputs);
                // Objects with a zero cost stay out of the dictionary but still add 0 to the
                // total, so the total and the dictionary agree.
                if (cost > 0)
                {
                    // only add the ones that currently have costs -- this means that, if the cost has been resolved,
                    // we won't incorporate information about the object again
                    costs.Add(decoObject, cost);
                }

                totalCost += cost;
        }

            return totalCost;
    }

        public float GetCriticalViolations(DecoGenerationInputs inputs, IEnumerable<IMapObject> objectsToConstrain, IDictionary<IMapObject, float> criticalViolationObjects)
    {
            float criticalViolations = 0f;
            foreach (IMapObject decoObject in objectsToConstrain)
        {
                DecoObjectMetadata objectMetadata = GetObjectMetadata(decoObject.TypeID);
                if (!AppliesToObject(decoObject, objectMetadata))
               {
                    continue;
                }

                // The dictionary is shared across constraints, so amounts add up per object and
                // later constraints can see earlier violators.
                float criticalViolationAmt = GetCriticalViolationCost(decoObject, objectMetadata, inputs, criticalViolationObjects);

                if (criticalViolationAmt > 0)
                {
                    float amtSoFar;
                    if (!criticalViolationObjects.TryGetValue(decoObject, out amtSoFar))
            {
                        amtSoFar = 0f;
                    }
                    criticalViolationObjects[decoObject] = amtSoFar + criticalViolationAmt;
                }
                criticalViolations += criticalViolationAmt;
            }

            return criticalViolations;
        }

        public void GetGradients(DecoGenerationInputs inputs, DecoConstrainedObjectsInfo optimizationState, out IDictionary<IMapObject, MapCoord> gradients)
        {
            gradients = new Dictionary<IMapObject, MapCoord>();

            foreach (IMapObject decoObject in optimizationState.ObjectsToCheckNow)
        {
                DecoObjectMetadata objectMetadata = GetObjectMetadata(decoObject.TypeID);
                if (!AppliesToObject(decoObject, objectMetadata))
            {
                    continue;
                }

                HashSet<IMapObject> decoObjectsContributing;
                MapCoord gradient;
                bool gotGradient = TryGetGradient(decoObject, objectMetadata, inputs, out decoObjectsContributing, out gradient);
                // Contributors are queued for the next pass even when this object yields no
                // gradient.
                if (decoObjectsContributing != null)
            {
                    foreach (IMapObject obj in decoObjectsContributing)
                    {
                        optimizationState.NoteObjectContributingCost(obj);
                    }
                }
                if (gotGradient)
                {
                    gradients[decoObject] = gradient;
                }
            }
        }
    }
}
