/*
 * Plays sound effects and per-game-mode music through AudioSource components added to a shared
 * host object. The constructor creates one looping music source and subscribes to game mode
 * transitions. Each transition looks up the music for the new mode's name and swaps the clip only
 * if it differs. Sound effects are resolved from a DataID or a resource association and assigned a
 * pooled SFX source, then their clip is fetched from an asset bundle and played, optionally
 * ducking the music with a coroutine for the clip's length. Mute flags are stored in PlayerPrefs
 * per AudioType, applied to existing sources, and read by every new source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Unity;
using GameShared;
using static Turbine.Guard;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;

namespace GameClient
{
	[Service]
	public class AudioService : NotificationObject, IAudioService
	{
		public enum AudioType
		{
			SFX,
			Music
		}

		/// <summary>
		/// Seconds for a full volume ramp: MusicFader changes volume by deltaTime / fadeSpeed each
		/// frame, so 0.2 takes about 0.2 s to go from 1 to 0.
		/// </summary>
		private const float defaultFadeSpeed = 0.2f;
		private const float defaultVolume = 1f;

		private Turbine.Logging.ILogger Log;
		private AudioSource musicSource;
		private GameModeManager gameModeManager;
		private SoundTable soundTable;
		private SoundAssociationTable sat;

		/// <summary>
		/// Every source made by CreateNewAudioSource is registered here by type, including the
		/// music source, so SetMuted reaches music as well.
		/// </summary>
		private Dictionary<AudioType, List<AudioSource>> typeToSource = new Dictionary<AudioType, List<AudioSource>>();

		/// <summary>
		/// Pool cap per type; once it is reached and all sources are busy, GetAudioSource reuses
		/// playing sources in rotation.
		/// </summary>
		private const int audioSourceMaxCount = 5;
		private int audioSourceIndex;
		private Coroutine fadeCoroutine;

		public AudioService(GameModeManager manager)
		{
			Log = LogManager.GetLogger<AudioService>();
			// Nothing shown calls GetAudioSource for Music, so this source is the only entry in
			// the Music list.
			musicSource = CreateNewAudioSource(AudioType.Music);
			musicSource.loop = true;
			gameModeManager = manager;
			gameModeManager.GameModeTransitionComplete += HandleMusicChange;
			sat = StaticDataProvider.Get<SoundAssociationTable>();
			soundTable = StaticDataProvider.Get<SoundTable>();
		}

		public static bool IsMuted(AudioType type)
		{
			// A missing key reads as 0, so both types start unmuted; the key embeds the enum name,
			// such as IS_MUTED_SFX.
			return PlayerPrefs.GetInt(string.Format("IS_MUTED_{0}", type), 0) > 0;
		}

		public void SetMuted(AudioType type, bool isMuted)
		{
			PlayerPrefs.SetInt(string.Format("IS_MUTED_{0}", type), isMuted ? 1 : 0);
			// Sources created later pick up the stored flag in CreateNewAudioSource, so both the
			// pref and the live sources have to be updated.
			PerformOperation(type, (source) => source.mute = isMuted);
		}

		private void HandleMusicChange(object i_sender, EventArgs i_args)
		{
			// An event handler cannot hand back the promise, so failures are logged here instead.
			StartOrChangeMusicDeferred().Catch((exc) => Log.Error("Failed to change music: {0}", exc));
		}
			
		public IPromise StartOrChangeMusicDeferred()
		{
			return Deferred.StartWaitFor(() =>
			{
				// Music is looked up by the mode's ToString name; a mode with no entry resolves
				// successfully and leaves the current track playing.
				string gameModeName = gameModeManager.CurrentMode.ToString();
				Sound music = GetMusic(gameModeName);
				if (music == null)
				{
					Log.Debug("No music specified for {0}.", gameModeName);
					return Promise.Success;
				}

				return PlayMusicFromAssetBundleDeferred(music);
			});
		}

		public IPromise PlaySoundDeferred(DataID soundDataID, bool fade = false, float fadeSpeed = defaultFadeSpeed)
		{
			// Both branches return a promise; anything thrown while starting the deferred work is
			// logged and turned into a failed promise.
			try
			{
				return Deferred.StartWaitFor(() =>
				{
					Argument.IsTrue(soundDataID.IsValid(), "soundDataID", "Sound DataID is invalid!");
					Sound sound = GetSound(soundDataID);
					// A null sound or one without a filename stops here, before any asset fetch.
					State.IsTrue(sound != null && !string.IsNullOrEmpty(sound.Filename), "{0} is not a valid sound name!", soundDataID.Name);

					return PlayDeferred(sound, fade, fadeSpeed);
				});
			}
			catch (Exception exc)
			{
				Log.Error("{0}", exc);
				return Promise.FromException(exc);
			}
		}

		public IPromise PlayAssociatedSoundDeferred(DataID resourceDataID, string SFXKey, bool fadeMusic = false, float fadeSpeed = defaultFadeSpeed)
		{
			return Deferred.StartWaitFor(() =>
			{
				Sound sound = sat.GetSoundAssociationForID(resourceDataID, SFXKey);
				State.IsNotNull(sound, "Failed to get associated sound for {0} with key {1}", resourceDataID.Name, SFXKey);

				// Failures here are logged by the Catch below, unlike PlaySoundDeferred, which
				// leaves that to its caller.
				return PlayDeferred(sound, fadeMusic, fadeSpeed);
			}).Catch((exception) => Log.Error("Failed to play sound for {0} with key {1}", resourceDataID.Name, SFXKey, exception));
		}

		private IPromise PlayDeferred(Sound sound, bool fadeMusic = false, float fadeSpeed = defaultFadeSpeed)
		{
			// Detaches this sound's clip from any SFX source that already holds it, matching by
			// file name without extension.
			StopRepeatedSounds(sound);

			AudioSource source = GetAudioSource(AudioType.SFX);
			return PlaySoundFromAssetBundleDeferred(sound, source, fadeMusic, fadeSpeed);
		}
			
		private bool ShouldFade(Sound sound, bool fade)
		{
			// Precedence: muted SFX never duck music, Always and Never override the caller's flag,
			// and otherwise the caller decides.
			if (IsMuted(AudioService.AudioType.SFX))
			{
				return false;
			}
			if (sound.SuppressMusic == Sound.SuppressionType.Always)
				return true;
			if (sound.SuppressMusic == Sound.SuppressionType.Never)
				return false;
			return fade;
		}

		private IPromise PlaySoundFromAssetBundleDeferred(Sound sound, AudioSource source, bool fadeMusic, float fadeSpeed)
		{
			return AssetBundleUtils.FetchAssetDeferred<AudioClip>(sound.Filename).Then(loadedAudio => {
				source.clip = loadedAudio;
				// A fadeSpeed of zero or less skips ducking, which also keeps MusicFader from
				// dividing by zero.
				if (ShouldFade(sound, fadeMusic) && fadeSpeed > 0f)
				{
					FadeOutMusic(fadeSpeed, source.clip.length);
				}
				source.Play();
			}).Always((exception) => 
			{
				if(exception != null)
				{
					Log.Error("Failed to play sound {0}: {1}", sound.Filename, exception.ToString());
				}
			});
		}

		private IPromise PlayMusicFromAssetBundleDeferred(Sound music)
		{
			return AssetBundleUtils.FetchAssetDeferred<AudioClip>(music.Filename).Then(loadedAudio => {
				// Comparing clips means a mode change that maps to the same track keeps it playing
				// without a restart.
				if (musicSource.clip != loadedAudio)
				{
					musicSource.Stop();
					musicSource.clip = loadedAudio;
					musicSource.Play();
				}
			}).Always((exception) => 
		    {
				if(exception != null)
				{
					Log.Error("Failed to play {0}: {1}", music.Filename, exception.Message);
				}
			});
		}

		private Sound GetMusic(string gameModeName)
		{
			return soundTable.GetMusic(gameModeName);
		}

		private Sound GetSound(DataID soundID)
		{
			Sound sound = soundTable.GetSound(soundID);
			if (sound == null)
			{
				Log.Error(string.Format("Could not retrieve '{0}' from Sound Table.", soundID.Name));
				// The null reaches the State check in PlaySoundDeferred, which rejects the sound.
				return null;	
			}
			return sound;
		}
		
		private void FadeOutMusic(float fadeSpeed, float soundLength)
		{
			// Only one fade runs at a time; a new one restarts the timer from the current volume
			// rather than from full.
			if (fadeCoroutine != null)
			{
				MonoBehaviourHost.Instance.StopCoroutine(fadeCoroutine);
			}

			fadeCoroutine = MonoBehaviourHost.Instance.StartCoroutine(MusicFader(fadeSpeed, soundLength));
		}

		/// <summary>
		/// Example with fadeSpeed 0.2 and a 1 s clip: volume drops to about 0 within 0.2 s, stays
		/// there until 1 s has passed, then climbs back over about 0.2 s.
		/// </summary>
		private IEnumerator MusicFader(float fadeSpeed, float soundLength)
		{
			float timer = soundLength;
			while (timer > 0f)
			{
				if (musicSource.volume > 0f)
				{
					musicSource.volume -= (Time.deltaTime / fadeSpeed);
				}

				timer -= Time.deltaTime;
				yield return null;
			}

			while (musicSource.volume < defaultVolume)
			{
				musicSource.volume += (Time.deltaTime / fadeSpeed);
				yield return null;
			}

			// Snaps any overshoot from the last step back to exactly full volume.
			musicSource.volume = defaultVolume;
			fadeCoroutine = null;
		}
	
		private void PerformOperation(AudioType type, Action<AudioSource> operation)
		{
			List<AudioSource> sources;
			// A type with no sources yet makes this a no-op.
			if (!typeToSource.TryGetValue(type, out sources)) { return; }

			for (int i = 0; i < sources.Count; i++)
			{
				operation(sources[i]);
			}
		}

		private void StopRepeatedSounds(Sound sound)
		{
			string soundFilename = Path.GetFileNameWithoutExtension(sound.Filename);
			PerformOperation(AudioType.SFX, (source) =>
			{
				if (source.clip != null && source.clip.name == soundFilename)
				{
					source.clip = null;
				}
			});
		}

		private AudioSource GetAudioSource(AudioType type)
		{
			AudioSource nonplayingSource = null;
			// If several sources are idle, the last one in list order is chosen.
			PerformOperation(type, (source) => { if (!source.isPlaying) { nonplayingSource = source; } });
			
			if (nonplayingSource != null) { return nonplayingSource; }

			// Below the cap a new source is added; at the cap the index advances, for example from
			// 4 to (4 + 1) % 5 = 0, and that busy source is reused.
			if (!typeToSource.ContainsKey(type) || typeToSource[type].Count < audioSourceMaxCount)
			{
				return CreateNewAudioSource(type);
			}

			audioSourceIndex = (audioSourceIndex + 1) % typeToSource[type].Count;
			return typeToSource[type][audioSourceIndex];
		}

		private AudioSource CreateNewAudioSource(AudioType type)
		{
			// Sources are added to the host object and nothing here removes them.
			AudioSource newSource = MonoBehaviourHost.Instance.gameObject.AddComponent<AudioSource>();
			newSource.mute = IsMuted(type);

			if (!typeToSource.ContainsKey(type)) { typeToSource.Add(type, new List<AudioSource>()); }
			typeToSource[type].Add(newSource);

			return newSource;
		}
	}
}
