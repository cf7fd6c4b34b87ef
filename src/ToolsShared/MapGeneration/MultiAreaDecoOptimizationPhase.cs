/*
 * Runs one gradient-descent pass per Run call over deco objects, as an inner phase of a
 * MultiPassDecoGenerationPhase that supplies the pass number. Each pass asks every constraint for
 * per-object gradients in parallel, sums them and moves the objects by the update method's vector;
 * at set intervals it also deletes the worst critical violators. Between passes the set of objects
 * to check narrows to those that received a gradient. IsDone checks costs on that subset and then
 * on all objects, and CleanUp removes all remaining critical violators and logs how many objects
 * survived. SetParent must be called before Run, IsDone or CleanUp, since they read the parent's
 * CurrentPass.
 */
using GameShared;
using GameShared.Map;
using GameShared.MapGeneration;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Stopwatch = System.Diagnostics.Stopwatch;
using Turbine;
using Turbine.Threading.Deferrable;

namespace ToolsShared.MapGeneration
{
    public class MultiAreaDecoOptimizationPhase : IDecoGenerationPhase, IInnerMultiPassDecoGenerationPhase
    {
        /// <summary>
        /// Turns a summed gradient into the actual displacement for a pass.
        /// </summary>
        private IGradientUpdateMethod m_gradientUpdateMethod;
        /// <summary>
        /// Copied into a new list at construction; every pass uses this snapshot.
        /// </summary>
        private IList<IDecoConstraint> m_constraints;

        private MultiPassDecoGenerationPhase m_parent;

        /// <summary>
        /// Objects handed to the constraints each pass. After a pass it is the key view of the
        /// summed-gradient dictionary, which does not support Remove, so code that deletes objects
        /// first copies it into a HashSet.
        /// </summary>
        private ICollection<IMapObject> m_objectsToCheck;
        /// <summary>
        /// Every live deco object in the phase's area, filled on the first Run and shrunk only by
        /// DestroyDeco.
        /// </summary>
        private HashSet<IMapObject> m_allObjects;

        /// <summary>
        /// Object count at the first Run, the baseline for the CleanUp percentages.
        /// </summary>
        private int m_totalObjectsAtStart;

        public MultiAreaDecoOptimizationPhase(IGradientUpdateMethod updateMethod)
        {
            m_gradientUpdateMethod = updateMethod;

            InitConstraints();
        }

        private void InitConstraints()
        {
            DecoConstraintsService decoConstraintsService = ServiceProvider.Current.GetRequiredService<DecoConstraintsService>();
            m_constraints = new List<IDecoConstraint>(decoConstraintsService.GetAllConstraints());
        }

        /// <summary>
        /// Builds the object sets lazily on the first call, so the same instance keeps its state
        /// across passes. Blocks until every constraint's gradients are summed and the objects have
        /// moved, so the next pass sees updated positions.
        /// </summary>
        public void Run(DecoGenerationInputs inputs)
        {
            var settings = DecoGenUtils.GetSettings(inputs);

            if (m_allObjects == null)
            {
                m_allObjects = new HashSet<IMapObject>(DecoGenUtils.GetObjectsInAreaDeferred(inputs.DecoLayer, inputs.Extents));
                m_totalObjectsAtStart = m_allObjects.Count;
            }

            if (m_objectsToCheck == null)
            {
                InitObjectsToCheck(inputs);
            }

            var totalGradients = new Dictionary<IMapObject, MapCoord>();
            StartGradientPromises(inputs, totalGradients).Then(inputs.MapGenInputs.GetTaskScheduler(), () =>
            {
                // Only objects that received a gradient from some constraint are checked in the
                // next pass.
                m_objectsToCheck = totalGradients.Keys;
                FinishPass(inputs, totalGradients);
            }).Wait().ThrowIfFailed();
        }

