using UnityEngine;
using System;
using Turbine;
using Turbine.ComponentModel;

using Turbine.Unity;
using Turbine.Unity.Bindings;
using GameClient;

[RequireComponent(typeof(PanelCommand))]
public class DynamicActivityTabBindingTarget : MonoBehaviour
{
	/// <summary>
	/// Filled in lazily, so the component works without wiring in the inspector.
	/// </summary>
	[SerializeField]
	private PanelCommand panelCommand;
	public PanelCommand PanelCommand 
	{
		get 
		{
			return panelCommand ?? (panelCommand = GetComponent<PanelCommand>());
		}
	}
	
	// MGPBINDING: Allows an Activity View model to serve as DataContext to its ActivityTabDetailButton prefab/subviews
	// See ActivityView.cs
	public object DataContextBindingTarget
	{
		get
		{
			return PanelCommand.PanelOptions.DataContext;
		}
		set
		{
			PanelCommand.PanelOptions.DataContext = value;
			PanelCommand.Refresh();
		}
	}
	
	// 'DynamicActivityTabBindingTarget' is based on 'TabBindingTarget' which allows the PanelOptions to be changed at runtime via the 'panelType' member.
	// This way dynamically-created PanelView instances can be pushed to the navigation stack without needing to explicitly list them beforehand.
	// In our case, we use this to draw attention to new activities/events
	public String PanelTypeBindingTarget
	{
		get
		{
			return PanelCommand.PanelOptions.panelType.ToString();
		}
		// Empty values are ignored. Names that are not PanelType values make Enum.Parse throw.
		set
		{
			if(String.IsNullOrEmpty(value))
				return;
			
			PanelCommand.PanelOptions.panelType = (PanelType) Enum.Parse(typeof(PanelType), value);
		}
	}

	public void Awake()
	{
		if (this.panelCommand == null)
		{
			this.panelCommand = GetComponent<PanelCommand>();
		}
	}
	
	public void Start()
	{
		// Needs a PanelViewTabbed ancestor; without one this throws when the command is assigned.
		var tabbedPanelView = GetComponentInParent<PanelViewTabbed>();
		PanelCommand.Command = tabbedPanelView.ShowTabCommand;
	}
}
