using Turbine.Bindings;
using UnityEngine;
using GameShared;
using System;
using GameClient;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;

/// <summary>
/// The hack View Model for this panel
/// </summary>
namespace GameClient
{
	public class CurrencyViewModel : NotificationMonoBehaviour
	{
		[SerializeField]
		private string currencyName;
		
		// The model associated with this panel
		// Used to display player's amount of associated currency
		private CurrencyModelEntry model;

		/// <summary>
		/// The name of the currency.
		///  This data binding should be the one-time initializer of the CurrencyViewModel.
		///  Other displays can bind to the Model to register themselves to CurrencyChanged
		///  events.
		/// </summary>
		/// <value>The name of the currency.</value>
		public string CurrencyName
		{
			get {return currencyName;}
			set
			{
				// The entry is fetched again only when the name really changes, so setting the
				// same name does nothing.
				if(SetProperty(ref currencyName, value, () => CurrencyName))
				{
					GetEntry();
				}
			}
		}

		/// <summary>
		/// The Model associated with the currency name. This will call
		/// UpdateValues when it is set.
		/// </summary>
		/// <value>The model.</value>
		public CurrencyModelEntry Model
		{
			get {return model;}
			set
			{
				// UpdateValues runs on every set, even when the same model is set again.
				SetProperty(ref model, value, () => Model);
				if(Model != null)
				{			
					Model.UpdateValues();
				}
			}	
		}

		// Unity start up event
		private void Awake()
		{
			// A name set in the inspector resolves its entry at start-up; a name set later by
			// binding uses the setter instead.
			if(!String.IsNullOrEmpty(currencyName))
			{
				GetEntry();
			}
		}

		// Unity Enable event
		private void OnEnable()
		{
			if(Model != null)
			{
				// Values are refreshed each time the panel is shown, so amounts changed while it
				// was hidden are current.
				Model.UpdateValues();
			}
		}
		
		/// <summary>
		/// Convenience method 
		/// </summary>
		private void GetEntry()
		{
			if(String.IsNullOrEmpty(currencyName))
			{
				return; // early out
			}

			// Any currency name resolves to an ID, so a misspelt name gets its own empty entry
			// rather than an error.
			DataID currencyDID = DataID.GetOrCreate(currencyName);
			Model = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(currencyDID);

		}
	}
}