        private IPromise StartGradientPromises(DecoGenerationInputs inputs, IDictionary<IMapObject, MapCoord> totalGradients)
        {
            IList<IPromise> gradientsPromises = new List<IPromise>();
            foreach (var constraint in m_constraints)
            {
                // Each constraint gets its own progress tracker over the same object set, because
                // ComputeGradients advances the tracker as it runs.
                var optimizationState = new DecoConstrainedObjectsInfo(m_objectsToCheck);
                var gradientPromise = Deferred.Start(inputs.MapGenInputs.GetTaskScheduler(), () =>
                {
                    return ComputeGradients(constraint, inputs, optimizationState);
                }).Then(inputs.MapGenInputs.GetTaskScheduler(), (gradients) =>
                {
                    // Continuations for different constraints can run concurrently on the
                    // scheduler, so merging into the shared dictionary is locked.
                    lock (totalGradients)
                    {
                        AccumulateGradients(totalGradients, gradients);
                    }
                });
                gradientsPromises.Add(gradientPromise);
            }
            
            return Deferred.WhenAll(gradientsPromises);
        }

        private void FinishPass(DecoGenerationInputs inputs, IDictionary<IMapObject, MapCoord> totalGradients)
        {
            var settings = DecoGenUtils.GetSettings(inputs);

            MoveObjects(inputs, totalGradients);

            // Removal runs only on passes whose number is a multiple of
            // CriticalViolationCheckInterval, e.g. passes 5, 10 and 15 for an interval of 5. It
            // always runs after that pass's moves.
            if (m_parent.CurrentPass % settings.CriticalViolationCheckInterval == 0)
            {
                CheckAndRemoveCriticalViolations(inputs, settings.CriticalViolationRemovalFraction);
            }
        }

        /// <summary>
        /// Calls GetGradients repeatedly until the tracker reports no more objects, summing each
        /// call's results per object. The do-while makes at least one call even when the tracker
        /// starts out finished.
        /// </summary>
        private IDictionary<IMapObject, MapCoord> ComputeGradients(IDecoConstraint constraint, DecoGenerationInputs inputs, DecoConstrainedObjectsInfo optimizationState)
        {
            var totalGradients = new Dictionary<IMapObject, MapCoord>();
            do
            {
                IDictionary<IMapObject, MapCoord> gradients;
                constraint.GetGradients(inputs, optimizationState, out gradients);

                AccumulateGradients(totalGradients, gradients);

                optimizationState.UpdateAfterConstraintCallFinished();
            }
            while (optimizationState.HasMoreObjectsToCheck());
                      
            
            return totalGradients;
        }

        private void InitObjectsToCheck(DecoGenerationInputs inputs)
        {
            m_objectsToCheck = new HashSet<IMapObject>(m_allObjects);
        }

        private void CheckAndRemoveCriticalViolations(DecoGenerationInputs inputs, float fractionToRemove)
        {
            inputs.MapGenInputs.LogInfo(string.Format("Removing critical violators after pass {0}...", m_parent.CurrentPass));

            // Copied so DestroyDeco can remove from it, since the key view left by Run cannot be
            // modified.
            m_objectsToCheck = new HashSet<IMapObject>(m_objectsToCheck);
            // One dictionary is shared by all constraints, so a later constraint can see and skip
            // objects that an earlier one already flagged.
            IDictionary<IMapObject, float> allCriticalViolatorsToCost = new Dictionary<IMapObject, float>();
            foreach (var constraint in m_constraints)
            {
                constraint.GetCriticalViolations(inputs, m_objectsToCheck, allCriticalViolatorsToCost);
            }

            int numObjectsDestroyed = DestroyCriticalViolators(inputs, allCriticalViolatorsToCost, fractionToRemove);
            inputs.MapGenInputs.LogInfo(string.Format("Removed {0} critically-violating objects.", numObjectsDestroyed));
        }

        /// <summary>
        /// Removes the highest-cost fraction of violators and returns how many were destroyed.
        /// Fractions above 1 are clamped and the count truncates: 7 violators at 0.3 give 2.1, so
        /// the 2 costliest objects go. Any fraction that yields 0 removes nothing.
        /// </summary>
        private int DestroyCriticalViolators(DecoGenerationInputs inputs, IDictionary<IMapObject, float> criticalViolators, float fractionToRemove)
        {
            if (fractionToRemove > 1.0f)
            {
                fractionToRemove = 1.0f;
            }

            int numObjectsDestroyed = 0;
            var criticalViolatorsList = new List<KeyValuePair<IMapObject, float>>(criticalViolators.Count);
            foreach (var entry in criticalViolators)
            {
                criticalViolatorsList.Add(entry);
            }
            // Sorts by descending cost, so the first entries are the worst violators.
            criticalViolatorsList.Sort((lhs, rhs) => -lhs.Value.CompareTo(rhs.Value));

            int numObjectsToRemove = (int)(criticalViolatorsList.Count * fractionToRemove);
            for (int i = 0; i < numObjectsToRemove; ++i)
            {
                var objectToRemove = criticalViolatorsList[i].Key;
                DestroyDeco(objectToRemove, inputs);
                ++numObjectsDestroyed;
            }

            return numObjectsDestroyed;
        }

