/*
 * Saves tutorial progress for each sequence in Unity PlayerPrefs and feeds it back to
 * GameShared.TutorialService at startup. Initialize starts work on the Unity task scheduler and
 * calls GetResult on it. That work reads a module index for every sequence in the static table,
 * passes the map to SetTutorialProgress, excludes incompatible sequences and subscribes
 * SaveTutorialProgress to OnModuleCompleted. After that, each completed module stores its index
 * and the sequence version, plus a completion flag once the sequence reports complete.
 * ClearProgress deletes all three keys for every sequence.
 */
using GameClient;
using GameShared;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient.Tutorial
{
	/// <summary>
	/// Class responsible for persisting Tutorial progress between sessions
	/// </summary>
	public class TutorialProgressToDisk : IInitializeService, IDisposable
	{
		/// <summary>
		/// Format strings for the three keys kept per sequence; {0} is filled with the sequence
		/// DID, so each sequence has its own key set.
		/// </summary>
		private const string PrefModuleIndexVersion = "TutorialModuleIndexVersion{0}";
		private const string PrefModuleIndex = "TutorialModuleIndex{0}";
		private const string PrefSequenceComplete = "TutorialSequenceComplete{0}";

		GameShared.TutorialService tutorialService;
		IUnityTaskScheduler unityTaskScheduler;
		public TutorialProgressToDisk(IUnityTaskScheduler unityTaskScheduler, GameShared.TutorialService tutorialService)
		{
			this.unityTaskScheduler = unityTaskScheduler;
			this.tutorialService = tutorialService;
		}

		public void Initialize()
		{
			Deferred.Start(unityTaskScheduler, () =>
			{
				// load prefs for tutorial
				TutorialSequenceTable_V2 sequenceTable = StaticDataProvider.Get<TutorialSequenceTable_V2>();
				Dictionary<DataID, int> loadedData = new Dictionary<DataID, int>();
				foreach (TutorialSequence seq in sequenceTable.Values)
				{
					// Each sequence gets one entry: int.MaxValue if its completion flag exists, -1
					// if no index for the current version is stored, and otherwise the saved
					// index. Add throws if the table yields the same DID twice.
					loadedData.Add(seq.DID, GetCurrentModuleIndexFromPrefs(seq.DID, seq.Version));
				}
				tutorialService.SetTutorialProgress(loadedData);
				// The version check is passed as a delegate; which sequences get excluded is
				// decided inside TutorialService.
				tutorialService.ExcludeIncompatibleSequences(ClientVersionUtils.VersionExceedsChangelistNumber);

				tutorialService.OnModuleCompleted += SaveTutorialProgress;
			}).GetResult();
		}

		public void Dispose()
		{
			try
			{
				// The empty catch swallows any exception thrown here, so Dispose never throws.
				tutorialService.OnModuleCompleted -= SaveTutorialProgress;
			}
			catch
			{
			}
		}

		public bool IsSequenceComplete(DataID sequenceID)
		{
			// Only the presence of the key counts; the stored value, written as 1 by
			// SaveTutorialProgress, is never read.
			if (PlayerPrefs.HasKey(String.Format(PrefSequenceComplete, sequenceID)))
			{
				return true;
			}
			return false;
		}

		private int GetCurrentModuleIndexFromPrefs(DataID sequenceID, int version)
		{

			// Check if sequence is complete
			if (IsSequenceComplete(sequenceID))
			{
				// Set to max int to mark the whole sequence as done
				return int.MaxValue;
			}

			string rowKeyVersion = String.Format(PrefModuleIndexVersion, sequenceID);
			string rowKey = String.Format(PrefModuleIndex, sequenceID);
			// A missing saved version defaults to the current one, so the sequence is treated as
			// up to date and the index lookup below returns -1 when nothing was saved. Example:
			// saved version 2 and current version 3 delete both keys and return -1; saved 4 and
			// current 3 keep the keys and load the stored index.
			int sequenceVersion = PlayerPrefs.GetInt(rowKeyVersion, version);

			// Real version is higher, drop the saved progress
			if (sequenceVersion < version)
			{
				PlayerPrefs.DeleteKey(rowKeyVersion);
				PlayerPrefs.DeleteKey(rowKey);
			}

			// Progress left is for the current version, so it's safe to load it
			return PlayerPrefs.GetInt(rowKey, -1);

		}

		private void SaveTutorialProgress(TutorialSequence sequence, int index)
		{
			PlayerPrefs.SetInt(String.Format(PrefModuleIndex, sequence.DID), index);
			PlayerPrefs.SetInt(String.Format(PrefModuleIndexVersion, sequence.DID), sequence.Version);
			if (sequence.IsComplete(index))
			{
				// No later save clears this flag. Once it is set, GetCurrentModuleIndexFromPrefs
				// returns int.MaxValue for the sequence until ClearProgress deletes the key.
				PlayerPrefs.SetInt(String.Format(PrefSequenceComplete, sequence.DID), 1);
			}
		}

		public void ClearProgress()
		{
			TutorialSequenceTable_V2 sequenceTable = StaticDataProvider.Get<TutorialSequenceTable_V2>();
			Dictionary<DataID, int> loadedData = new Dictionary<DataID, int>();
			foreach (TutorialSequence seq in sequenceTable.Values)
			{
				string rowKeyVersion = String.Format(PrefModuleIndexVersion, seq.DID);
				PlayerPrefs.DeleteKey(rowKeyVersion);
				string rowKey = String.Format(PrefModuleIndex, seq.DID);
				PlayerPrefs.DeleteKey(rowKey);
				string sequenceKey = String.Format(PrefSequenceComplete, seq.DID);
				PlayerPrefs.DeleteKey(sequenceKey);
			}
			// loadedData is never filled, so the service receives an empty progress map rather
			// than a -1 entry per sequence.
			tutorialService.SetTutorialProgress(loadedData);
		}
	}
}
