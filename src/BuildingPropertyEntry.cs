/*
 * Holds one row of a building's per-level stats table: its level, its power, whether it matches
 * the building's current level, and a list of display strings, one per column. The owning
 * BuildingPropertyManager creates the row and later calls SetProperties, which clears and rebuilds
 * the strings from static progression tables read at index Level - 1. It may then call
 * AddProgression to append a capacity cell. Both methods read manager.FocusBuilding, so a focus
 * building must be set before either is called.
 */
using GameShared;
using Turbine;
using System;
using System.Collections.Generic;
using GameShared.Combat;
using Turbine.Collections;
using Turbine.ComponentModel;
using GameClient;
using GameClient.UI;


    public class BuildingPropertyEntry : NotificationObject
    {
        private BuildingPropertyManager manager;
        private int level;
        public int Level
        {
            get { return level; }
            set { SetProperty(ref level, value, "Level"); }
        }

        private int power;
        public int Power
        {
            get { return power; }
            set { SetProperty(ref power, value, "Power"); }
        }

        private bool highlightRow;
        public bool HighlightRow
        {
            get { return highlightRow; }
            set { SetProperty(ref highlightRow, value, "HighlightRow"); }
        }

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set { SetProperty(ref selected, value, "Selected"); }
        }

        private NotifyList<string> properties = new NotifyList<string>();
        public NotifyList<string> Properties
        {
            get { return properties; }
            set { SetProperty(ref properties, value, "Properties"); }
        }

        public BuildingPropertyEntry(int lvl, BuildingPropertyManager mgr)
        {
            Level = lvl;
            // Even levels are striped: level 2 gets HighlightRow true and level 1 gets false.
            HighlightRow = (0 == Level % 2);
            manager = mgr;
        }

        public void SetProperties(PropertyModder propModder, DataID unlockStringProgression, string classTrained = null)
        {
            CheckSelected();

            UpdatePower();

            // Clearing here makes repeated calls replace the cells rather than accumulate them, so
            // AddProgression must run after this method, not before it.
            properties.Clear();

            // Cells are added in a fixed order: training unit, then unlock string, then one cell
            // per property modifier, which is the same order in which the manager adds its
            // headers.
            if (!string.IsNullOrEmpty(classTrained))
            {
                AddTrainingEntry(classTrained);
            }
            if (unlockStringProgression != DataID.Invalid)
            {
                AddUnlockStringEntry(unlockStringProgression);
            }

            if (propModder == null || propModder.PropMods.Count == 0)
                return;

            PropertyTable pt = StaticDataProvider.Get<PropertyTable>();
            ProgressionTable prT = StaticDataProvider.Get<ProgressionTable>();
            for (int i = 0; i < propModder.PropMods.Count; ++i)
            {
				IProgression progression = prT.Get(propModder.PropMods[i].Progression);
				if (progression is IProgression<double>)
				{
					bool p = pt.Get((long)propModder.PropMods[i].Property).Percentage;
					// Level 1 reads progression index 0.
					double val = progression.GetValue<double>(Level - 1);
					// Percentage properties are shown with a sign and a percent symbol, so 0.125
					// becomes "+12.5%"; other values use up to three decimals, so 2.5 becomes
					// "2.5".
					if (p)
					{
						Properties.Add(val.ToString("+0.###%"));
					}
					else
					{
						Properties.Add(val.ToString("0.###"));
					}
				}
				else
				{
					long val = progression.GetValue<long>(Level - 1);
					// Integer values use the section format "0;-#", so 0 prints as "0" and -3
					// prints as "-3".
					Properties.Add(val.ToString("0;-#"));
				}
            }
        }

        public void AddTrainingEntry(string classTrained)
        {
            // Enum.Parse throws if classTrained is not the name of a CombatClass member.
            CombatClass combatClass = (CombatClass)Enum.Parse(typeof(CombatClass), classTrained);
            TroopLookupService tls = ServiceProvider.Current.GetService<TroopLookupService>();
            IList<DataID> IDs = tls.GetUnitIDsForCombatClass(combatClass);
            LocalizationService loc = LocalizationService.Current;
            for (int i = 0; i < IDs.Count; ++i)
            {
                // Only the first unit whose required building level equals this row's level is
                // listed.
                if (Level == tls.GetCombatUnitForID(IDs[i]).RequiredBuildingLevel)
                {
                    Properties.Add(loc.Get(tls.GetCombatUnitForID(IDs[i]).FriendlyName, true));
                    return;
                }
            }

            // When no unit unlocks at this level, a single space is added so the row still fills
            // this column.
            Properties.Add(" ");
        }

        private void AddUnlockStringEntry(DataID unlockStringProgression)
        {
            LocalizationService loc = LocalizationService.Current;
            ProgressionTable prT = StaticDataProvider.Get<ProgressionTable>();
            IProgression<string> bldgModestr = prT.Get<string>(unlockStringProgression);
            // The progression value at this level is itself a string ID, which is then localized.
            string stringDid = bldgModestr.Get(Level - 1).ToString();
            Properties.Add(loc.Get(stringDid, true));
        }

        private void CheckSelected()
        {
            // Marks the row that matches the building's present level.
            Selected = (Level == manager.FocusBuilding.Level);
        }

        private void UpdatePower()
        {
            DataID progID = manager.FocusBuilding.BuildingStaticData.Power;
            ProgressionTable prT = StaticDataProvider.Get<ProgressionTable>();
            IProgression<long> progression = prT.Get<long>(progID);
            // The long power value is narrowed to int.
            Power = (int)progression.GetValue(Level - 1);
        }

        public void AddProgression(DataID capacityProgression, int multiplier=1)
        {
            ProgressionTable prT = StaticDataProvider.Get<ProgressionTable>();
            IProgression<long> progression = prT.Get<long>(capacityProgression);
            // For example, a progression value of 50 with a multiplier of 8 gives a cell of "400".
            long capacity = progression.GetValue(Level - 1) * multiplier;
            Properties.Add(capacity.ToString());
        }
}