        /// <summary>
        /// Removes the object from the spatial layer and from both sets, so later passes and cost
        /// checks no longer see it. inputs.DecoLayer must be a GeneratedRStarTreeLayer.
        /// </summary>
        private void DestroyDeco(IMapObject decoObject, DecoGenerationInputs inputs)
        {
            ((GeneratedRStarTreeLayer)inputs.DecoLayer).RemoveObject(decoObject);
            m_allObjects.Remove(decoObject);
            m_objectsToCheck.Remove(decoObject);
        }

        /// <summary>
        /// Vector-sums per object. A key not yet present starts from default(MapCoord); otherwise
        /// the new gradient is added to the running total.
        /// </summary>
        private void AccumulateGradients(IDictionary<IMapObject, MapCoord> totalGradients, IDictionary<IMapObject, MapCoord> newGradients)
        {
            foreach (var newGradEntry in newGradients)
            {
                MapCoord perViolatingObjectGradient;
                if (!totalGradients.TryGetValue(newGradEntry.Key, out perViolatingObjectGradient))
                {
                    perViolatingObjectGradient = default(MapCoord);
                }
                perViolatingObjectGradient += newGradEntry.Value;
                totalGradients[newGradEntry.Key] = perViolatingObjectGradient;
            }
        }

        /// <summary>
        /// Each entry must be a DecoObject. After shifting and clamping to the generated map's
        /// extents, UpdateObject passes the new position to the layer before the next pass's
        /// neighbor queries.
        /// </summary>
        private void MoveObjects(DecoGenerationInputs inputs, IDictionary<IMapObject, MapCoord> gradients)
        {
            foreach (var entry in gradients)
            {
                DecoObject decoObject = entry.Key as DecoObject;
                MapCoord positionUpdateVector = m_gradientUpdateMethod.GetPositionUpdateVector(inputs, decoObject, entry.Value, m_parent.CurrentPass);
                decoObject.Shift(positionUpdateVector);
                decoObject.ClampToExtents(inputs.MapGenInputs.GeneratedMap.Extents);

                ((GeneratedRStarTreeLayer)inputs.DecoLayer).UpdateObject(decoObject);
            }
        }

        /// <summary>
        /// Does work only on every CostCheckInterval-th pass; other passes return false so the
        /// parent keeps iterating. A cheaper check on the current subset runs first. Only if it
        /// passes is the subset reset to all objects and checked again, so the phase finishes only
        /// when costs are acceptable across every object, and the next pass starts from the full
        /// set.
        /// </summary>
        public bool IsDone(DecoGenerationInputs inputs)
        {
            var settings = DecoGenUtils.GetSettings(inputs);

            if (m_parent.CurrentPass % settings.CostCheckInterval != 0)
            {
                return false;
            }

            inputs.MapGenInputs.LogInfo(string.Format("Checking costs after pass {0}...", m_parent.CurrentPass));

            var stopwatch = Stopwatch.StartNew();
            var outputInfoString = new StringBuilder();
            outputInfoString.Append("Costs: ");
            
            bool areAnyCostsTooHigh = CheckIfAnyConstraintsTooCostly(inputs, outputInfoString);
            if (!areAnyCostsTooHigh)
            {
                InitObjectsToCheck(inputs);

                areAnyCostsTooHigh = CheckIfAnyConstraintsTooCostly(inputs, outputInfoString);
            }

            stopwatch.Stop();
            long miliseconds = stopwatch.ElapsedMilliseconds;
            outputInfoString.AppendFormat(" - Took {0:F3}s.", miliseconds / 1000.0f);

            inputs.MapGenInputs.LogInfo(outputInfoString.ToString());

            return !areAnyCostsTooHigh;
        }

