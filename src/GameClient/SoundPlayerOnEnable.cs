using UnityEngine;
using Turbine;
using Turbine.Threading.Deferrable;
using GameShared;
using Turbine.Logging;

namespace GameClient
{
    /// <summary>
    /// Play a sound by AssetExportName as defined in Static Data when the
    /// game object comes online.
    /// </summary>
    public class SoundPlayerOnEnable : SoundPlayerOnClick
    {
        /// <summary>
        /// Invoke the play sound method upon startup
        /// </summary>
        void OnEnable()
        {
            // Plays on each activation, so toggling the object off and on plays the sound again.
            PlaySound();
        }

    }

}
