/*
 * Button variant of the ripcord controller. Rather than hiding the object, it sets the button's
 * interactable flag from the ripcord model. It rechecks whenever a UICommand on the same object
 * raises a property change, and it unsubscribes on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.ComponentModel;
using GameShared;
using Turbine.Unity.UI;

[RequireComponent( typeof( Button ) )]
public class RipcordButtonController : RipcordController
{
	private UICommand command;
	private Button btn;

	protected override void OnEnable()
	{
		btn = gameObject.GetComponent<Button>();
		if(btn == null)
			return;

		command = GetComponent<UICommand>();
		if(command != null)
			command.PropertyChanged += Command_PropertyChanged;

		ToggleIntractable();
	}

	void Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		ToggleIntractable();
	}

	private void ToggleIntractable()
	{
		if(btn != null)
			btn.interactable = RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordName);
	}

	void OnDisable()
	{
		if(command != null)
			command.PropertyChanged -= Command_PropertyChanged;
	}
}
