/*
 * A progress bar for a building's production. It reads total and remaining seconds from the
 * building's production model and refreshes the remaining time every frame. It turns InstantFinish
 * on once the remaining time reaches a threshold taken from game constants. It reclaims itself
 * when time runs out or when the production model is replaced.
 */
using GameClient;
using GameShared;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;
using Transform = UnityEngine.Transform;
using Turbine.Unity.Bindings;

namespace Assets.Scripts.UI
{
	internal class UpgradeBar : ProgressBar
	{
		private bool instantFinish;
		public bool InstantFinish {
			get { return instantFinish; }
			set { SetProperty(ref instantFinish, value); }
		}
		public float instantFinishThreshold;
		private BuildingProductionModel productionModel;
		public override void Initialize (Services.City.PlatformBase platform)
		{
			base.Initialize (platform);
			InstantFinish = false;
		
			productionModel = platform.BuildingEntry.ProductionModel;

			TotalTime = productionModel.TotalDuration;
            TimeRemaining = productionModel.SecondsRemaining;
            instantFinishThreshold = StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("FinishFreeSeconds")).Value;
		}

		public override void BuildingPropertyChanged (object sender, PropertyChangedEventArgs args)
		{
			// Any other building property change leaves the bar untouched.
			if (args.PropertyName == "ProductionModel") {
				Reclaim ();
			}
		}
	
	
		private void Update()
		{
			// The checks use TimeRemaining from the previous frame and refresh it only at the end,
			// so reclaiming happens one frame after the model reaches zero.
			if ( TimeRemaining <= 0)
			{
				Reclaim();
				return;
			}

			// Once set, InstantFinish stays true until the next Initialize.
			if ( TimeRemaining <= instantFinishThreshold && !InstantFinish)
			{
				InstantFinish = true;
			}

			TimeRemaining = productionModel.SecondsRemaining;
		}
	
	}
}
