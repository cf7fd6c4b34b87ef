/*
 * View-model rows for a property value: PropertyAmount pairs an amount with the property's static
 * data and formats it, and the two subclasses add the change up to the next progression level.
 * Setting Amount or PropertyStaticData recomputes LocalizedAmount and raises its change.
 * SetToLevelAmount and SetToMaxAmount fill both values from a PropertyModderEntry.
 */
using System;
using Turbine.ComponentModel;
using Log = Turbine.Logging.LogManager;

namespace GameClient
{
	public class PropertyAmount : NotificationObject
	{
		private GameShared.Property propertyStaticData;
		private bool highlightRow;
		private double amount;
		private string localizedAmount = string.Empty;

		public PropertyAmount() : base()
		{
		}

		public GameShared.Property PropertyStaticData
		{
			get
			{
				return propertyStaticData;
			}
			set
			{
				this.SetProperty(ref this.propertyStaticData, value);
                UpdateLocalizedAmount();
			}
		}

		public string LocalizedAmount
		{
			get
			{ // Lazy creation
				// Stays empty until a format has run with PropertyStaticData set.
				if (localizedAmount == string.Empty)
				{
					UpdateLocalizedAmount();
				}
				return localizedAmount;
			}
		}

		public bool HighlightRow
		{
			get
			{
				return highlightRow;
			}
			set
			{
				this.SetProperty(ref highlightRow, value);
			}
		}

		private void UpdateLocalizedAmount()
		{
            if (PropertyStaticData != null)
            {
                // Percentage values are stored as fractions, so 0.125 formats as "+12.5%"; other
                // values keep up to three decimals, so 3.14159 becomes "3.142".
                if (PropertyStaticData.Percentage)
                {
                    localizedAmount = Amount.ToString("+0.###%");
                }
                else
                {
                    localizedAmount = Amount.ToString("0.###");
                }
            }
			// Raised even when nothing was formatted, so bound text reads the lazy getter again.
			RaisePropertyChanged("LocalizedAmount");
		}

		public double Amount
		{
			get
			{
				return amount;
			}
			set
			{
				this.SetProperty(ref amount, value);
				UpdateLocalizedAmount();
				RaisePropertyChanged("AmountString");
			}
		}

		public string AmountString
		{
			get
			{
				// PropertyStaticData must be set before this is read; as a percentage 0.125 gives
				// "+12.5%", and otherwise 3 gives "+3".
				if (PropertyStaticData.Percentage)
				{
					return "+" + (Amount * 100) + "%";
				}
				else
				{
					return "+" + Amount;
				}
			}
		}

		public void SetToMaxAmount(GameShared.PropertyModderEntry propProg)
		{
			PropertyStaticData = propProg.PropertyInstance;
			Amount = propProg.GetProgressionMaxValue<double>();
		}

		public virtual void SetToLevelAmount(GameShared.PropertyModderEntry propProg, int level)
		{
			PropertyStaticData = propProg.PropertyInstance;
			Amount = (double)propProg.GetDoubleProgressionValue(level);
		}
	}

	public class PropertyAmountNextDifferential : PropertyAmount
	{
		private double differential;

		public PropertyAmountNextDifferential() : base()
		{
		}

		public double Differential
		{
			get
			{
				return differential;
			}
			set
			{
				this.SetProperty(ref differential, value);
			}
		}

		public override void SetToLevelAmount(GameShared.PropertyModderEntry propProg, int level)
		{
			base.SetToLevelAmount(propProg, level);
			// Gap to the next level: if level 3 is 10 and level 4 is 15, Differential is 5.
			Differential = (double)propProg.GetDoubleProgressionValue(level + 1) - Amount;
		}
	}

	public class PropertyBuildingNextDifferential : PropertyAmount
	{
        private double differential;
        private double nextLevelAmount;
        private bool isInitialBuild;

        public PropertyBuildingNextDifferential() : base() { }

		public double Differential
		{
			get
			{
				return differential;
			}
			set
			{
				this.SetProperty(ref differential, value);
			}
		}

		public double NextLevelAmount
		{
			get
			{
				return nextLevelAmount;
			}
			set
			{
				this.SetProperty(ref nextLevelAmount, value);
				RaisePropertyChanged("NextLevelAmountString");
			}
		}

		public string NextLevelAmountString
		{
			get
			{
				if (PropertyStaticData.Percentage)
				{
					// 0.25 shows as "25%", without the leading plus that AmountString adds.
					return NextLevelAmount*100 + "%";
				}
				else
				{
					return NextLevelAmount.ToString();
				}
			}
		}
		
		public bool IsInitialBuild
		{
			get
			{
				return isInitialBuild;
			}
			set
			{
				this.SetProperty(ref isInitialBuild, value);
			}
		}

        public override void SetToLevelAmount(GameShared.PropertyModderEntry propProg, int level)
        {
            base.SetToLevelAmount(propProg, level);
            // A negative level marks a building not yet built; level -1 is compared against level
            // 0.
            IsInitialBuild = level < 0;
            Differential = CalculateNextLevelUpgradeDiff(propProg, level);
        }

		private double CalculateNextLevelUpgradeDiff(GameShared.PropertyModderEntry propProg, int level)
		{
			NextLevelAmount = propProg.GetDoubleProgressionValue(level + 1);
			// NextLevelAmount is stored first, so its string change is raised before the
			// difference is returned.
			return NextLevelAmount - Amount;
		}
	}
}
