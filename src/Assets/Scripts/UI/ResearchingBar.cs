using UnityEngine;
using System.ComponentModel;
using GameClient;
using GameShared;
using Assets.Scripts.Services.City;

namespace Assets.Scripts.UI
{
	/// <summary>
	/// This status bar represents a building's research status with respect to research.
	/// </summary>
	internal class ResearchingBar : ProgressBar
	{
		#region Members
		
		private GameClient.BuildingResearchingModel researchingModel;
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Gets or sets the researching model.
		/// </summary>
		/// <value>The researching model.</value>
		public GameClient.BuildingResearchingModel ResearchingModel
		{
			get { return researchingModel; }
			set { SetProperty(ref researchingModel, value); }
		}
		
		#endregion
		
		#region Initialization Methods

		/// <summary>
		/// Initialize the View.
		/// </summary>
		/// <param name="platform">Reference to the platform.</param>
		public override void Initialize(PlatformBase platform)
		{
			base.Initialize(platform);
			
			// The model is taken from the platform's building after base setup. It is set before
			// the times below, which read from it.
			ResearchingModel = platform.BuildingEntry.ResearchingModel;
			
			TotalTime = ResearchingModel.TotalDuration;
			TimeRemaining = ResearchingModel.SecondsRemaining;
		}
		
		#endregion
		
		#region Event Handler Methods
		
		/// <summary>
		/// Reclaims the bar when the building's research state changes
		/// </summary>
		public override void BuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Only a change to IsResearching sends the bar back to the pool; other building
			// property changes leave it showing.
			if (args.PropertyName == "IsResearching")
			{
				Reclaim();
			}
		}
		
		#endregion
		
		private void Update()
		{
			// The remaining time is read from the model every frame, so the bar follows the
			// countdown without change events.
			TimeRemaining = ResearchingModel.SecondsRemaining;
		}
		
		#region Member Methods
		
		/// <summary>
		/// Reclaim this object to the pool.
		/// </summary>
		public override void Reclaim()
		{
			// Got back to the pool
			base.Reclaim();
		}
		
		#endregion
	}
}
