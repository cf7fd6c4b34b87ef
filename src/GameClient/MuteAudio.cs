/*
 * Toggle button for muting one audio category. Toggle flips that category's mute state through the
 * AudioService obtained from the current service provider. UpdateGraphic then recolours the button
 * image and its circle from the static mute state: the "off" colours when muted, the "on" colours
 * otherwise. Start applies the colours once so the button matches the stored state on load.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    public class MuteAudio : MonoBehaviour
    {
        [SerializeField]
        private Image img;
        [SerializeField]
        private Image circleImg;
        [SerializeField]
        private AudioService.AudioType type = AudioService.AudioType.Music;

        [SerializeField]
        private Color toggleOn = new Color();
        [SerializeField]
        private Color toggleOff = new Color();
        [SerializeField]
        private Color circleOn = new Color();
        [SerializeField]
        private Color circleOff = new Color();
        void Start()
        {
            UpdateGraphic();
        }

        public void Toggle()
        {
            AudioService audioService = Turbine.ServiceProviderExtensions.GetService<AudioService>(Turbine.ServiceProvider.Current);
            // Mute state is read through the static IsMuted and written through the service
            // instance, so both must refer to the same stored state for the toggle to flip.
            audioService.SetMuted(type, !AudioService.IsMuted(type));
            UpdateGraphic();
        }

        /// <summary>
        /// Both images must be assigned in the inspector, or setting their colours throws.
        /// </summary>
        private void UpdateGraphic()
        {
            if(AudioService.IsMuted(type))
            {
                img.color = toggleOff;
                circleImg.color = circleOff;
            }
            else
            {
                img.color = toggleOn;
                circleImg.color = circleOn;
            }
        }
    }
}
