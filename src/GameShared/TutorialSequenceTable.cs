/*
 * Looks up tutorial sequences by the event that triggers them. Each public finder passes a fixed
 * trigger type and a parameter string to FindSequenceByTriggerType. On the first lookup, that
 * method builds an index from trigger type to parameter to object keys, then yields the matching
 * objects from Objects. Verify adds a check that any vector sequence that is set names an existing
 * entry in this same table.
 */
using System.Collections.Generic;
using System.Linq;
using Turbine.Logging;
using Newtonsoft.Json;
using Turbine.Resources;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TutorialSequenceTable: StaticDataObjectTable<TutorialSequence_V1>
    {
        /// <summary>
        /// Set once the index has been built, and never reset. Entries added to Objects after the
        /// first lookup are therefore not found by any finder.
        /// </summary>
        private bool alreadyCategorized = false;
        /// <summary>
        /// Index from trigger type to parameter string to the keys of matching sequences in
        /// Objects. Only CategorizeDataUsedMostOften fills it.
        /// </summary>
        private Dictionary<TutorialTriggeredOnType, Dictionary<string, List<long>>> triggerTypeToId =
            new Dictionary<TutorialTriggeredOnType, Dictionary<string, List<long>>>();

        public IEnumerable<TutorialSequence_V1> FindSequenceByMapNode(string nodeName)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.MapNode, nodeName);
        }

        public IEnumerable<TutorialSequence_V1> FindSequenceByGameMode(string gameMode)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.GameMode, gameMode);
        }

        public IEnumerable<TutorialSequence_V1> FindSequenceByPanelType(string panelType)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.PushPanel, panelType);
        }

        /// <summary>
        /// This is an iterator method, so nothing runs, including the index build, until the caller
        /// starts enumerating. An unknown trigger type or parameter yields an empty sequence, not
        /// an error. If the trigger type is indexed, a null parameter makes the dictionary lookup
        /// throw ArgumentNullException.
        /// </summary>
        private IEnumerable<TutorialSequence_V1> FindSequenceByTriggerType(TutorialTriggeredOnType triggerType, string parameter)
        {
            CategorizeDataUsedMostOften();
            Dictionary<string, List<long>> paramToIdPair;
            if (triggerTypeToId.TryGetValue(triggerType, out paramToIdPair))
            {
                List<long> idList;
                if (paramToIdPair.TryGetValue(parameter, out idList))
                {
                    for (int i = 0; i < idList.Count; ++i)
                    {
                        // Keys are yielded in the order they were added while Objects was
                        // enumerated.
                        yield return Objects[idList[i]];
                    }
                }
            }
        }
        /// <summary>
        /// Matches on the building's DataID name and keeps sequences whose TriggeredOnValue is at
        /// most the given level. For level 3, sequences with values 1 and 3 are yielded and one
        /// with value 4 is skipped.
        /// </summary>
        public IEnumerable<TutorialSequence_V1> FindSequenceByBuildingType(DataID buildingDID, int level)
        {
            var tutorialSequences = FindSequenceByTriggerType(TutorialTriggeredOnType.BuildingLevel, buildingDID.Name);
            foreach (var tutorialSequence in tutorialSequences)
            {
                if (tutorialSequence.TriggeredOnValue <= level)
                {
                    yield return tutorialSequence;
                }
            }
        }

        public IEnumerable<TutorialSequence_V1> FindSequenceBySelection(string buildingName)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.Selection, buildingName);
        }

        public IEnumerable<TutorialSequence_V1> FindSequenceByQuest(string questName)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.Quest, questName);
        }

        public IEnumerable<TutorialSequence_V1> FindSequenceByAllegiance(string allegianceChange)
        {
            return FindSequenceByTriggerType(TutorialTriggeredOnType.Allegiance, allegianceChange);
        }

        /// <summary>
        /// Walks every object once and files its key under its trigger type and its main parameter.
        /// Objects with an empty main parameter or with trigger type None are left out of the
        /// index, so no finder can return them.
        /// </summary>
        private void CategorizeDataUsedMostOften()
        {
            if(alreadyCategorized)
            {
                return;
            }

            foreach(var objectPair in Objects)
            {
                var parameter = objectPair.Value.TriggeredOnParameter;
                if(string.IsNullOrEmpty(parameter))
                {
                    continue;
                }

                var triggerType = objectPair.Value.TriggeredOnType;
                if(triggerType == TutorialTriggeredOnType.None)
                {
                    continue;
                }

                Dictionary<string, List<long>> paramToIdPair;
                if (!triggerTypeToId.TryGetValue(triggerType, out paramToIdPair))
                {
                    // Creates the inner map the first time a trigger type is seen.
                    paramToIdPair = triggerTypeToId[triggerType] = new Dictionary<string, List<long>>();
                }

                List<long> idList;
                if (!paramToIdPair.TryGetValue(parameter, out idList))
                {
                    paramToIdPair[parameter] = idList = new List<long>();
                }
                // Several sequences can share one trigger type and parameter, and each of their
                // keys is appended to the same list.
                idList.Add(objectPair.Key);

                // The additional parameter list is used without a null check, so every sequence
                // that reaches this point needs one. Empty strings in it are skipped.
                var additionalParameterList = objectPair.Value.TriggeredOnParameterList;
                foreach (var additionalParam in additionalParameterList.Where(x => !string.IsNullOrEmpty(x)))
                {
                    if (!paramToIdPair.TryGetValue(additionalParam, out idList))
                    {
                        paramToIdPair[additionalParam] = idList = new List<long>();
                        idList.Add(objectPair.Key);
                    }
                }
            }
            // Set only after the loop finishes, so later lookups go straight to the index.
            alreadyCategorized = true;
        }

        private void AddToParamList()
        {

        }

        /// <summary>
        /// Extends the base checks. If a sequence's VectorSequence is not DataID.Invalid, it must
        /// be a key in this same table. Otherwise one error naming both sequences is added.
        /// </summary>
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
            foreach(var sequence in Objects.Values)
            {
                if (sequence.VectorSequence != DataID.Invalid)
                {
                    if (!Objects.ContainsKey(sequence.VectorSequence))
                    {
                        ec.Add(string.Format("The sequence {0} has {1} as it's vector sequence but that sequence does not exist", sequence.DID.Name, sequence.VectorSequence.Name));
                    }
                }
            }
        }
    }
}
