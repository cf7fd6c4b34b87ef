/*
 * Keeps a client-side cache of numeric player properties keyed by data ID, filled from the
 * property cache service. Entries are created on demand and shared, so anyone holding a
 * PropertyModelEntry sees later refreshes through its change notifications. A fetch runs only when
 * none is in flight and the server-given expiry has passed. Reading an entry's value or requesting
 * an entry starts such a fetch. A properties-invalidated feed event or a resync clears the expiry,
 * so the next read fetches again.
 */
using GameShared;
using PropertyCacheServiceClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	[Service]
	public class PropertyModel : NotificationObject, IInitializeService, IResyncable
	{
		/// <summary>
		/// Floor for the buff in both formulas, so buff + 1 is at least 0.1 and the reduce formula
		/// never divides by zero or a negative number.
		/// </summary>
		public const double MINIMUM_BUFF_VALUE = -0.9;

		/// <summary>
		/// Set while a fetch is in flight so that repeated reads don't start parallel fetches. It
		/// is cleared on both success and failure.
		/// </summary>
		protected bool updating = false;
		protected bool initialized = false;
		/// <summary>
		/// MinValue counts as expired, so the first refresh always fetches.
		/// </summary>
		protected DateTime expires = DateTime.MinValue;

		PropertyCacheService propertyCacheService;
		IUnityTaskScheduler unityTaskScheduler;

		/// <summary>
		/// Keyed by DataID.ID. The dictionary also serves as the lock object for every access from
		/// worker threads.
		/// </summary>
		protected Dictionary<long, PropertyModelEntry> properties = new Dictionary<long, PropertyModelEntry>();

		protected ILogger Log { get; private set; }

		public PropertyModel(PropertyCacheService propertyCacheService, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
		{
			this.propertyCacheService = propertyCacheService;
			this.unityTaskScheduler = unityTaskScheduler;

			Log = logManager.GetLogger<PropertyModel>();
		}

		public static PropertyModel Current
		{
			get
			{
				return ServiceProvider.Current.GetRequiredService<PropertyModel> ();
			}
		}

		protected PropertyModelEntry FindOrCreateProperty(long propertyName)
		{
			PropertyModelEntry entry;

			// Entries are made lazily, even for IDs the server has never sent, and hold 0 until a
			// refresh fills them.
			// Services look entries up from worker threads while they initialize.
			lock (properties)
			{
				if (!properties.TryGetValue (propertyName, out entry)) 
				{
                    entry = new PropertyModelEntry(propertyName);
					properties [propertyName] = entry;
				}
			}

			return entry;
		}

		public void Initialize()
		{
			// Only hooks the invalidation event and does not fetch. The first fetch comes from the
			// first entry request or value read.
			RoninFeedService.Current.AddListener<PlayerFeed, PropertiesInvalidatedEvent> (MarkPropertiesAsExpired);
		}

		/// <summary>
		/// Starts a refresh but returns at once. The entry may still hold 0 until the fetch
		/// completes and sets its value.
		/// </summary>
		public PropertyModelEntry GetPropertyModelEntry(DataID propertyName)
		{
			RefreshPropertiesDeferred ();
			return FindOrCreateProperty (propertyName.ID);
		}

        /// <summary>
        /// Makes no explicit refresh call, but reading PropertyValue on the entry triggers one.
        /// </summary>
        public double GetValueForProperty(DataID DID)
        {
            PropertyModelEntry entry = FindOrCreateProperty(DID.ID);
            return entry.PropertyValue;
        }
			
		/// <summary>
		/// When skipped, returns an already-succeeded promise. A caller cannot tell from the result
		/// whether data was actually fetched.
		/// </summary>
		public IPromise RefreshPropertiesDeferred()
		{
			if (updating || DateTime.Now < expires)
			{
				return Promise.FromSuccess ();
			}

			updating = true;

			// The continuation runs on the Unity task scheduler, so value setters and their change
			// handlers run there too.
			return propertyCacheService.GetPropertiesDeferred().Then (unityTaskScheduler, response => {
				expires = response.Expires;
				foreach (var property in response.Properties.Keys)
				{
					FindOrCreateProperty(property);
				}

				// The union covers keys the server left out too, and these are reset to the
				// default value rather than kept stale.
				// The keys are taken under the lock, as services add entries from worker threads,
				// and the values are set outside it, where their change handlers run.
				List<long> propertyNames;
				lock (properties)
				{
					propertyNames = properties.Keys.Union(response.Properties.Keys).ToList();
				}
				foreach(long propertyName in propertyNames) 
				{
					// Example: the cache holds {A, B} and the response holds {B: 5, C: 2}. The
					// result is A = 0, B = 5, C = 2.
					FindOrCreateProperty(propertyName).PropertyValue = response.Properties.GetOrDefault(propertyName);
				}

				Log.Trace("Property Cache updated:\n{0}", this);
				updating = false;

			}).Catch (ex => {
				Log.Error("Property Cache update failed: {0}\nExisting Properties:\n{1}", ex, ToString());
				updating = false;
			});
		}

		/// <summary>
		/// Only resets the expiry. The fetch happens on the next refresh request.
		/// </summary>
		public void MarkPropertiesAsExpired(object sender, EventArgs args)
		{
			expires = DateTime.MinValue;
		}

		/// <summary>
		/// Names are collected under the lock, sorted outside it, then used to look the entries up
		/// again under a second lock. Entries whose ID has no name are left out of the output.
		/// </summary>
		public override string ToString() {
			StringBuilder stringBuilder = new StringBuilder ();
			stringBuilder.AppendFormat ("Expires: {0}\n", expires);

			List<string> names = new List<string> ();
            lock (properties)
            {
                foreach (PropertyModelEntry property in properties.Values)
                {
                    if (string.IsNullOrEmpty(property.PropertyName.Name))
                    {
                        // An id whose name isn't registered yet (its table not loaded) can't be
                        // found by name below.
                        string name = DataIDService.Current.GetDataIDByID(property.PropertyName.ID).Name;
                        if (name != null)
                        {
                            names.Add(name);
                        }
                    }
                    else
                    {
                        names.Add(property.PropertyName.Name);
                    }
                }
            }
            names.Sort();

			lock (properties)
			{
				foreach(string name in names)
                {
                    // Each sorted name is turned back into its ID to find the entry's text.
                    stringBuilder.AppendFormat("{0}\n", properties[DataID.GetOrCreate(name).ID]);
                }
			}

			return stringBuilder.ToString ();
		}

		/// <summary>
		/// Divides by buff + 1 with the buff clamped to -0.9. Value 100 with buff 0.25 gives 80.
		/// Buff -0.95 is clamped to -0.9, giving 1000.
		/// </summary>
		public static double CalculateBuffReduceFormula(double value, double buff)
		{
			if (buff < MINIMUM_BUFF_VALUE)
			{
				buff = MINIMUM_BUFF_VALUE;
			}

			return (value / (buff + 1));
		}

		/// <summary>
		/// The cast truncates toward zero, so value 10 with buff -0.55 gives 4.5 and returns 4.
		/// </summary>
		public static int CalculateBuffEnlargeFormula(double value, double buff)
		{
			// Multiplies by buff + 1, with the buff clamped to -0.9: value 200 with buff 0.25 gives 250.
			return (int)(value * (Math.Max(MINIMUM_BUFF_VALUE, buff) + 1));
		}

		#region IResyncable

		public ResyncImportanceType ResyncImportance
		{
			get { return ResyncImportanceType.Critical; }
		}
		/// <summary>
		/// Clears the expiry first so the time check can't skip the fetch. If a fetch is already in
		/// flight, it still returns success at once.
		/// </summary>
		public IPromise Resync(ResyncReason reason)
		{
			MarkPropertiesAsExpired(null, null);
			return RefreshPropertiesDeferred();
		}
		#endregion
	}

	/// <summary>
	/// A single cached property value with change notification. Its DataID is resolved from the
	/// numeric ID once, at construction.
	/// </summary>
	public class PropertyModelEntry : NotificationObject
	{
        public PropertyModelEntry(long propertyName)
		{
            PropertyName = DataIDService.Current.GetDataIDByID(propertyName);
		}

        public DataID PropertyName { get; protected set; }

		protected double propertyValue;

		public double PropertyValue
		{
			// Every read asks the model to refresh without waiting, then returns the value cached
			// now. The fetch that read starts may change the value later.
			get {
                Refresh();
                return propertyValue;
			}
			set
			{
				SetProperty (ref propertyValue, value);
			}
		}

		public override string ToString() {
			// Reads the field rather than PropertyValue, so formatting an entry, including inside
			// PropertyModel.ToString under its lock, never starts a refresh.
			return string.Format ("{0}: {1}", PropertyName, propertyValue);
		}

		protected void Refresh()
		{
			PropertyModel.Current.RefreshPropertiesDeferred ();
		}
	}
}
