using UnityEngine;
using System;
using Turbine;
using Turbine.Threading.Deferrable;
using GameShared;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// Play a sound by AssetExportName as defined in Static Data
    /// 
    /// FadeMusic  -  Fade out the music while the sound plays then fade it back in
    /// FadeSpeed  -  The speed of the fade if FadeMusic is turned on. Ranging from .01 to 10 seconds
    /// </summary>
    public class SoundPlayerOnClick : MonoBehaviour
    {
        /// <summary>
        /// Plays a sound from static data, looked up by export name. An empty name makes PlaySound
        /// do nothing.
        /// </summary>
        [Tooltip("The EXPORT name of the audio to be played as it appears in static data Sound Table")]
        [SerializeField]
        protected string assetExportName;

        [Range(.01f, 10f)]
        [Tooltip("The speed of the fade if FadeMusic is turned on. Ranging from .01 to 10 seconds")]
        [SerializeField]
        protected float fadeSpeed = 0.2f;

        [Tooltip("Fade out the music while the sound plays, then fade it back in")]
        [SerializeField]
        protected bool fadeMusic;

        private DataID? assetExportDataID;
        
        protected virtual string GetAssetExportName()
        {
            return assetExportName;
        }

        private DataID AssetExportDataID
        {
            get
            {
                var assetName = GetAssetExportName();
                if (string.IsNullOrEmpty(assetName))
                {
                    return DataID.Invalid;
                }

                // The cached DataID is rebuilt whenever the name changes, since subclasses may
                // return a different name through GetAssetExportName.
                if (!assetExportDataID.HasValue || assetExportDataID.Value.Name != assetName)
                {
                    assetExportDataID = DataID.GetOrCreate(assetName);
                }

                return assetExportDataID.Value;
            }
        }

        /// <summary>
        /// This is our main responder call.  When called we simply retrieve the
        /// service and make a call to the PlaySoundDeferred method.
        /// </summary>
        public void PlaySound()
        {
            if (AssetExportDataID == DataID.Invalid)
            {
                return;
            }

            // Playback failures are logged rather than thrown, so a missing sound never breaks the
            // caller.
            Deferred.Start(() =>
            {
                return ServiceProvider.Current.GetService<AudioService>().PlaySoundDeferred(AssetExportDataID, fadeMusic, fadeSpeed)
                    .Catch((exception) => { LogManager.GetLogger<SoundPlayerOnClick>().Error("{0}", exception); });
            });
        }
    }
}
