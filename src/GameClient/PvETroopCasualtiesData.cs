using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// One troop type's line of a combat report: its icon and tier, how many survived and how many
    /// were wounded.
    /// </summary>
    public class PvETroopCasualtiesData : NotificationObject
    {
        public PvETroopCasualtiesData(string icon, long survived, long wounded, int tier)
        {
            Icon = icon;
            Survived = survived;
            Wounded = wounded;
            Tier = tier;
        }

        public string Icon { get; private set; }

        public long Survived { get; private set; }

        public long Wounded { get; private set; }

        public int Tier { get; private set; }
    }
}
