/*
 * A tabbed chat panel that exposes whether the player has an allegiance, for bindings, and
 * requests an allegiance refresh about every 10 seconds. Allegiance property changes recompute
 * availability. If the allegiance chat tab is showing when availability is lost, the panel
 * switches to the kingdom tab. Showing the kingdom tab also sets the active chat channel to
 * Kingdom.
 */
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using GameClient.Allegiance;
using GameClient.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel;
using Turbine.Threading.Deferrable;
using GameClient;
using Turbine.ComponentModel;
using UnityEngine;
using System.Security.Cryptography;
using Turbine.Unity.UI;

namespace GameClient
{
	public class ChatPanel : PanelViewTabbed 
	{
		private bool allegianceAvailable;
		
		/// <summary>
		/// Starting at MinValue makes the first Update request a refresh right away.
		/// </summary>
		private DateTime lastUpdate = DateTime.MinValue;
		
		public bool AllegianceAvailable
		{
			get { return allegianceAvailable; }
			set { this.SetProperty(ref allegianceAvailable, value, "AllegianceAvailable");}
		}

		public override void WillShow()
		{
			UpdateAvailability ();
			
			base.WillShow ();
		}

		protected override void PanelTransitioned ()
		{
			if(currentTabPanelOptions.panelType == PanelType.KingdomChat)
			{
				ChatModel.Current.ActiveChannel = ChatFeed.Channel.Kingdom;
			}
			
			base.PanelTransitioned ();
		}

		protected void Start()
		{
			// Availability is recomputed whenever any property of the local allegiance changes.
			AllegianceModel.Current.MyAllegiance.PropertyChanged += MyAllegiance_PropertyChanged;
			
			UpdateAvailability ();
		}
		
		private void MyAllegiance_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			UpdateAvailability ();
		}

		private void Update()
		{
			// Uses local time; a refresh is requested once more than 10 seconds have passed, and
			// the returned deferred is discarded.
			if((DateTime.Now - lastUpdate).TotalSeconds > 10)
			{
				lastUpdate =  DateTime.Now;
				UpdateAllegiance();
			}
		}
		
		private void UpdateAllegiance()
		{
			Turbine.ServiceProvider.Current.GetService<AllegianceModel> ().GetMyAllegianceDeferred ();
		}

		private void UpdateAvailability()
		{
			// The earlier value is captured so the tab switch only happens when availability
			// changes from true to false.
			bool wasAvailable = AllegianceAvailable;
			
			AllegianceAvailable = !AllegianceModel.Current.MyAllegiance.AllegianceEmpty;
			
			//Switching to kingdom chat if we were on allegiance when it lost the channel available
			if(!AllegianceAvailable && wasAvailable && currentTabPanelOptions.panelType == PanelType.AllegianceChat)
			{
				PanelOptions options = new PanelOptions();
				options.panelType = PanelType.KingdomChat;
				
				// PanelTransitioned runs after the tab has been shown and sets the active channel
				// to Kingdom.
				this.ShowTab(options).Then(() =>
			    {
					this.PanelTransitioned();
			    });
			}
		}
	}
}
