/*
 * Drives one language-choice button in a list. Setting LanguageCode shows the flag object whose
 * code matches and hides the whole item when no localization resource exists for that code, unless
 * it is the current locale. The current language also cannot be clicked, and the image is enabled
 * only for it. A click opens a confirmation dialog that names a controller and a command as
 * strings and passes the language code as the command parameter.
 */
using System;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace GameClient
{
	[Serializable]
	public class LanguageCodeGameObject
	{
		public string LanguageCode;
		public GameObject GameObject;
	}

	public class FlagButton : NotificationMonoBehaviour, IListViewItem
	{
		bool currLanguage = false;       
		private Button button;

		private string languageCode = string.Empty;

		[SerializeField] private Image image;
		[SerializeField] private List<LanguageCodeGameObject> flags = new List<LanguageCodeGameObject>();

		private void Awake()
		{
			button = GetComponent<Button>();
		}

		public string LanguageCode
		{
			get { return languageCode; }
			set
			{
				SetProperty(ref languageCode, value, "LanguageCode", onLanguageCodeChange);

				// The steps below run on every assignment, even when SetProperty finds the code
				// unchanged, so visibility and interactivity always reflect the current locale.
				currLanguage = LocalizationService.Current.GetLocale() == languageCode;

				var hasEntry = ResourceUtils.HasEntry(LocalizationService.Current.GetResourceName(languageCode));
				// The current locale stays visible even when its resource entry is missing.
				gameObject.SetActive(hasEntry || currLanguage);

				if(null != button)
				{
					// The button is clickable only for a different language that has a resource,
					// so reselecting the active locale is impossible.
					button.interactable = !currLanguage && hasEntry;
				}

				if (null != image)
				{
					image.enabled = currLanguage;
				}
			}
		}

		private void onLanguageCodeChange(string oldValue, string newValue)
		{
			// Every flag whose code equals the new value is shown and all others are hidden, so
			// duplicate codes would show several flags.
			for (int i = 0; i < flags.Count; i++)
			{
				if (flags[i].GameObject != null)
				{
					flags[i].GameObject.SetActive(flags[i].LanguageCode == newValue);
				}
			}
		}

		public void onClick()
		{
			string text = LocalizationService.Current.Get("LANGUAGE_CONFIRM_V2");
			string proceedController = "LocalizationService";
			string proceedCommand = "SetLocalePrefsCommand";
			string cancelButtonText = LocalizationService.Current.Get("LANGUAGE_SELECTION");
			string proceedArgument = languageCode;

			DialogUtils.ConfirmDialog(text, proceedController, proceedCommand, 
				cancelText: cancelButtonText,
				confirmCommandParameter:proceedArgument);
		}
		
		public ListView ParentListView { get; set; }

	}
}
