/*
 * Shows a localized "nothing equipped" message for a slot. Setting SlotName localizes the slot
 * key, inserts it as argument {0} into the localized NOTHING_EQUIPPED format string, and writes
 * the result to the Text on the same GameObject. A null slot leaves the text as it was.
 */
using Turbine;
using Turbine.Unity;
using UnityEngine.UI;
using UnityEngine;
using GameClient;

public class SetNothingEquippedInSlot : NotificationMonoBehaviour
{
	string slotType;
	const string NOTHING_EQUIPPED = "NOTHING_EQUIPPED";
	public string SlotName
	{
		get { return slotType; }
		set
		{
			// The change notification is raised under the name "Name" rather than "SlotName".
			SetProperty(ref slotType, value, "Name");
            if (slotType != null)
            {
                string nothing = ServiceProvider.Current.GetRequiredService<LocalizationService>().Get(NOTHING_EQUIPPED);
                string slotName = ServiceProvider.Current.GetRequiredService<LocalizationService>().Get(slotType);
                string formatted = string.Format(nothing, slotName);

                GetComponent<Text>().text = formatted;
            }
		}
	}
}
