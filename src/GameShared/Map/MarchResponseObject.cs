/*
 * Holds one march as received in JSON and derives client-side display values from it: a countdown
 * to the next state change, the fraction of the current state that has elapsed, an icon sprite,
 * and whether to hide the timer. Setting next_state_change during deserialization also sets the
 * client's expected change time and the state duration. UpdateTime later uses both to refresh
 * TimeUntilStateChange and TimeRatio. Changes to most properties raise notifications.
 */
using Newtonsoft.Json;
using System;

namespace GameShared.Map
{
	[JsonObject(MemberSerialization.OptIn)]
	public class MarchResponseObject : Turbine.ComponentModel.NotificationObject
	{
		/// <summary>
		/// The state property is compared against these strings with ordinal string equality.
		/// </summary>
		public const string CREATING = "CREATING";
		public const string MARCHING = "MARCHING";
		public const string WAITING = "WAITING";
		public const string RETURNING = "RETURNING";
		public const string COMPLETING = "COMPLETING";
		public const string COMPLETE = "COMPLETE";
		public const string RALLY_WAIT = "RALLY_WAIT";
		public const string RALLYING = "RALLYING";

		public bool IsWaiting => state == WAITING;
		public bool IsCreating => state == CREATING;
		/// <summary>
		/// Both the transitional and the final state count as completing.
		/// </summary>
		public bool IsCompleting => state == COMPLETING || state == COMPLETE;

		const string rallyIconPng = "icon_rally.png";
		const string reinforceIconPng = "icon_reinforcements.png";

		private long _id = default(long);
		[JsonProperty("id")]
		public long id
		{
			get => _id;
			set => SetProperty(ref _id, value, nameof(id));
		}

		private string _state = default(string);
		[JsonProperty("state")]
		public string state
		{
			get => _state;
			set => SetProperty(ref _state, value, nameof(state));
		}

		[JsonProperty("created")]
		public DateTime created;
		[JsonProperty("last_state_change")]
		public DateTime lastStateChange;

		DateTime _nextStateChange = default(DateTime);
		[JsonProperty("next_state_change")]
		DateTime nextStateChange
		{
			get => _nextStateChange;
			set
			{
				_nextStateChange = value;
				clientNextStateChange = value;
				// TimeInState is measured from lastStateChange, so last_state_change must already
				// be assigned when this setter runs. If it still holds its default, the span is
				// measured from DateTime.MinValue.
				TimeInState = value - lastStateChange;
			}
		}

		DateTime _clientNextStateChange = default(DateTime);
		// The time that the client is tyring/expecting the march to change states on.
		// could be different from the server's expected time based on lag etc.
		// If nextStateChange is not set, it is not a valid time and a default time
		// ten seconds from now is used instead.
		public DateTime clientNextStateChange
		{
			get
			{
				// If no server time was given and the fallback has already passed, the getter
				// pushes it another ten seconds out. For example, a fallback at t+10 s read at
				// t+11 s becomes t+21 s, so the countdown keeps restarting rather than sitting at
				// zero.
				if (_nextStateChange.Ticks <= 0 && _clientNextStateChange < DateTimeService.Current.UtcNow)
				{
					_clientNextStateChange = DateTimeService.Current.UtcNow.AddSeconds(10);
				}
                return _clientNextStateChange;
			}
			set
			{
				// A value with zero or negative ticks, such as default(DateTime), is replaced by
				// now plus ten seconds.
				if (!(value.Ticks > 0))
				{
					_clientNextStateChange = DateTimeService.Current.UtcNow.AddSeconds(10);
				}
				else
				{
					_clientNextStateChange = value;
				}
				RaisePropertyChanged(nameof(clientNextStateChange));
			}
		}

		[JsonProperty("owner_id")]
		public Guid ownerId = default(Guid);
		[JsonProperty("owner_type")]
		public string ownerType = default(string);

		[JsonProperty("speed")]
		public float speed;

		[JsonProperty("march_type")]
		public string marchDef;

		[JsonProperty("map_id")]
		public string mapId;

		[JsonProperty("origin", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(MapRectIntegerJsonConverter))]
		public MapRect Origin { get; set; } = default(MapRect);

		[JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore), JsonConverter(typeof(MapRectIntegerJsonConverter))]
		private MapRect _destination = default;
		public MapRect destination
		{
			get => _destination;
			set => SetProperty(ref _destination, value, nameof(destination));
		}

		[JsonProperty("bag_type")]
		public string bagType;

		[JsonProperty("rally_march_id")]
		public int RallyMarchID { get; set; }

		[JsonProperty("max_rally_slots")]
		public int RallySlotsMax { get; set; }

		[JsonProperty("used_rally_slots")]
		public int RallySlotsUsed { get; set; }

