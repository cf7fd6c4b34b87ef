/*
 * Tracks a player's daily shrine wishes and keeps the counts in PlayerPrefs. The constructor binds
 * StoredFree one-way to the shrine currency quantity, then loads the day's numbers, resetting them
 * first when the stored day differs from today. ResetNumbers only writes PlayerPrefs; the loads
 * that follow copy those values into the properties. Setters chain into derived values: DailyFree
 * and StoredFree recompute TotalFree, which sets FreeRemaining, and TotalGotten recomputes
 * TotalRemaining against the ShrineDailyMax constant. Per-currency counters live in
 * ShrineWishModelEntry objects created on demand.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using GameClient;
using GameShared;
using Turbine.ComponentModel;
using Turbine;
using Turbine.Bindings;
using Turbine.Logging;
using UnityEngine;

    /// <summary>
    /// With opt-in serialization, only members marked JsonProperty appear in the ToString output;
    /// here that is just the wish entries dictionary.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [Service]
    public class ShrineWishModel : NotificationObject
    {
        public ShrineWishModel()
        {
            bindingsCollection = new BindingsCollection(this);
			var shrineEntry = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry((long)ReservedDataID.CurrencyShrine);

            var storedFreeBinding = Binding.Create(shrineEntry, "quantity", BindingMode.OneWay);
            

            // The binding updates StoredFree when the currency quantity changes, and each update
            // recomputes TotalFree through the setter.
            bindingsCollection.SetBinding(StoredFreeProperty, storedFreeBinding);

            UpdateWishNumbersFromCache();
            UpdateTotalRemaining();
        }


        private int totalFree;
        public int TotalFree
        {
            get { return totalFree; }
            set
            {
                SetProperty(ref totalFree, value);
                // Any nonzero total counts as free wishes remaining. Example: DailyFree 3 plus
                // StoredFree 2 gives TotalFree 5 and FreeRemaining true, while a total of 0 gives
                // false.
                FreeRemaining = (0 != TotalFree);
            }
        }

        private bool freeRemaining;
        public bool FreeRemaining
        {
            get { return freeRemaining; }
            set { SetProperty(ref freeRemaining, value); }
        }


        private int dailyFree;
        public int DailyFree
        {
            get { return dailyFree; }
            set
            {
                SetProperty(ref dailyFree, value);
                // Persisted on every set, so the count survives restarts within the same day.
                PlayerPrefs.SetInt("Shrine_DailyFree", DailyFree);

                TotalFree = DailyFree + StoredFree;
            }
        }

        private int storedFree;
        public int StoredFree
        {
            get { return storedFree; }
            set
            {
                SetProperty(ref storedFree, value);
                TotalFree = DailyFree + StoredFree;
            }
        }

        public static readonly IBindingTarget StoredFreeProperty = PropertyBindingTarget.Register<ShrineWishModel>("StoredFree", BindingFlags.Instance | BindingFlags.Public);

        private BindingsCollection bindingsCollection;

        private int totalGotten;
        public int TotalGotten
        {
            get { return totalGotten; }
            set
            {
                SetProperty(ref totalGotten, value);
                PlayerPrefs.SetInt("Shrine_TotalGotten", TotalGotten);
                UpdateTotalRemaining();
            }
        }

        private int totalRemaining;
        public int TotalRemaining
        {
            get { return totalRemaining; }
            set { SetProperty(ref totalRemaining, value); }
        }

        [JsonProperty]
        private Dictionary<DataID, ShrineWishModelEntry> shrineWishEntries = new Dictionary<DataID, ShrineWishModelEntry>();

        /// <summary>
        /// Entries are keyed by currency DataID and created on first request, loading their
        /// counters from PlayerPrefs; later calls return the same instance.
        /// </summary>
        public ShrineWishModelEntry GetOrCreateShrineWishEntry(DataID currencyID)
        {
            ShrineWishModelEntry entry;
            if (!shrineWishEntries.TryGetValue(currencyID, out entry))
            {
                entry = new ShrineWishModelEntry(currencyID);
                shrineWishEntries.Add(currencyID, entry);
            }
            return entry;
        }

        /// <summary>
        /// Example: with ShrineDailyMax 10 and TotalGotten 4, TotalRemaining is 6. The constant is
        /// cast to int before the subtraction.
        /// </summary>
        void UpdateTotalRemaining()
        {
            TotalRemaining = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate("ShrineDailyMax")).Value - TotalGotten;
        }

        /// <summary>
        /// The stored day defaults to -1, so the first run resets. The comparison uses the UTC day
        /// of the month. PlayerPrefs.GetInt returns 0 for missing keys, so unset counts load as
        /// zero.
        /// </summary>
        private void UpdateWishNumbersFromCache()
        {

            int wishDay = PlayerPrefs.GetInt("Shrine_WishDay", -1);

            if (wishDay != DateTime.UtcNow.Day)
            {
                ResetNumbers();
                // Written after ResetNumbers, so the reset happens once for each day value.
                PlayerPrefs.SetInt("Shrine_WishDay", DateTime.UtcNow.Day);
            }

            DailyFree = PlayerPrefs.GetInt("Shrine_DailyFree");
            TotalGotten = PlayerPrefs.GetInt("Shrine_TotalGotten");


        }

        /// <summary>
        /// Takes the highest-level shrine building and finds the first property mod on it whose
        /// property is property_ShrineDailyFree. That mod's progression, read at index Level - 1,
        /// gives today's free wish count; a level 1 shrine, for example, uses index 0.
        /// </summary>
        private void ResetNumbers()
        {

            //get the level of the shrine
            BuildingModelEntry entry = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.Shrine);


            //zero out the current wish baselines
            PropertyModder shrinePropertyModder = StaticDataProvider.Get<PropertyModderTable>().Get(entry.BuildingDID);

            DataID freeWishesProgressionDID = DataID.Invalid;
            DataID freeWishesPropGroup = DataID.GetOrCreate("property_ShrineDailyFree");
            for (int i = 0; i < shrinePropertyModder.PropMods.Count; i++)
            {
                if (shrinePropertyModder.PropMods[i].Property.Equals(freeWishesPropGroup))
                {
                    freeWishesProgressionDID = shrinePropertyModder.PropMods[i].Progression;
                    break;
                }
            }


            int freeWishesTodayBaseline = (int)StaticDataProvider.Get<ProgressionTable>().Get<long>(freeWishesProgressionDID).GetValue(entry.Level - 1);

            PlayerPrefs.SetInt("Shrine_DailyFree", freeWishesTodayBaseline);

            // The per-wish counters for every ShrineWishTable entry are cleared as well. They use
            // the same key format as ShrineWishModelEntry, so entries created afterwards load
            // zero.
            PlayerPrefs.SetInt("Shrine_TotalGotten", 0);


            foreach (var wishDataID in StaticDataProvider.Get<ShrineWishTable>().GetIDs())
            {
                PlayerPrefs.SetInt(string.Format("Shrine_{0}_TimesGotten", wishDataID.Name), 0);
                PlayerPrefs.SetInt(string.Format("Shrine_{0}_TimesPaid", wishDataID.Name), 0);
            }

        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
