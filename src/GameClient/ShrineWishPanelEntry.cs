using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// One wish the shrine offers: the currency it grants, how much of it, and its gold cost.
    /// </summary>
    public class ShrineWishPanelEntry : NotificationObject
    {
        private CurrencyModelEntry currencyEntry;
        private long amount;
        private long cost;

        public CurrencyModelEntry CurrencyEntry
        {
            get { return currencyEntry; }
            set { SetProperty(ref currencyEntry, value, "CurrencyEntry"); }
        }

        public long Amount
        {
            get { return amount; }
            set { SetProperty(ref amount, value, "Amount"); }
        }

        public long Cost
        {
            get { return cost; }
            set { SetProperty(ref cost, value, "Cost"); }
        }
    }
}
