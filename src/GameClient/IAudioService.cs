using GameShared;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	/// <summary>
	/// Music and sound playback as the game calls it.
	/// </summary>
	public interface IAudioService
	{
		void SetMuted(AudioService.AudioType type, bool isMuted);

		IPromise StartOrChangeMusicDeferred();

		IPromise PlaySoundDeferred(DataID soundDataID, bool fade = false, float fadeSpeed = 0.2f);

		IPromise PlayAssociatedSoundDeferred(DataID resourceDataID, string SFXKey, bool fadeMusic = false, float fadeSpeed = 0.2f);
	}
}
