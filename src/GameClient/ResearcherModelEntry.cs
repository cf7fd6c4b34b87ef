/*
 * Observable model of one researcher slot, filled from an inventory item and raising
 * property-change notifications. UpdateFromInventoryItem copies the item's fields, then derives
 * the free, researching and unlocked flags from them. While the entry is unlocked or researching,
 * a handler on the Unity task scheduler's Update event recomputes the unlock state and seconds
 * remaining every tick. The handler detaches itself once the end time has passed.
 */
using System;
using Turbine.ComponentModel;
using GameShared;
using Turbine;

namespace GameClient
{
	public class ResearcherModelEntry : NotificationObject
	{
		protected long _id;
		protected DataID dataID;
		protected int slot;

		protected long _researchingIID;
		protected ResearchModelEntry researchEntry;

		protected DateTime lastUsed;
		protected DateTime endTime;
		protected int timeRemaining;

		protected bool isFree;
		public Action<bool, bool> OnIsUnlockedChanged;
		protected bool isUnlocked;
		protected bool isResearching;

		public long id
		{
			get { return _id; }
			protected set { SetProperty( ref _id, value, nameof(id) ); }
		}

		public DataID DataID
		{
			get { return dataID; }
			protected set { SetProperty( ref dataID, value, nameof(DataID) ); }
		}

		public int Slot
		{
			get { return slot; }
			protected set { SetProperty( ref slot, value, nameof(Slot) ); }
		}

		public long researchingIID
		{
			get { return _researchingIID; }
			protected set
			{
				// SetProperty reports whether the value changed, so the research entry is looked
				// up again only when the IID actually changes.
				if( SetProperty( ref _researchingIID, value, nameof(researchingIID) ) )
				{
					ResearchEntry = ResearchModel.Current.GetResearchModelEntryFromIID( researchingIID );
				}
			}
		}

		public ResearchModelEntry ResearchEntry
		{
			get { return researchEntry; }
			set { SetProperty( ref researchEntry, value, nameof(ResearchEntry) ); }
		}	

		public DateTime LastUsed
		{
			get { return lastUsed; }
			protected set { SetProperty( ref lastUsed, value, nameof(LastUsed) ); }
		}

		public DateTime EndTime
		{
			get { return endTime; }
			protected set { SetProperty( ref endTime, value, nameof(EndTime) ); }
		}

		public int TimeRemaining
		{
			get { return timeRemaining; }
			protected set { SetProperty( ref timeRemaining, value, nameof(TimeRemaining)); }
		}

		public bool IsFree
		{
			get { return isFree; }
			protected set
			{
				// IsAvailableForResearch and IsFreeOrUnlocked are computed, so their change
				// notices are raised by hand here and in IsUnlocked.
				if( SetProperty( ref isFree, value, nameof(IsFree) ) )
				{
					RaisePropertyChanged( nameof(IsAvailableForResearch) );
					RaisePropertyChanged( nameof(IsFreeOrUnlocked) );
				}
			}
		}

		/// <summary>
		/// Should we identify this entry as free? 
		/// </summary>
		protected bool GetIsFree()
		{
			// Only the reserved Maesters Tower data ID counts as free.
			if( dataID == ReservedDataID.MaestersTower )
				return true;

			return false;
		}

		public bool IsUnlocked
		{
			get { return isUnlocked; }
			set
			{
				if( SetProperty( ref isUnlocked, value, nameof(IsUnlocked), OnIsUnlockedChanged ) )
				{
					RaisePropertyChanged( nameof(IsAvailableForResearch) );
					RaisePropertyChanged( nameof(IsFreeOrUnlocked) );
					// The handler is detached before it is re-attached, so repeated true and false
					// changes through this setter do not stack handlers. Setting false only
					// detaches it.
					Turbine.ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>().Update -= Update;
					if( value )
						Turbine.ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>().Update += Update;
				}
			}
		}

		/// <summary>
		/// Return if this entry is currently unlocked, i.e., endTime is after current.
		/// </summary>
		protected bool GetIsUnlocked()
		{
			// The comparison is strict, so an end time exactly equal to now counts as locked.
			if( endTime > DateTimeService.Current.UtcNow )
				return true;

			return false;
		}

		public bool IsFreeOrUnlocked
		{
			get
			{
				if( isFree || isUnlocked )
					return true;

				return false;
			}
		}

		public bool IsResearching
		{
			// The getter ignores the stored flag and derives its answer from the researching IID.
			// The setter still stores the flag, and IsAvailableForResearch reads that stored
			// field.
			get { return GetIsResearching(); }
			set
			{
				if( SetProperty( ref isResearching, value, nameof(IsResearching) ) )
				{
					RaisePropertyChanged( nameof(IsAvailableForResearch) );
					// only need to check when we start researching. If IID is set to zero we're done anyway.
					if( IsResearching )
						Turbine.ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>().Update += Update;
				}
			}
		}

		/// <summary>
		/// either we are researching or we're not.
		/// </summary>
		protected bool GetIsResearching()
		{
			// Any non-zero IID counts as researching, including a negative one.
			if( _researchingIID == 0 )
				return false;

			return true;
		}

		protected bool IsAvailableForResearch
		{
			get
			{
				if( isResearching )
					return false;

				return IsFreeOrUnlocked;
			}
		}

		private void Update(object sender, EventArgs args)
		{
			IsUnlocked = GetIsUnlocked();
			// The int cast truncates toward zero, so 90.7 seconds left becomes 90. Past end times
			// give negative values.
			TimeRemaining = (int)(endTime - DateTimeService.Current.UtcNow).TotalSeconds;
			// this is probably unnecessary, but it won't hurt
			if( 0 >= TimeRemaining )
				Turbine.ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>().Update -= Update;
		}

		/// <summary>
		/// researchingIID is set early so its research-entry lookup runs. The derived flags come
		/// last because GetIsFree and GetIsUnlocked read the dataID and endTime fields assigned
		/// above them.
		/// </summary>
		public void UpdateFromInventoryItem(InventoryItem item)
		{
			id = item.id;
			researchingIID = item.producing_id;
			DataID = DataIDService.Current.GetDataIDByID( item.item_def );
			LastUsed = item.last_used;
			EndTime = item.buff_end_time;
			Slot = item.slot;
			IsFree = GetIsFree();
			IsResearching = GetIsResearching();
			IsUnlocked = GetIsUnlocked();
		}

		public override string ToString()
		{
			return JsonUtils.Serialize( this, true );
		}
	}
}
