/*
 * Backs a gold-spend confirmation panel and its switch for pausing that confirmation.
 * GoldSpendConfirmationUtils decides whether confirmation should show from a remote flag, read
 * once and cached, and a next-trigger date kept in PlayerPrefs. The view is filled from a
 * GoldSpendConfirmationParameters object with header, body and confirm command. Its toggle command
 * moves the stored date to tomorrow or back to the minimum, then recomputes the disabled flag
 * through the utils.
 */
using System;
using GameShared;
using Turbine.Bindings;
using UnityEngine;
using GameClient;
using Turbine.ComponentModel;

namespace GameClient
{
	public static class GoldSpendConfirmationUtils
	{
		static readonly string NEXT_TRIGGER_DATE = "GOLDSPENDCONFIRM_NEXT_TRIGGER_DATE";
		public static DateTime NextTriggerDate
		{
			get
			{
				if (PlayerPrefs.HasKey (NEXT_TRIGGER_DATE))
					return PlayerPrefsExtensions.GetDateTime (NEXT_TRIGGER_DATE).ToLocalTime ();
				return DateTime.MinValue;
			}
			set
			{
				PlayerPrefsExtensions.SetDateTime(NEXT_TRIGGER_DATE, value);
			}
		}

		/// <summary>
		/// ripcordChecked limits the flag lookup to once per process, so later changes to the
		/// remote flag are not picked up by this class.
		/// </summary>
		static bool ripcordChecked;
		static bool ripcordEnabled;
		public static bool GoldSpendConfirmEnabled()
		{
			if (!ripcordChecked)
			{
				ripcordEnabled = RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment ("ripcord_GoldSpendConfirmation");
				ripcordChecked = true;
			}

			// Confirmation shows only while the flag is on and today has reached the stored date,
			// so storing tomorrow suppresses it for the rest of today.
			return ripcordEnabled && DateTime.Today >= GoldSpendConfirmationUtils.NextTriggerDate;
		}
	}

	public class GoldSpendConfirmationParameters
	{
		public string HeaderText;
		public string BodyText;
		public ICommand ConfirmCommand;
	}

	public class GoldSpendConfirmationView : PanelView, IInitializable
	{
		private string headerText;
		private string bodyText;
		private Turbine.ComponentModel.ICommand confirmDialogCommand;
		private bool goldSpendConfirmDisabled;


		public string HeaderText
		{
			get
			{
				return headerText;
			}
			set
			{
				SetProperty(ref headerText, value, () => HeaderText);
			}
		}

		public string BodyText
		{
			get
			{
				return bodyText;
			}
			set
			{
				SetProperty(ref bodyText, value, () => BodyText);
			}
		}

		public ICommand ConfirmDialogCommand
		{
			get
			{
				return confirmDialogCommand;
			}
			set
			{
				SetProperty(ref confirmDialogCommand, value, () => ConfirmDialogCommand);
			}
		}

		public bool GoldSpendConfirmDisabled
		{
			get
			{
				return goldSpendConfirmDisabled;
			}

			set
			{
				SetProperty(ref goldSpendConfirmDisabled, value, () => GoldSpendConfirmDisabled);
			}
		}

		public void Initialize (object arg, object panelType)
		{
			// The cast throws if arg has another type, and a null arg throws on the next line.
			GoldSpendConfirmationParameters goldConfirmationParams = (GoldSpendConfirmationParameters)arg;
			HeaderText = goldConfirmationParams.HeaderText;
			BodyText = goldConfirmationParams.BodyText;
			ConfirmDialogCommand = goldConfirmationParams.ConfirmCommand;

			// Disabled is the inverse of the utils check, so it is also true whenever the remote
			// flag is off.
			GoldSpendConfirmDisabled = !GoldSpendConfirmationUtils.GoldSpendConfirmEnabled ();
		}

		private ICommand toggleGoldSpendConfirmCommand;
		public ICommand ToggleGoldSpendConfirmCommand
		{
			get
			{
				if(toggleGoldSpendConfirmCommand == null)
				{
					toggleGoldSpendConfirmCommand = new RelayCommand( arg => ToggleGoldSpendConfirm());
				}

				return toggleGoldSpendConfirmCommand;
			}
		}

		private void ToggleGoldSpendConfirm()
		{
			if (GoldSpendConfirmDisabled) {
				// Re-enabling clears the date, but the recomputed flag still reads disabled if the
				// remote flag is off.
				GoldSpendConfirmationUtils.NextTriggerDate = DateTime.MinValue;
				GoldSpendConfirmDisabled = !GoldSpendConfirmationUtils.GoldSpendConfirmEnabled ();
			} else 
			{
				var tomorrow = DateTime.Today.AddDays(1);
				GoldSpendConfirmationUtils.NextTriggerDate = tomorrow;
				GoldSpendConfirmDisabled = !GoldSpendConfirmationUtils.GoldSpendConfirmEnabled ();
			}
		}
	}
}
