/*
 * Keeps up to fifty wrapped events in a map keyed by id and mirrors the map to a file so the
 * events outlast a restart. The path constructor loads any saved file. AddEventToCache and
 * EventCompleted change the map and then rewrite the whole file, while the count and listing calls
 * trim the map without saving. The single schema field lets the JSON helpers read and write the
 * map as one record.
 */
#pragma warning disable 1591

namespace GameClient
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using Avro;
	using Avro.Specific;
	using GameShared;

	public class EventCache : ISpecificRecord
	{
		public static Schema _SCHEMA = Avro.Schema.Parse(@"{""type"":""record"",""name"":""EventCache"",""namespace"":""GameClient"",""fields"":[{""name"":""GuidsToWrappedEvents"",""type"":{""type"":""map"",""values"":{""type"":""record"",""name"":""CachedEventWrapper"",""namespace"":""GameClient"",""fields"":[{""name"":""Id"",""type"":""string""},{""name"":""Fingerprint"",""type"":""long""},{""name"":""Name"",""type"":""string""},{""name"":""Data"",""type"":""bytes""}]}}}]}");
		public virtual Schema Schema
		{
			get
			{
				return _SCHEMA;
			}
		}
        
		/// <summary>
		/// Shared state for every method. Keys are the event ids, so adding an id that is already
		/// present replaces its entry instead of growing the map.
		/// </summary>
		private Dictionary<string, CachedEventWrapper> _GuidsToWrappedEvents;

        private const int CacheSizeLimit = 50;

        private readonly string savePath;
        
        public Dictionary<string, CachedEventWrapper> GuidsToWrappedEvents
		{
			get
			{
				return _GuidsToWrappedEvents;
			}
			set
			{
				_GuidsToWrappedEvents = value;
			}
		}

		public virtual object Get(int fieldPos)
		{
			switch (fieldPos)
			{
			case 0: return GuidsToWrappedEvents;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
			};
		}
		
		public virtual void Put(int fieldPos, object fieldValue)
		{
			switch (fieldPos)
			{
			case 0: GuidsToWrappedEvents = (Dictionary<string, CachedEventWrapper>)fieldValue; break;
			default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
			}
		}

        /// <summary>
        /// Chains to the parameterless constructor first so the map exists before the load step
        /// fills it.
        /// </summary>
        public EventCache(string savePath) : this()
        {
            this.savePath = savePath;

            LoadSerializedEvents();
        }

        /// <summary>
        /// Leaves savePath null, so nothing is loaded. Each later save then fails inside the catch
        /// in ReserializeEvents, which keeps this instance in memory only.
        /// </summary>
        public EventCache()
        {
            GuidsToWrappedEvents = new Dictionary<string, CachedEventWrapper>();
        }

        private void LoadSerializedEvents()
        {
            if (string.IsNullOrEmpty(savePath))
            {
                return;
            }

            try
            {
                if (File.Exists(savePath))
                {
                    // FileMode.Open needs an existing file, which the Exists check ensures. Any
                    // failure in opening or reading is swallowed, so the constructor does not
                    // throw for a bad file.
                    FileStream eventsFile = new FileStream(savePath, FileMode.Open);

                    this.DeserializeFromNormalJson(eventsFile);

                    eventsFile.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReserializeEvents()
        {
            try
            {
                // FileMode.Create replaces any earlier file, so each save holds only what is in
                // the map now.
                FileStream eventsFile = new FileStream(savePath, FileMode.Create);

                this.SerializeToNormalJson(eventsFile);

                eventsFile.Close();
            }
            catch (Exception)
            {
            }
        }

        private void LimitCacheCount()
        {
            // Drops the first key the dictionary enumerates until the count is at most fifty; with
            // 53 entries it makes three removals and stops at 50.
            while (GuidsToWrappedEvents.Count > CacheSizeLimit)
            {
                GuidsToWrappedEvents.Remove(GuidsToWrappedEvents.Keys.First());
            }
        }

        public int GetNumberOfCachedEvents()
        {
            LimitCacheCount();
            return GuidsToWrappedEvents.Count;
        }

        public bool EventCompleted(CachedEventWrapper completedEvent)
        {
            return EventCompleted(completedEvent.Id);
        }

        /// <summary>
        /// Turns the id into the string key through ToString("N"), so it only matches entries whose
        /// Id was stored in that same form.
        /// </summary>
        public bool EventCompleted(SafeGuid completedEventId)
        {
            return EventCompleted(completedEventId.ToString("N"));
        }

        /// <summary>
        /// Removes the id and rewrites the file even when the id was absent, returning false in
        /// that case.
        /// </summary>
        public bool EventCompleted(string completedEventId)
        {
            bool ret = GuidsToWrappedEvents.Remove(completedEventId);

            //save remaining cached events
            ReserializeEvents();

            return ret;
        }

        public IEnumerable<CachedEventWrapper> GetCachedEvents()
        {
            LimitCacheCount();
            // Returns the dictionary's live Values view rather than a copy.
            return GuidsToWrappedEvents.Values;
        }

        public void AddEventToCache(CachedEventWrapper newEvent)
        {
            GuidsToWrappedEvents[newEvent.Id] = newEvent;

            LimitCacheCount();

            //save remaining cached events
            ReserializeEvents();
        }

        public bool TryGetEventById(string id, out CachedEventWrapper retrievedEvent)
        {
            return GuidsToWrappedEvents.TryGetValue(id, out retrievedEvent);
        }
    }
}
