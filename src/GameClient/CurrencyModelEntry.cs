using System.Collections.Generic;
using Turbine;
using Turbine.Bindings;
using GameShared;
using Turbine.ComponentModel;
using Turbine.Logging;
using UnityEngine;
using Turbine.DependencyInjection;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	/// <summary>
	/// Holds one currency's wallet amount, a display amount held back by in-flight particles, its
	/// unlock state and its income bonuses, all raising change notifications for binding.
	/// </summary>
	public class CurrencyModelEntry : NotificationObject
	{
		//prefab for the particle (used for gold, research, and Orbs)
		public GameObject CollectionPrefab;

		//prefab for particle when currency is rewarded to the player
		public GameObject RewardPrefab;

		#region Properties

		private PropertyModel propModel;

		// Castle Level required to unlock the currency
		private int requiredLevel;

		// BindingsCollection
		private BindingsCollection bindingsCollection;

		// The quantity of currency the player has
		private long m_quantity;
		/// <summary>
		/// This is the quantity minus the summed delayed particle amounts, so the UI counts up as
		/// particles land.
		/// </summary>
		private long displayQuantity;

		// Is the currency unlocked yet?
		private bool isUnlocked;

		// Currency DataID
		private DataID currencyDID;

		// Currency Property Map
		private CurrencyPropertyMap currencyPropMap;

		/// <summary>
		/// Property to bind to the Castle Level
		/// </summary>
		public static readonly IBindingTarget CastleLevelProperty = PropertyBindingTarget.Register<CurrencyModelEntry>(nameof(CastleLevel));

		// Currency Item Data
		private Item currencyStaticData;

		// The total income for this currency
		private int totalIncome;

		// The total bonus multiplier
		private double bonusMultiplier;

		// Bonus multiplier from VIP
		private double bonusVIP;

		//Percentages value of each bonus
		private double percentVIP;

		// Bonus multiplier from tech
		private double bonusResearch;
		public double percentResearch;

		// Bonus multiplier from abilities
		private double bonusAbility;
		public double percentAbility;

		// Bonus multiplier from items
		private double bonusItem;
		public double percentItem;

		private Dictionary<ParticleToTarget, long> delayedQuantity = new Dictionary<ParticleToTarget, long>();

		#endregion

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="did">The DataID of the currency</param>
		public CurrencyModelEntry(long did)
		{
			// Grab our static data tables.
			var itemTable = StaticDataProvider.Get<ItemTable>();
			var propMapTable = StaticDataProvider.Get<CurrencyPropertyMapTable>();

			// Parse the GameConstant from the DID
			CurrencyDID = DataIDService.Current.GetDataIDByID(did);
			// Construction throws if the id does not resolve or has no item row, so
			// GetOrCreateCurrencyEntry throws for an unknown id.
			Guard.State.IsNotDefault(CurrencyDID, "Failed to resolve currency model id for \"{0}\".", did);

			// Get the properties of the id from the models tables
			CurrencyStaticData = itemTable.Get(CurrencyDID);
			Guard.State.IsNotNull(CurrencyStaticData, "Failed to lookup currency \"{0}\" from item table.", CurrencyDID);

			// A missing required level becomes 0, so the currency is unlocked at any castle level
			// of 0 or more.
			requiredLevel = CurrencyStaticData.RequiredCastleLevel.GetValueOrDefault();
			CurrencyPropMap = propMapTable.Get(CurrencyDID);

			// setup currency income values
			propModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();

			// Bind the castle level from the building model so the unlock state follows it.
			bindingsCollection = new BindingsCollection(this);
			BindingBase castleLevelBinding = Binding.Create(ServiceProvider.Current.GetRequiredService<BuildingModel>(), nameof(BuildingModel.CurrentCastleLevel), BindingMode.OneWay);
			// The one-way binding pushes the building model's castle level into CastleLevel, which
			// recomputes IsUnlocked.
			bindingsCollection.SetBinding(CastleLevelProperty, castleLevelBinding);
			// Load the collection bit
			if (!string.IsNullOrEmpty(CurrencyStaticData.CollectionPrefab))
			{
				// Prefabs load asynchronously and stay null until loaded, so CollectionPrefab can
				// still be null at harvest time.
				AssetBundleUtils.FetchAssetDeferred<GameObject>(CurrencyStaticData.CollectionPrefab)
					.Then(go => this.CollectionPrefab = go);
			}
			// And the reward bit
			if (!string.IsNullOrEmpty(CurrencyStaticData.RewardPrefab))
			{
				AssetBundleUtils.FetchAssetDeferred<GameObject>(CurrencyStaticData.RewardPrefab)
					.Then(go => this.RewardPrefab = go);
			}
		}

		/// <summary>
		/// Resets the currency to zero
		/// </summary>
		public void Reset()
		{
			quantity = 0;
		}

		/// <summary>
		/// Gets the quantity raw of the wallet currency
		/// </summary>
		public long quantity
		{
			get { return m_quantity; }
			set
			{
				// Every change to the real quantity recomputes the display quantity so both stay
				// consistent.
				SetProperty(ref m_quantity, value, nameof(quantity));
				UpdateDisplayQuantity();
			}
		}

		/// <summary>
		/// Gets or sets the display quantity which lags the actual quantity while we wait for particles to finish
		/// </summary>
		public long DisplayQuantity
		{
			get
			{
				return displayQuantity;
			}
			set
			{
				SetProperty(ref displayQuantity, value);
			}
		}

		/// <summary>
		/// Recalculate the display quantity based on delayed particles
		/// </summary>
		private void UpdateDisplayQuantity()
		{
			long qty = 0;

			foreach (long delayed_qty in delayedQuantity.Values)
			{
				qty += delayed_qty;
			}

			DisplayQuantity = quantity - qty;
		}

		/// <summary>
		/// Add a new delayed particle amount for a particle; or update or remove it if already present.
		/// </summary>
		/// <param name="particle"></param>
		/// <param name="amount"></param>
		public void UpdateDelayedQuantity(ParticleToTarget particle, long amount)
		{
			// A new particle's amount is added without recomputing, so the display value only
			// changes on the next update of that particle or of the quantity.
			if (!delayedQuantity.ContainsKey(particle))
			{
				delayedQuantity.Add(particle, amount);
				return;
			}
			else
			{
				// Updating an existing particle to zero or less removes it, releasing its
				// held-back amount.
				if (amount <= 0)
				{
					delayedQuantity.Remove(particle);
				}
				else
				{
					delayedQuantity[particle] = amount;
				}
			}

			/// Recalculate the current display value
			this.UpdateDisplayQuantity();
		}

		/// <summary>
		/// Sets the CastleLevel, which updates the IsUnlocked property
		/// </summary>
		public int CastleLevel
		{
			set
			{
				// Determine whether the currency is unlocked yet based on castle level
				IsUnlocked = (value >= requiredLevel);
			}
		}

		/// <summary>
		/// Gets whether the currency is unlocked or not
		/// </summary>
		public bool IsUnlocked
		{
			get { return isUnlocked; }
			set { SetProperty(ref isUnlocked, value); }
		}

		/// <summary>
		/// Gets the DataID of the currency
		/// </summary>
		public DataID CurrencyDID
		{
			get { return this.currencyDID; }
			set { SetProperty(ref currencyDID, value); }
		}

		/// <summary>
		/// Gets the Property Map of the currency
		/// </summary>
		public CurrencyPropertyMap CurrencyPropMap
		{
			get { return this.currencyPropMap; }
			set { SetProperty(ref currencyPropMap, value); }
		}

		/// <summary>
		/// Gets the static data of the currency
		/// </summary>
		public Item CurrencyStaticData
		{
			get { return this.currencyStaticData; }
			set { SetProperty(ref currencyStaticData, value); }
		}

		/// <summary>
		/// Overrides the ToString method to print out info
		/// </summary>
		public override string ToString()
		{
			return CurrencyDID.Name;
		}

		/// <summary>
		/// Update all currency properties
		/// </summary>
		public void UpdateValues()
		{
			// Currencies with no property map never get bonus values and keep their defaults.
			if (propModel == null || CurrencyPropMap == null) return;

			BonusVIP = propModel.GetValueForProperty(CurrencyPropMap.Bonus_VIP);
			BonusResearch = propModel.GetValueForProperty(CurrencyPropMap.Bonus_Research);
			BonusItem = propModel.GetValueForProperty(CurrencyPropMap.Bonus_Item);
			BonusAbility = propModel.GetValueForProperty(CurrencyPropMap.Bonus_Ability);

			CalculateTotalBonus();
		}

		/// <summary>
		/// Calculates the total bonus for the currency income.
		/// </summary>
		private void CalculateTotalBonus()
		{
			BonusMultiplier = propModel.GetValueForProperty(CurrencyPropMap.CumulativeGenerationBonus);
			// Example: a cumulative bonus of 0.25 on a base income of 400 gives (1 + 0.25) * 400 =
			// 500, truncated to an int.
			TotalIncome = (int)((1f + BonusMultiplier) * propModel.GetValueForProperty(CurrencyPropMap.Income_Total));

			// Set percentage values for progress bars
			PercentVIP = BonusMultiplier != 0 ? BonusVIP / BonusMultiplier : 0;
			PercentResearch = BonusMultiplier != 0 ? BonusResearch / BonusMultiplier : 0;
			PercentItem = BonusMultiplier != 0 ? BonusItem / BonusMultiplier : 0;
			PercentAbility = BonusMultiplier != 0 ? BonusAbility / BonusMultiplier : 0;
		}

		/// <summary>
		/// Gets the TotalIncome for the currency
		/// </summary>
		public int TotalIncome
		{
			get { return totalIncome; }
			set { SetProperty(ref totalIncome, value); }
		}

		/// <summary>
		/// Gets the total bonus multiplier for the currency
		/// </summary>
		public double BonusMultiplier
		{
			get { return bonusMultiplier; }
			set { SetProperty(ref bonusMultiplier, value); }
		}

		/// <summary>
		/// Gets the VIP bonus for the currency
		/// </summary>
		public double BonusVIP
		{
			get { return bonusVIP; }
			set { SetProperty(ref bonusVIP, value); }
		}
		public double PercentVIP
		{
			get { return percentVIP; }
			set { SetProperty(ref percentVIP, value); }
		}

		/// <summary>
		/// Gets the Research bonus for the currency
		/// </summary>
		public double BonusResearch
		{
			get { return bonusResearch; }
			set { SetProperty(ref bonusResearch, value); }
		}
		public double PercentResearch
		{
			get { return percentResearch; }
			set { SetProperty(ref percentResearch, value); }
		}

		/// <summary>
		/// Gets the Ability bonus for the currency
		/// </summary>
		public double BonusAbility
		{
			get { return bonusAbility; }
			set { SetProperty(ref bonusAbility, value); }
		}
		public double PercentAbility
		{
			get { return percentAbility; }
			set { SetProperty(ref percentAbility, value); }
		}
		
		/// <summary>
		/// Gets the Item bonus for the currency
		/// </summary>
		public double BonusItem
		{
			get { return bonusItem; }
			set { SetProperty(ref bonusItem, value); }
		}
		public double PercentItem
		{
			get { return percentItem; }
			set { SetProperty(ref percentItem, value); }
		}
	}
}
