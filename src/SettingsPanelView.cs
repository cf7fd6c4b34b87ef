/*
 * Exposes four bindable commands for the settings panel, each opening an external page in the
 * default browser. Each command is created on first access and calls a public method, so the
 * methods can also be wired directly as handlers. Each method reads its address from a
 * localization key, so the address can differ per language: TOS_LINK, PRIVACY_POLICY_LINK,
 * PRIVACY_POLICY_AD_LINK and FORUMS_LINK.
 */
using Turbine;
using Turbine.Unity;
using gs = GameShared;
using UnityEngine;
using Turbine.ComponentModel;
using GameClient;

	public class SettingsPanelView : MonoBehaviour
	{
		public SettingsPanelView () {}


	    private ICommand openTOSCommand;

	    /// <summary>
	    /// Created once and cached, so bindings that read the property repeatedly get the same
	    /// command instance.
	    /// </summary>
	    public ICommand OpenTOSCommand
	    {
	        get
	        {
	            if (openTOSCommand == null)
	            {
                    openTOSCommand = new RelayCommand(arg => OpenTOS());
	            }
                return openTOSCommand;
	        }
	    }

		private ICommand openPrivacyPolicyCommand;

		public ICommand OpenPrivacyPolicyCommand
		{
			get
			{
				if (openPrivacyPolicyCommand == null)
				{
					openPrivacyPolicyCommand = new RelayCommand(arg => OpenPrivacyPolicy());
				}
				return openPrivacyPolicyCommand;
			}
		}

		private ICommand openPrivacyPolicyADCommand;

		public ICommand OpenPrivacyPolicyADCommand
		{
			get
			{
				if (openPrivacyPolicyADCommand == null)
				{
					openPrivacyPolicyADCommand = new RelayCommand(arg => OpenPrivacyPolicyAD());
				}
				return openPrivacyPolicyADCommand;
			}
		}

        private ICommand openForumsCommand;

        public ICommand OpenForumsCommand
        {
            get
            {
                if (openForumsCommand == null)
                {
                    openForumsCommand = new RelayCommand(arg => OpenForums());
                }
                return openForumsCommand;
            }
        }

        public void OpenTOS()
	    {
	        // Open the ToS in the default browser
			string url = LocalizationService.Current.Get("TOS_LINK");
            // The localized string goes to Application.OpenURL as is, so the localization entry
            // has to hold a complete address.
            Application.OpenURL(url);
	    }

		public void OpenPrivacyPolicy()
		{
			// Open the Privacy Policy in the default browser
			string url = LocalizationService.Current.Get("PRIVACY_POLICY_LINK");
			Application.OpenURL(url);
		}

		public void OpenPrivacyPolicyAD()
		{
			// Open the Privacy Policy in the default browser
			string url = LocalizationService.Current.Get("PRIVACY_POLICY_AD_LINK");
			Application.OpenURL(url);
		}

        public void OpenForums()
        {
            // Open the Forums in the default browser
            string url = LocalizationService.Current.Get("FORUMS_LINK");
            Application.OpenURL(url);
        }
	}
