/*
 * Holds per-currency shrine counters mirrored in PlayerPrefs. The constructor loads TimesGotten
 * and TimesPaid from keys built from the currency name, and each setter writes its new value back
 * to the same key.
 */
using Turbine.ComponentModel;
using GameClient;
using GameShared;
using Turbine;
using UnityEngine;

    public class ShrineWishModelEntry : NotificationObject
    {

        public ShrineWishModelEntry(DataID currency)
        {
            // Assigned first because the setters called next build their PlayerPrefs keys from
            // currencyDID.
            currencyDID = currency;
            // A missing key reads as 0, and this assignment writes the loaded value straight back
            // through the setter.
            TimesGotten = PlayerPrefs.GetInt(string.Format("Shrine_{0}_TimesGotten", currency.Name));
            TimesPaid = PlayerPrefs.GetInt(string.Format("Shrine_{0}_TimesPaid", currency.Name));
        }

        private DataID currencyDID;

        private int timesGotten;
        public int TimesGotten
        {
            get { return timesGotten; }
            set
            {
                SetProperty(ref timesGotten, value);
                PlayerPrefs.SetInt(string.Format("Shrine_{0}_TimesGotten", currencyDID.Name), TimesGotten);
            }
        }

        private int timesPaid;
        public int TimesPaid
        {
            get { return timesPaid; }
            set
            {
                SetProperty(ref timesPaid, value);
                PlayerPrefs.SetInt(string.Format("Shrine_{0}_TimesPaid", currencyDID.Name), TimesPaid);
            }
        }
        	
    }
