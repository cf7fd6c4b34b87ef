/*
 * Turns off a UI Button's interactivity when the base disabler decides it should be off for the
 * current build environment. Awake caches the Button and Start runs PerformActions. The overridden
 * Disable logs a warning before switching the button off.
 */
using System;
using Turbine.Bindings;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class ButtonBuildEnvironmentDisabler : BuildEnvironmentDisabler
{
	private Button button;

	protected override void Awake()
	{
		base.Awake();
		button = gameObject.GetComponent<Button>();
	}

	void Start()
	{
		PerformActions();
	}

	protected override void Disable()
	{
		Log.Warn("Build Environment Disabler has disabled {0} for environment {1}", gameObject.name, clientBootstrapper.Environment.Id);
		button.interactable = false;
	}
}
