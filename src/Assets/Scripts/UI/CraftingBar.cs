/*
 * Drives a progress bar from a building's crafting model. Initialize stores the model and, unless
 * its output can already be collected, seeds the total and remaining time. Each frame, Update
 * either marks the bar claimable or refreshes the remaining seconds, and a change to the
 * building's CraftingModel property resets it through Reclaim.
 */
using GameClient;
using System.ComponentModel;
using UnityEngine;
using Assets.Scripts.Services.City;

namespace Assets.Scripts.UI
{
	internal class CraftingBar : ProgressBar
	{
		private bool isClaimable;
		private BuildingCraftingModel craftingModel;

		public bool IsClaimable
		{
			get { return this.isClaimable; }
			set { this.SetProperty(ref this.isClaimable, value, () => IsClaimable); }
		}

		public BuildingCraftingModel CraftingModel
		{
			get { return this.craftingModel; }
			set { this.SetProperty(ref this.craftingModel, value, () => CraftingModel); }
		}

		public override void Initialize(PlatformBase platform)
		{
			base.Initialize(platform);

			this.CraftingModel = platform.BuildingEntry.CraftingModel;
			this.IsClaimable = this.CraftingModel.CanCollect;

			if (!this.IsClaimable)
			{
				this.TotalTime = this.CraftingModel.TotalDuration;
				this.TimeRemaining = this.CraftingModel.SecondsRemaining;
			}
		}

		public override void BuildingPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName != "CraftingModel") { return; }
			this.Reclaim();
		}

		private void Update()
		{
			// Only the first frame in which collection becomes possible sets IsClaimable; every
			// other frame, claimable or not, copies SecondsRemaining into the bar.
			if (this.craftingModel.CanCollect && !this.IsClaimable)
			{
				this.IsClaimable = true;
			}
			else
			{
				this.TimeRemaining = this.craftingModel.SecondsRemaining;
			}
		}

		public override void Reclaim()
		{
			this.IsClaimable = false;
			base.Reclaim();
		}
	}

}
