using Turbine.Unity;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// This is used to hide game objects based on slot type, typically used to hide unwanted descendents of 
    /// the root allegiance slot gameobject
    /// </summary>
	[DisallowMultipleComponent]
	public class AllegianceSlotModeMonitor : NotificationMonoBehaviour
	{
        /// <summary>
        /// Set this property in the inspector if you wish to set the game object active each time the binding changes
        /// </summary>
        public SlotType SlotTypeUI;

        /// <summary>
        /// Gets or sets the slot type binding
        /// </summary>
        SlotType slotTypeBinding;
        public SlotType SlotTypeBinding
        {
            get { return slotTypeBinding; }
            // Shows the object only when the bound slot type equals SlotTypeUI.
            set
            {
                SetProperty(ref slotTypeBinding, value, "SlotTypeBinding");
                // Not toggled outside play mode, so editor previews keep their active state.
                if (Application.isPlaying)
                {
                    gameObject.SetActive(SlotTypeUI == SlotTypeBinding);
                }
            }
        }
	}
}
