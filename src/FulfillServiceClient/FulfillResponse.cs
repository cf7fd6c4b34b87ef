/*
 * Holds a fulfillment result read from JSON, mapping each recipient GUID to a bundle of item and
 * experience lists. GetItems reads one recipient's bundle and merges entries that share Def and
 * Level into a new list with summed quantities. GetXP hands back that recipient's experience list
 * unmerged. A recipient that is not in the map gets an empty result from both, never null.
 * ToString dumps the whole response as indented JSON for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Newtonsoft.Json;

using ServiceClients.Shared;

namespace FulfillServiceClient
{
    [JsonObject(MemberSerialization.OptIn)]
    public class FulfillResponse
    {
        public class Bundle
        {
            [JsonProperty("items")]
            public List<Item> Items { get; set; } = new List<Item>();

            [JsonProperty("xp")]
            public List<Experience> XP { get; set; } = new List<Experience>();
        }

        [JsonProperty("recipients")]
        public Dictionary<Guid,Bundle> Recipients { get; set; } = new Dictionary<Guid, Bundle>();

        public FulfillResponse()
        {
            
        }

        public override string ToString() {
            // DefaultValueHandling.Ignore leaves out members still at null or zero, which keeps
            // the dump short.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings{
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.Indented
            });
        }

        /// <summary>
        /// Quantities add onto the first matching entry in results; for example, three bundle items
        /// (A, level 1, qty 2), (B, level 1, qty 1), (A, level 1, qty 3) give two entries, A with 5
        /// and B with 1.
        /// </summary>
        public List<Item> GetItems(Guid recipient)
        {
            var results = new List<Item>();
            Bundle bundle = null;
            // An unknown recipient returns the empty list here rather than null.
            if (!Recipients.TryGetValue(recipient, out bundle))
                return results;

            foreach (var item in bundle.Items)
            {
                var existing = FindMatchingItem(results, item);
                if (existing != null)
                {
                    existing.Quantity += item.Quantity;
                }
                else
                {
                    results.Add(new Item(item));
                }
            }

            return results;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose Def and Level both compare equal with ==,
        /// or null if none does; this makes GetItems quadratic in the bundle size.
        /// </summary>
        private Item FindMatchingItem(List<Item> list, Item newItem)
        {
            foreach( var i in list)
            {
                if (i.Def == newItem.Def && i.Level == newItem.Level)
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetItems, this does no merging, so repeated experience entries come back one by
        /// one.
        /// </summary>
        public IEnumerable<Experience> GetXP(Guid recipient)
        {
            Bundle bundle = null;
            if (!Recipients.TryGetValue(recipient, out bundle))
            {
                return Enumerable.Empty<Experience>();
            }
            
            return bundle.XP.AsEnumerable();

        }

    }


}
