/*
 * Sets the DataContext of the Bindings component on this object to the PanelViewStack registered
 * with PanelViewService, and throws if none is registered when Start runs.
 */
using System;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient
{
	[RequireComponent (typeof(Bindings))]
	public class PanelViewStackShim : MonoBehaviour
	{
		void Start()
		{
			var panelService = ServiceProvider.Current.GetRequiredService<PanelViewService>();

			PanelViewStack stack = panelService.GetPanelViewStack();

			if (null == stack) throw new Exception(@"Can't find a PanelViewStack to bind to!");

			var bindings = GetComponent<Bindings>();
			bindings.DataContext = stack;
		}
	}
}
