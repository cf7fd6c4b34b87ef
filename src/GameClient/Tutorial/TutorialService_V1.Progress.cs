using System;
using GameShared;
using UnityEngine;

namespace GameClient.Tutorial
{
    /// <summary>
    /// Where a tutorial sequence stands, kept in PlayerPrefs per sequence: not started (no value),
    /// the last module finished, or complete; and, for repeatable sequences, when their cooldown ends.
    /// </summary>
    public partial class TutorialService_V1
    {
        private static string ProgressKey(TutorialSequence_V1 sequence)
        {
            return string.Format(TutorialProgressLocalDiskKey, sequence.DID.Name);
        }

        private static string CooldownKey(TutorialSequence_V1 sequence)
        {
            return string.Format(TutorialCooldownLocalDiskKey, sequence.DID.Name);
        }

        public bool IsTutorialComplete(TutorialSequence_V1 sequence)
        {
            return PlayerPrefs.GetString(ProgressKey(sequence), TutorialNotStartedPrefValue) == TutorialCompletePrefValue;
        }

        public void SaveTutorialSequence(TutorialSequence_V1 sequence)
        {
            PlayerPrefs.SetString(ProgressKey(sequence), TutorialCompletePrefValue);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The last module of the sequence the player finished, or DataID.Invalid when none.
        /// </summary>
        private DataID GetTutorialProgress(TutorialSequence_V1 sequence)
        {
            string progress = PlayerPrefs.GetString(ProgressKey(sequence), TutorialNotStartedPrefValue);
            if (progress == TutorialNotStartedPrefValue || progress == TutorialCompletePrefValue)
            {
                return DataID.Invalid;
            }
            return DataID.GetOrCreate(progress);
        }

        private void SaveTutorialProgress(TutorialSequence_V1 sequence, TutorialModule_V1 module)
        {
            PlayerPrefs.SetString(ProgressKey(sequence), module.DID.Name);
            PlayerPrefs.Save();
        }

        private bool IsTutorialOnCooldown(TutorialSequence_V1 sequence)
        {
            string key = CooldownKey(sequence);
            if (!PlayerPrefs.HasKey(key))
            {
                return false;
            }
            return DateTimeService.Current.UtcNow < PlayerPrefsExtensions.GetDateTime(key);
        }

        /// <summary>
        /// The sequence may run again once its repeat cooldown (in seconds) has passed.
        /// </summary>
        private void SetTutorialSequenceCooldown(TutorialSequence_V1 sequence)
        {
            PlayerPrefsExtensions.SetDateTime(CooldownKey(sequence), DateTimeService.Current.UtcNow.AddSeconds(sequence.RepeatCooldown));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Forgets every sequence's progress, completion and cooldown.
        /// </summary>
        public static void ClearProgress()
        {
            foreach (TutorialSequence_V1 sequence in StaticDataProvider.Get<TutorialSequenceTable>().Values)
            {
                PlayerPrefs.DeleteKey(ProgressKey(sequence));
                PlayerPrefs.DeleteKey(CooldownKey(sequence));
            }
            PlayerPrefs.Save();
        }
    }
}
