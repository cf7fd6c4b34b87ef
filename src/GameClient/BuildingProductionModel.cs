/*
 * Tracks one building production item that is in progress. It turns the item's server start and
 * finish times into a countdown and a gold finish-now price, which it writes onto the owning
 * building entry. The constructor copies the times from the inventory item and computes the values
 * once. After Attach, each scheduler Update recomputes them at most once per second, until Detach.
 * When the remaining time drops below the FinishFreeSeconds constant, the item is flagged for a
 * free instant finish and its price is pinned to zero. Equality is by target and times, so two
 * rebuilt copies of the same item compare equal.
 */
using System;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;
using Newtonsoft.Json;

namespace GameClient
{
	
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingProductionModel : NotificationObject
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this threshold is already loaded
		/// when the constructor calls UpdateTime.
		/// </summary>
		public float instantFinishThreshold = StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate("FinishFreeSeconds")).Value;

		public BuildingProductionModel(
			BuildingModelEntry building,
			GameShared.InventoryItem item)
		{
			BuildingModelEntry = building;
			ProductionTarget = item.producing_id;

			StartTimeUtc = item.in_progress.start_time;
			FinishTimeUtc = item.in_progress.finish_time;
			// Computed at once so that SecondsRemaining and the building's FinishNowCost are valid
			// before Attach starts the ticks.
			UpdateTime();
		}

		public BuildingModelEntry BuildingModelEntry
		{
			get;
			private set;
		}

		public DateTime StartTimeUtc
		{
			get;
			private set;
		}
		
		public DateTime FinishTimeUtc
		{
			get;
			private set;
		}

		private float secondsRemaining;
		public float SecondsRemaining
		{
			get { return secondsRemaining; }
			set
			{
				SetProperty(ref secondsRemaining, value, "SecondsRemaining");
			}
		}

		public bool instantFinish = false;
		public bool InstantFinish
		{
			get { return instantFinish; }
			set { SetProperty(ref instantFinish, value, "InstantFinish"); }
		}

		public float TotalDuration
		{
			get
			{
				TimeSpan totalDuration = FinishTimeUtc.Subtract(StartTimeUtc);
				return Math.Max(0, (float)totalDuration.TotalSeconds);
			}
		}

		public long ProductionTarget
		{
			get;
			private set;
		}

		/// <summary>
		/// Each call adds one more handler, so pair every Attach with exactly one Detach. An
		/// attached model keeps recomputing the building's price until it is detached.
		/// </summary>
		public void Attach()
		{
			var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

			scheduler.Update += Update;
		}

		public void Detach()
		{
			var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

			scheduler.Update -= Update;
		}

		/// <summary>
		/// Starting at MinValue makes the first tick after Attach always pass the one-second check.
		/// </summary>
		private DateTime lastUpdate = DateTime.MinValue;

		private void Update(object sender, EventArgs args)
		{
			if ((DateTimeService.Current.UtcNow - lastUpdate).TotalSeconds > 1)
			{
				lastUpdate = DateTimeService.Current.UtcNow;
				UpdateTime();
			}
		}

		private void UpdateTime()
		{
			TimeSpan time = this.FinishTimeUtc.Subtract(GameShared.DateTimeService.Current.UtcNow);
			SecondsRemaining = Math.Max(0, (float)time.TotalSeconds);

			// InstantFinish is never reset here, so once it is set the price stays zero. With a
			// threshold of 300, 900 seconds left costs SecondsToGold(600). With 300.5 left,
			// Math.Max raises 0.5 to 1 and the cost is SecondsToGold(1). With 299 left, the flag
			// flips and the cost is 0.
			if (!this.InstantFinish)
			{
				if (SecondsRemaining < instantFinishThreshold)
				{
					this.InstantFinish = true;
					BuildingModelEntry.FinishNowCost = 0;
				}
				else
				{
					BuildingModelEntry.FinishNowCost = GoldConversionUtils.SecondsToGold(Math.Max(1, SecondsRemaining - instantFinishThreshold));
				}
			}	
		}

		ICommand openAccelerateCommand;
		public ICommand OpenAccelerateCommand
		{
			get
			{
				if (openAccelerateCommand == null)
					openAccelerateCommand = new RelayCommand(arg => OpenAccelerate());
				return openAccelerateCommand;
			}
		}

		private void OpenAccelerate()
		{
			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.AccelerationBuilding;
			options.DataContext = new BuildingAccelerationModel();
			options.ModelInitArg = this;

			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
		}

		/// <summary>
		/// Matches on target and both times rather than on identity. GetHashCode XORs the same
		/// three values, so equal models hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			BuildingProductionModel comparedItem = obj as BuildingProductionModel;

			if (comparedItem.IsNull())
				return false;

			return ProductionTarget == comparedItem.ProductionTarget &&
				   StartTimeUtc == comparedItem.StartTimeUtc &&
				   FinishTimeUtc == comparedItem.FinishTimeUtc;
		}

		public override int GetHashCode()
		{
			return ProductionTarget.GetHashCode() ^ StartTimeUtc.GetHashCode() ^ FinishTimeUtc.GetHashCode();
		}

		/// <summary>
		/// Two IsNull operands compare equal and a single IsNull left operand compares unequal;
		/// otherwise Equals decides.
		/// </summary>
		public static bool operator ==(BuildingProductionModel lhs, BuildingProductionModel rhs)
		{
			if (lhs.IsNull())
			{ 
				if (rhs.IsNull())
					return true;

				return false;
			}
			return lhs.Equals(rhs);
		}
		public static bool operator !=(BuildingProductionModel i_lhs, BuildingProductionModel i_rhs)
		{
			return !(i_lhs == i_rhs);
		}
	}
}
