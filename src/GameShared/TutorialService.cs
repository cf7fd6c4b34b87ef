using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using GameShared;
using GameShared.ClientLogic;

namespace GameShared
{
	[Turbine.ComponentModel.Service]
	public class TutorialService :
	Turbine.ComponentModel.NotificationObject,
	IDependencyRegistration
	{
		public event Action OnOperationsEnd = null;
		public delegate void TutorialCompletedDelegate(TutorialSequence sequence, int index);
		public event TutorialCompletedDelegate OnModuleCompleted = null;
		private Turbine.Logging.ILogger logger = Turbine.Logging.LogManager.GetLogger<TutorialService>();
		private TutorialSequenceTable_V2 tutorialSequenceData = null;
		private TutorialSequenceTable_V2 TutorialSequenceData
		{
			get
			{
				if (tutorialSequenceData == null)
				{
					tutorialSequenceData = StaticDataProvider.Get<TutorialSequenceTable_V2>();
				}
				return tutorialSequenceData;
			}
		}
		
		/// <summary>
		/// Sequence ID to the index of its last completed module; a missing entry means -1.
		/// </summary>
		Dictionary<DataID, int> sequenceToModuleMapping = new Dictionary<DataID, int>();
		HashSet<DataID> completeSequences = new HashSet<DataID>();
		HashSet<DataID> incompatibleSequences = new HashSet<DataID>();

		int currentModuleIndex = 0;
		TutorialModule currentModule = null;
		TutorialSequence currentSequence = null;
		IEnumerator<TutorialStage> currentStages = null;
		TriggerEvent currentTriggerEvent = null;
		List<TriggerEvent> triggeredEvents = new List<TriggerEvent>();

		HashSet<IClientActionLogic> dependencies = new HashSet<IClientActionLogic>();

		/// <summary>
		/// Does nothing while a module is running, so callers can invoke it freely.
		/// </summary>
		public void Evaluate()
		{
			if (IsInProgress())
			{
				return;
			}

			if (!UpdateCurrentModule())
			{
				return;
			}

			PlayModule();
		}

		/// <summary>
		/// Keeps the caller's dictionary, not a copy, so CompleteModule later writes progress
		/// straight into it. Every key must exist in the sequence table, or the lookup and
		/// IsComplete fail.
		/// </summary>
		public void SetTutorialProgress(Dictionary<DataID, int> seqToModuleMapping)
		{
			sequenceToModuleMapping = seqToModuleMapping;
			completeSequences.Clear();
			foreach (var pair in sequenceToModuleMapping)
			{
				TutorialSequence sequence = TutorialSequenceData.Get(pair.Key);
				if (!sequence.IsComplete(pair.Value))
					continue;

				completeSequences.Add(sequence.DID);
			}
		}

		/// <summary>
		/// A sequence is excluded when its own version fails the check, or when a newer sequence
		/// that replaces it passes, so only the newest usable version runs.
		/// </summary>
		public void ExcludeIncompatibleSequences(Func<int, bool> compatibilityEvaluator)
		{
			incompatibleSequences.Clear();

			foreach (var sequence in TutorialSequenceData.Values)
			{
				// Check if the original sequence is compatible.
				if (!compatibilityEvaluator(sequence.Version))
				{
					incompatibleSequences.Add(sequence.DID);
				}
				else
				{
					// Check for newer sequences.
					var updatedSequence = TutorialSequenceData.FindMoreUpToDateSequence(sequence);
					if (updatedSequence != null)
					{
						// If the new sequence is compatible, mark the original one as incompatible.
						if (compatibilityEvaluator(updatedSequence.Version))
						{
							incompatibleSequences.Add(sequence.DID);
						}
					}
				}
			}
		}


		public bool IsInProgress()
		{
			return currentSequence != null;
		}

		public void ForceSaveCurrentModule()
		{
			if (!IsInProgress())
				throw new InvalidOperationException("Attempting to Force-Save Module Progress but there isn't a current module.");

			CompleteModule();
		}

		public void AddTriggeredEvent(string triggeredBy, string triggeredWith)
		{
			triggeredEvents.Add(new TriggerEvent()
			{
				TriggeredBy = triggeredBy,
				TriggeredWith = triggeredWith,
			});
		}

		private void ClearTriggeredEvents()
		{
			triggeredEvents.Clear();
		}

		/// <summary>
		/// After a trigger match only the used event is removed, leaving the rest for later
		/// evaluations. Without a match all pending events are dropped before falling back to
		/// conditions.
		/// </summary>
		private bool UpdateCurrentModule()
		{
			if (UpdateCurrentModuleFromTrigger())
			{
				triggeredEvents.Remove(currentTriggerEvent);
				return true;
			}
			else
			{
				ClearTriggeredEvents();
				return UpdateCurrentModuleFromConditions();
			}
		}

		private bool UpdateCurrentModuleFromTrigger()
		{
			// Does not stop at the first match; later events and sequences overwrite the choice,
			// so the last match wins and priority is ignored. One event that throws skips only the
			// rest of that event.
			foreach (var evt in triggeredEvents)
			{
				try
				{
					foreach (TutorialSequence sequence in TutorialSequenceData.Values)
					{
						TutorialModule module;
						int moduleIndex;
						// If we were not able to get the total module number, the sequence
						// is still locked, or already complete; we can not run it.
						if (!TryGetModuleFromSequence(sequence, out module, out moduleIndex))
							continue;

						// If we are dealing with a regular tutorial; see if this
						// event triggers the start of a new module.
						if (!module.DoesMeetTriggerCondition(evt.TriggeredBy, evt.TriggeredWith))
						{
							continue;
						}
						// Let's run this module.
						currentModuleIndex = moduleIndex;
						currentModule = module;
						currentSequence = sequence;
						currentTriggerEvent = evt;
					}
				}
				catch (Exception e)
				{
					logger.Error("Exception while playing a triggered sequence: {0}", e);
				}
			}

			return currentSequence != null;
		}

		private bool UpdateCurrentModuleFromConditions()
		{
			foreach (TutorialSequence sequence in TutorialSequenceData.Values)
			{
				try
				{
					int moduleIndex;
					TutorialModule module;
					// If we were not able to get the total module number, the sequence
					// is still locked, or already complete; we can not run it.
					if (!TryGetModuleFromSequence(sequence, out module, out moduleIndex))
						continue;

					// If the conditions of this module are not met; ignore it.
					if (!module.DoesMeetConditions())
						continue;

					// If we already have a sequence and it's priority is higher than the
					// one we just found, ignore it.
					if (currentSequence != null && sequence.Priority < currentSequence.Priority)
						continue;

					currentModuleIndex = moduleIndex;
					currentModule = module;
					currentSequence = sequence;
				}
				catch (Exception e)
				{
					logger.Error("Exception while finding a tutorial module: {0}", e);
				}
			}

			return currentSequence != null;
		}

		private bool TryGetModuleFromSequence(TutorialSequence sequence, out TutorialModule module, out int moduleIndex)
		{
			module = null;
			moduleIndex = -1;
			// If we were not able to get the total module number, the sequence 
			// is still locked, or already complete; we can not run it.
			if (incompatibleSequences.Contains(sequence.DID))
				return false;

			if (completeSequences.Contains(sequence.DID))
				return false;

			int lastIndex = GetLastCompletedModuleIndex(sequence.DID);
			// If we completed all modules of this sequence, we can not run it.
			if (sequence.IsComplete(lastIndex))
				return false;

			// Since we know that we have more modules, run the next one.
			moduleIndex = lastIndex + 1;
			// Next module to run is the one after the last completed index, e.g. -1 gives module
			// 0.
			module = sequence.GetModuleByIndex(moduleIndex);
			return true;
		}

		private void PlayModule()
		{
			var moduleToPlay = currentSequence.GetModuleByIndex(currentModuleIndex);
			var stages = moduleToPlay.Stages;
			currentStages = stages.GetEnumerator();
			currentStages.Reset();
			// A module with no stages ends at once, and the next one is picked.
			if (currentStages.MoveNext())
			{
				PlayNextStage();
			}
			else
			{
				CompleteModule();
				Reevaluate();
			}
		}

		private void PlayNextStage()
		{
			if (!IsInProgress())
			{
				logger.Error("Attempted to play tutorial stage but finish has already been called.");
				HaltOperations();
				return;
			}

			try
			{
				// CompleteStage is the callback, so playback goes on only when the action reports
				// it is finished. It can run synchronously and recurse.
				currentStages.Current.RunAction(this, new Action(CompleteStage));
			}
			catch(Exception e)
			{
				HandleFailedStage(e);
			}
		}

		private void HandleFailedStage(Exception actionException)
		{
			// Marks the whole sequence incompatible so it is not picked again this session.
			incompatibleSequences.Add(currentSequence.DID);
			this.logger.Error("Exception while playing a tutorial module: {0}", actionException);
			try
			{
				// HaltOperations runs only once the stage's cleanup reports it is finished, or at
				// once if cleanup throws.
				currentStages.Current.Cleanup(this.HaltOperations);
			}
			catch (Exception ex)
			{
				logger.Error("Exception while cleaning up a tutorial module: {0}", ex);
				HaltOperations();
			}
		}

		private void CompleteStage()
		{
			bool lastStageJustComplete = !currentStages.MoveNext();
			// If we just finished our last stage complete our module.
			if (lastStageJustComplete)
			{
				// For SaveManually sequences progress is recorded only by ForceSaveCurrentModule,
				// so the module repeats until it is saved.
				if (!currentSequence.SaveManually)
					CompleteModule();

				// Reevaluate whether we should automatically start the next module.
				Reevaluate();
			}
			// If the conditions are no longer fulfilled, finish the module.
			else if (currentTriggerEvent != null && !currentModule.DoesMeetTriggerCondition(currentTriggerEvent.TriggeredBy, currentTriggerEvent.TriggeredWith))
			{
				// Reevaluate whether we should automatically start the next module.
				Reevaluate();
			}
			else if(currentTriggerEvent == null && !currentModule.DoesMeetConditions())
			{
				// Reevaluate whether we should automatically start the next module.
				Reevaluate();
			}
			// Otherwise continue with the next stage.
			else
				PlayNextStage();
		}

		private void CompleteModule()
		{
			// Writes into the dictionary given to SetTutorialProgress, so the caller sees the
			// update.
			sequenceToModuleMapping[currentSequence.DID] = currentModuleIndex;
			if(currentSequence.IsComplete(currentModuleIndex))
			{
				completeSequences.Add(currentSequence.DID);
			}

			// Listener exceptions are logged so they cannot stop the tutorial flow.
			try
			{
				if (OnModuleCompleted != null)
					OnModuleCompleted(currentSequence, currentModuleIndex);
			}
			catch (Exception e)
			{
				logger.Error("OnModuleComplete invocation threw an exception: {0}", e);
			}
		}

		/// <summary>
		/// currentModuleIndex is left as it is; it is always set again before the next play.
		/// </summary>
		private void HaltOperations()
		{
			currentModule = null;
			currentSequence = null;
			currentStages = null;
			currentTriggerEvent = null;
			ResolveDependencies();

			if (OnOperationsEnd != null)
				OnOperationsEnd();
		}

		private void Reevaluate()
		{
			HaltOperations();
			Evaluate();
		}

		private int GetLastCompletedModuleIndex(DataID sequenceID)
		{
			int moduleIndex = -1;
			if (!sequenceToModuleMapping.TryGetValue(sequenceID, out moduleIndex))
			{
				return -1;
			}
			return moduleIndex;
		}

		public void RegisterDependency(IClientActionLogic logic)
		{
			dependencies.Add(logic);
		}

		public void DeregisterDependency(IClientActionLogic logic)
		{
			dependencies.Remove(logic);
		}

		private void ResolveDependencies()
		{
			if (dependencies.Count == 0) return;
			IClientActionLogic[] dependencyArray = new IClientActionLogic[dependencies.Count];
			// Copies the set first because Cleanup may call DeregisterDependency and change the
			// set during the loop.
			dependencies.CopyTo(dependencyArray);
			foreach (var dependency in dependencyArray)
			{
				dependency.Cleanup(() => { });
			}
			dependencies.Clear();
		}

		public void ForceHaltOperations()
		{
			HaltOperations();
		}

		private class TriggerEvent
		{
			public string TriggeredBy;
			public string TriggeredWith;
		}
	}
}