		/// <summary>
		/// A nonzero slot maximum, or a nonzero RallyMarchID, marks the march as a rally march.
		/// </summary>
		public bool IsRallyOwner => RallySlotsMax != 0;
		public bool IsRallyMarch => IsRallyOwner || RallyMarchID != 0;

		[JsonProperty("marker_def", NullValueHandling = NullValueHandling.Ignore)]
		public long marchMarkerDef;

		[JsonProperty("origin_node_id", NullValueHandling = NullValueHandling.Ignore)]
		public long? originNodeId;

		[JsonProperty("destination_node_id", NullValueHandling = NullValueHandling.Ignore)]
		public long? destinationNodeId;

		private TimeSpan timeUntilStateChange;
		public TimeSpan TimeUntilStateChange
		{
			get => timeUntilStateChange;
			// Negative spans are stored as zero, so an overdue state shows zero remaining rather
			// than a negative countdown.
			set => SetProperty(ref timeUntilStateChange, TimeSpan.FromSeconds((value < TimeSpan.Zero ? TimeSpan.Zero : value).TotalSeconds));
		}

		private TimeSpan timeInState;
		public TimeSpan TimeInState
		{
			get => timeInState;
			set => SetProperty(ref timeInState, TimeSpan.FromSeconds((value < TimeSpan.Zero ? TimeSpan.Zero : value).TotalSeconds));
		}

		private string sprite;
		public string Sprite
		{
			get
			{
				// The sprite is chosen once and cached. Later changes to the rally or march fields
				// do not change it unless Sprite is set directly.
				if (sprite == null)
				{
					if (IsRallyMarch)
					{
						sprite = rallyIconPng;
					}
					else if (marchDef == "reinforce")
					{
						sprite = reinforceIconPng;
					}
					else
					{
						var dataIDService = DataIDService.Current;
						var mapMarkerTable = StaticDataProvider.Get<MapMarkerTable>();
						var dataID = dataIDService.GetDataIDByID(marchMarkerDef);
						// An unknown marker def falls back to the table's default marker.
						if (!mapMarkerTable.TryGet(dataID, out MapMarker marker))
						{
							marker = mapMarkerTable.GetDefaultMapMarker();
						}
						sprite = marker.Sprite;
					}
				}
				return sprite;
			}
			set => SetProperty(ref sprite, value);
		}

		private float timeRatio;
		public float TimeRatio
		{
			get => timeRatio;
			set => SetProperty(ref timeRatio, value);
		}

		private bool hideTime;
		public bool HideTime
		{
			get
			{
				// The getter recomputes the value on every read, so a value set through the setter
				// is overwritten on the next read. marchDef must be non-null whenever state is
				// WAITING.
				hideTime = IsWaiting && marchDef.Equals("camp");
				return hideTime;
			}
			set => SetProperty(ref hideTime, value);
		}

		#region Overrides from Object

		public override bool Equals(Object obj)
		{
			// If parameter is null return false.
			MarchResponseObject other = obj as MarchResponseObject;
			if (other == null)
			{
				return false;
			}

			// Return true if the fields are equal.
			return id.Equals(other.id) &&
				   state.Equals(other.state) &&
					 mapId.Equals(other.mapId) &&
						destination.Equals(other.destination) &&
						Origin.Equals(other.Origin) &&
				 nextStateChange.Equals(other.nextStateChange);
		}

		public override int GetHashCode()
		{
			// Combines the same six fields that Equals compares, so equal objects hash alike.
			// state and mapId must be non-null here, and overflow wraps in the default unchecked
			// context.
			int hash = 17; // uses prime numbers for a consistently good hash
			hash = hash * 23 + id.GetHashCode();
			hash = hash * 23 + state.GetHashCode();
			hash = hash * 23 + mapId.GetHashCode();
			hash = hash * 23 + destination.GetHashCode();
			hash = hash * 23 + Origin.GetHashCode();
			hash = hash * 23 + nextStateChange.GetHashCode();
			return hash;
		}

		#endregion

		public void UpdateTime()
		{
			// Remaining time is measured against clientNextStateChange, so the ten-second fallback
			// applies when no server time is known. The countdown only advances when this method
			// is called.
			TimeUntilStateChange = TimeSpan.FromSeconds(clientNextStateChange.Subtract(DateTimeService.Current.UtcNow).TotalSeconds);
			UpdateTimeRatio();
		}

		void UpdateTimeRatio()
		{
			// Example: 30 s left of a 120 s state gives 1 - 30/120 = 0.75. If TimeInState is zero,
			// the quotient is infinite or NaN, and that value is stored as is.
			TimeRatio = (float)(1 - (TimeUntilStateChange.TotalSeconds / TimeInState.TotalSeconds));
		}
	}
}