        /// <summary>
        /// Points the check set at m_allObjects itself and removes every critical violator
        /// (fraction 1). Example log: 200 objects at start and 180 at the end print 180/200
        /// (90.00%), Removed: 20 (10.00%).
        /// </summary>
        public void CleanUp(DecoGenerationInputs inputs)
        {
            m_objectsToCheck = m_allObjects;
            CheckAndRemoveCriticalViolations(inputs, 1);

            ReAddSomeObjects(inputs);

            int finalObjectCount = m_allObjects.Count;
            inputs.MapGenInputs.LogInfo(string.Format("Objects resolved: {0}/{1} ({2:F2}%), Removed: {3} ({4:F2}%)", finalObjectCount, m_totalObjectsAtStart,
                ((float)(finalObjectCount * 100) / m_totalObjectsAtStart), m_totalObjectsAtStart - finalObjectCount,
                ((float)((m_totalObjectsAtStart - finalObjectCount) * 100) / m_totalObjectsAtStart)
                ));
        }

        /// <summary>
        /// An object is picked when NextDouble, which lies in [0, 1), is at most the re-add
        /// fraction. A fraction of 0.2 picks about one in five objects, and 1 or more picks all of
        /// them. Each picked object is removed from the layer and added back.
        /// </summary>
        private void ReAddSomeObjects(DecoGenerationInputs inputs)
        {
            var settings = DecoGenUtils.GetSettings(inputs);
            var objReAddChance = settings.OptimizationPostprocessReAddFraction;
            if (objReAddChance <= 0)
            {
                return;
            }

            foreach (DecoObject decoObject in m_allObjects)
            {
                if (inputs.RandomGenerator.NextDouble() > objReAddChance)
                {
                    continue;
                }

                ((GeneratedRStarTreeLayer)inputs.DecoLayer).RemoveObject(decoObject);
                ((GeneratedRStarTreeLayer)inputs.DecoLayer).AddObject(decoObject);
            }
        }

        /// <summary>
        /// Runs GetCosts for all constraints in parallel on the current check set and records,
        /// under locks, each constraint's count of costed objects and its total. Blocks until all
        /// are done. The logged denominator is m_allObjects.Count even when only a subset was
        /// checked.
        /// </summary>
        private bool CheckIfAnyConstraintsTooCostly(DecoGenerationInputs inputs, StringBuilder outputInfoString)
        {
            var settings = DecoGenUtils.GetSettings(inputs);
            var totalCostPromises = new List<IPromise<float>>();
            var numObjectsWithCost = new Dictionary<IDecoConstraint, int>();
            var totalCostsPerConstraint = new Dictionary<IDecoConstraint, float>();
            foreach (var constraint in m_constraints)
            {
                IDictionary<IMapObject, float> perObjectCost;
                var promise = Deferred.Start(inputs.MapGenInputs.GetTaskScheduler(), () =>
                {
                    float totalCost = constraint.GetCosts(inputs, m_objectsToCheck, out perObjectCost);
                    lock (numObjectsWithCost)
                    {
                        numObjectsWithCost.Add(constraint, perObjectCost.Count);
                    }
                    lock (totalCostsPerConstraint)
                    {
                        totalCostsPerConstraint.Add(constraint, totalCost);
                    }
                    return totalCost;
                });
                
                totalCostPromises.Add(promise);

                
            }

            var totalCostsPromise = Deferred.WhenAll(totalCostPromises).Then(inputs.MapGenInputs.GetTaskScheduler(), (totalCosts) =>
            {
                return AreAnyCostsTooHigh(totalCosts, settings.MaxAcceptableConstraintCost);
            });

            totalCostsPromise.Wait().ThrowIfFailed();

            foreach (var constraint in m_constraints)
            {
                outputInfoString.AppendFormat("| {0}: [{1}/{2} have cost, total: {3:F3}]", constraint.GetType().Name, numObjectsWithCost[constraint], m_allObjects.Count, totalCostsPerConstraint[constraint]);
            }

            return totalCostsPromise.Result;
        }

        /// <summary>
        /// Uses a strict comparison, so a cost equal to the maximum is acceptable; an empty list
        /// gives false.
        /// </summary>
        private bool AreAnyCostsTooHigh(IList<float> costs, float maxAllowedCost)
        {
            foreach (var cost in costs)
            {
                if (cost > maxAllowedCost)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetParent(MultiPassDecoGenerationPhase parent)
        {
            m_parent = parent;
        }
    }
}
