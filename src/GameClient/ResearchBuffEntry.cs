/*
 * A bindable row that shows one research buff: its localized name and its amounts at the current
 * and next level. Both are computed from the assigned property progression, and the stored strings
 * are returned only when no progression is set.
 */
using System;
using Turbine.ComponentModel;
using GameShared;

namespace GameClient {
    internal class ResearchBuffEntry : NotificationObject {     
        private PropertyAmount propAmount;

        #region Members
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value);}
        }
        
        private PropertyModderEntry propertyProg;
        public PropertyModderEntry PropertyProg
        {
            get { return propertyProg; }
            set 
            { 
                SetProperty(ref propertyProg, value);
                // The name is derived from the progression, so assigning one also relabels the
                // row.
                UpdateLocalizedBuffName();
            }
        }

        private int level;
        public int Level
        {
            get { return level; }
            set { SetProperty(ref level, value); }
        }

        private bool atMaxRank;
        public bool AtMaxRank
        {
            get { return atMaxRank; }
            set { SetProperty(ref atMaxRank, value);}
        }
        
        private string currentPropertyAmount;
        public string CurrentPropertyAmount
        {
            get
            {
                if (PropertyProg == null)
                {
                    return currentPropertyAmount.ToString();
                }
                // The current amount is the one for the level below Level. For example, Level 3
                // shows level 2 here and level 3 as the next amount. Level 0 shows "0".
                return GetPropertyAmountForLevel(Level-1);
            }
            set { SetProperty(ref currentPropertyAmount, value); }
        }

        private string nextPropertyAmount;
        public string NextPropertyAmount
        {
            get
            {
                if (PropertyProg == null)
                {
                    return nextPropertyAmount.ToString();
                }
                return GetPropertyAmountForLevel(Level);
            }
            set { SetProperty(ref nextPropertyAmount, value); }
        }

        void UpdateLocalizedBuffName()
        {
            this.Name = LocalizationService.Current.Get(propertyProg.PropertyInstance.Name);
        }
        #endregion

        #region helper functions
        /// <summary>
        /// Negative levels short-circuit to "0" before any lookup. One PropertyAmount is created on
        /// first use and reused. Percentage stats are multiplied by 100, so 0.25 is shown as
        /// "+25%".
        /// </summary>
        private string GetPropertyAmountForLevel(int level)
        {
            if (level < 0)
            {
                return "0";
            }
            if (propAmount == null)
            {
                propAmount = new PropertyAmount();
            }
            propAmount.SetToLevelAmount(PropertyProg, level);
            
            if (propAmount.PropertyStaticData.Percentage)
            {
                return String.Format("+{0}%", propAmount.Amount*100);
            }
            return String.Format("{0}", propAmount.Amount);
        }
        #endregion


        #region Data
        private bool highlightRow;
        public bool HighlightRow { get{ return this.highlightRow; } set { SetProperty(ref this.highlightRow, value); } }
        #endregion
    }


}
