using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using GameClient;
using Turbine;
using ServiceClients;
using Turbine.Unity.Bindings;
using GameShared;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Turbine.ComponentModel;
using Turbine.Collections;

namespace GameClient
{
	public class ResyncPanelView : PanelView 
	{

		[SerializeField]
		private PanelView busyPanel;
		
		[SerializeField]
		private PanelView blockingPanel;
		
		[SerializeField]
		private PanelView criticalPanel;

		private PanelView currentPanel = null;

		// Use this for initialization
		void Start () 
		{
			//disable the resync view by default
			this.gameObject.SetActive(false);
			busyPanel.gameObject.SetActive(false);
			blockingPanel.gameObject.SetActive(false);
			criticalPanel.gameObject.SetActive(false);
			
			//Show one of the resync panels based on resync status
			ResyncService.Current.OnResyncStart.AddListener(ResyncStart);
			ResyncService.Current.OnResyncComplete.AddListener(ResyncComplete);
			ResyncService.Current.OnResyncStatusChanged.AddListener(ResyncStatusChanged);
			
			// The current status is applied once now, because the listener only catches later
			// changes.
			ResyncStatusChanged(ResyncService.Current.Status);
		}
		
		private void ResyncStatusChanged(ResyncService.ResyncStatus status)
		{
			switch (status)
			{
				case ResyncService.ResyncStatus.None:
					// None hides whatever sub-panel was open.
					ShowPanel(null);
					break;
				case ResyncService.ResyncStatus.Busy:
					ShowPanel(busyPanel);
					break;
				case ResyncService.ResyncStatus.Blocking:
					ShowPanel(blockingPanel);
					break;
				case ResyncService.ResyncStatus.Critical:
					ShowPanel(criticalPanel);
					break;
			}
		}
		
		/// <summary>
		/// Hides the current panel and shows a new panel. Doesn't do anything if the panel was already open
		/// </summary>
		/// <param name="newPanel">New panel.</param>
		private void ShowPanel(PanelView newPanel)
		{
			//don't do anything if this is the same panel
			if(currentPanel == newPanel)
				return;
			
			//If already a panel open, hide it
			if(currentPanel != null)
			{
				currentPanel.Hide();
			}
			
			if(newPanel != null)
			{
				//show new panel
				newPanel.Show();
			}
			currentPanel = newPanel;
		}

		/// <summary>
		/// When a new resync starts show the resync panel
		/// </summary>
		/// <param name="request">Request.</param>
		private void ResyncStart(ResyncService.ResyncRequest request)
		{
			Show();
		}

		/// <summary>
		/// When a resync is done, hide this panel
		/// </summary>
		/// <param name="request">Request.</param>
		private void ResyncComplete(ResyncService.ResyncRequest request)
		{
			Hide();
		}

		/// <summary>
		/// Quits the application
		/// </summary>
		public void QuitButton()
		{
			Application.Quit();
		}
	}
}
