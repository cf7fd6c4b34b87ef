/*
 * Turns the child fire effects of a keep or seat-of-power indicator on and off. Setting
 * BurningTimeEnd or changing the map object re-evaluates burning. Fire shows while the end time is
 * set and still ahead, and the node is not a seat of power at zero quantity. While burning, Update
 * turns the children off once the end time passes. The node lookup tries a player keep first, then
 * a seat of power, and logs an error if neither is found.
 */
using System;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient.Map
{
	public class FireVfxIndicatorView : IndicatorView<VfxAttachmentPoint>
	{
		CityDefenseState defenseState;
		private ILogger log = LogManager.Current.GetLogger<FireVfxIndicatorView>();
		public IQuantifiedMapNode keepNode;
		SeatOfPowerNode sopNode;

		DateTime burningTimeEnd;
		public IQuantifiedMapNode KeepNode
		{
			get { return this.keepNode; }
			set { this.SetProperty(ref this.keepNode, value); }
		}

		public DateTime BurningTimeEnd
		{
			get { return this.burningTimeEnd; }
			set
			{
				this.SetProperty(ref this.burningTimeEnd, value);

				// Runs on every assignment, including one that leaves the value unchanged.
				HandleBurning();
			}
		}

		void HandleBurning()
		{
			if (ShouldBurn() == false)
			{
				this.DisableFire();
				return;
			}

			defenseState = CityDefenseState.OnFire;
			SetActiveChildren(true);
		}

		bool ShouldBurn()
		{
			// DateTime.MinValue means no burn time has been set.
			return BurningTimeEnd != DateTime.MinValue &&
				BurningTimeEnd > DateTimeService.Current.UtcNow &&
				!IsSopAtZeroHealth();
		}

		void DisableFire()
		{
			defenseState = CityDefenseState.FullHealth;
			SetActiveChildren(false);
		}

		void SetActiveChildren(bool setting)
		{
			// iterate through all child
			foreach (Transform childTranform in transform)
			{
				childTranform.gameObject.SetActive(setting);
			}
		}

		// Use this for initialization
		void Start()
		{

		}

		protected override void HandleMapObjectChanged()
		{
			if (this.MapObject == null)
			{
				this.DisableFire();
				return;
			}
			// Cleared so a seat of power from the previous map object cannot affect the
			// zero-health check. GetQuantifiedMapNode sets it again only on a seat-of-power match.
			sopNode = null;
			this.KeepNode = this.GetQuantifiedMapNode();
			if (KeepNode == null || IsSopAtZeroHealth())
			{
				DisableFire();
				return;
			}
			HandleBurning();
		}

		bool IsSopAtZeroHealth() {
			// Only seats of power are checked. A keep node never counts as zero health here.
			return (sopNode != null && sopNode.Quantity == 0);
		}

		IQuantifiedMapNode GetQuantifiedMapNode()
		{
			PlayerKeepNode keepNode;
			if (ServiceProvider.Current.GetRequiredService<MapSearchCache>().TryGetPlayerKeep(this.MapObject.InstanceID, out keepNode))
			{
				return keepNode;
			}
			if (ServiceProvider.Current.GetRequiredService<MapSearchCache>().TryGetSeatOfPower(this.MapObject.InstanceID, out sopNode)) 
			{
				return sopNode;
			}
			log.Error("Trying to get a node but no node is visible! ID: {0}", this.MapObject.InstanceID);
			return null;
		}

		// Update is called once per frame
		void Update()
		{
			// Does nothing unless fire is on. Once on fire, only the end time is rechecked, not
			// the seat's quantity.
			if (defenseState != CityDefenseState.OnFire)
				return;
			if (ShouldStopBurning()) {
				DisableFire();
				return;
			}
		}

		bool ShouldStopBurning() {
			// Inclusive: at exactly the end time, burning stops.
			return BurningTimeEnd <= DateTimeService.Current.UtcNow;
		}
	}
}
