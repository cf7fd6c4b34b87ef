using UnityEngine;
using System;
using GameShared;

namespace GameClient
{
	/// <summary>
	/// Sends one analytics event per click, ignoring clicks less than rateLimitInterval seconds
	/// apart.
	/// </summary>
	public class SendButtonPressedAnalyticEvent : MonoBehaviour
    {
        [SerializeField]
        private ButtonName buttonName = ButtonName.Unspecified;
		[SerializeField]
		private DestinationName destinationScene = DestinationName.Unspecified;

        private DateTime lastButtonPress = DateTime.MinValue;
        private float rateLimitInterval = 1.0f;

        public void OnClick()
        {
            // If button pressed twice in a row, the first will not finish all tweening and element will not return to regular position
            if ((DateTimeService.Current.UtcNow - lastButtonPress).TotalSeconds < rateLimitInterval)
            {
                return;
            }
            // The time is stamped only when an event is sent, so clicks that are ignored do not
            // extend the wait.
            lastButtonPress = DateTimeService.Current.UtcNow;

            AnalyticEventUtils.ButtonPressed(new ButtonPress() { 
                button_id = buttonName.ToString(), 
                current_scene_type = GameModeManager.Current.CurrentMode.ToString(),
                button_destination = destinationScene.ToString()
            });
        }
    }
}
