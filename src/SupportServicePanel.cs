/*
 * Drives a support-ticket form. It holds the email, description and issue type the player enters,
 * and enables a submit command only when those pass validation and no request is in flight. On
 * enable it clears the fields and asks the support schema for issue types, replacing the dropdown
 * options when the answer arrives. Submitting closes the open panels and shows a progress dialog.
 * It then gathers player, device, region and language details into a SupportRequest and sends it.
 * Finally it queues a SupportTicketConfirmationModel dialog with the returned reference code, or
 * with an empty code on failure, and the waiting flag blocks submission during both flows.
 */
using UnityEngine;
using UnityEngine.UI;
using Turbine.ComponentModel;
using Turbine.Mgp.SupportTickets;
using Turbine.Mgp.Accounts;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Turbine.Logging;
using Turbine;
using GameClient;
using GamePlayerInfoServiceClient;
using System.Text.RegularExpressions;
using System;
using Turbine.Threading.Deferrable;
internal class SupportServicePanel : Turbine.Unity.NotificationMonoBehaviour
{
	private Turbine.Logging.ILogger Log;

	/// <summary>
	/// Starts with the single Feedback option so the dropdown and IssueSelected have a value before
	/// the schema arrives.
	/// </summary>
	private List<string> issueTypeDropdownOptions = new List<string>
	{
		"Feedback"
	};

	private const string defaultLanguage = "English (US)";

	/// <summary>
	/// Maps the two-letter code from AppInfo.Language.PreferredLanguage to the name sent in the
	/// request's Language field; three codes map to Norwegian, and English later gets a (UK) or
	/// (US) suffix in GetPreferredLanguage.
	/// </summary>
	private static readonly Dictionary<string, string> paratureLanguageNames = new Dictionary<string, string>
	{
		{
		"da",
		"Danish"
		},
		{
		"nl",
		"Dutch"
		},
		{
		"en",
		"English"
		},
		{
		"fi",
		"Finnish"
		},
		{
		"fr",
		"French"
		},
		{
		"de",
		"German"
		},
		{
		"it",
		"Italian"
		},
		{
		"no",
		"Norwegian"
		},
		{
		"nn",
		"Norwegian"
		},
		{
		"nb",
		"Norwegian"
		},
		{
		"es",
		"Spanish"
		},
		{
		"sv",
		"Swedish"
		},
		{
		"pt",
		"Portuguese"
		},
		{
		"ru",
		"Russian"
		},
		{
		"ja",
		"Japanese"
		},
		{
		"ko",
		"Korean"
		},
		{
		"zh",
		"Simplified Chinese"
		}
	};

	// regex to validate email
	private const string ValidEmailRegex = @"^(?("")(""." +
		@"+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=" +
		@"[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\" +
		@".)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

	#region Properties

	private string emailText;

	public string EmailText
	{
		get
		{
			return this.emailText;
		}
		set
		{
			// When SetProperty reports a change the submit command is refreshed, because CanSubmit
			// reads this value.
			if ( this.SetProperty( ref this.emailText, value, "EmailText" ) )
			{
				this.SubmitCommand.SafeUpdate();
			}
		}
	}

	private string descriptionText;

	public string DescriptionText
	{
		get
		{
			return this.descriptionText;
		}
		set
		{
			if( this.SetProperty( ref this.descriptionText, value, "DescriptionText" ) )
			{
				this.SubmitCommand.SafeUpdate();
			}
		}
	}

	public List<string> IssueTypeDropdownOptions
	{
		get
		{
			return this.issueTypeDropdownOptions;
		}
		set
		{
			// A null or empty list is rejected and the current options stay, so a schema with no
			// question types leaves the previous list in place.
			if( value != null && value.Count != 0 )
			{
				this.SetProperty( ref this.issueTypeDropdownOptions, value, "IssueTypeDropdownOptions" );

				// Selecting the first new option keeps IssueSelected in step with a dropdown
				// rebuilt from its start.
				this.IssueSelected = value[ 0 ];

				// Builds one Unity Dropdown option per string, in the same order, for the view to
				// bind to.
				List<UnityEngine.UI.Dropdown.OptionData> convertedOptions = new List<UnityEngine.UI.Dropdown.OptionData>();
				foreach( string option in value )
				{
					convertedOptions.Add( new UnityEngine.UI.Dropdown.OptionData( option ) );
				}

				this.ConvertedDropdownOptions = convertedOptions;
			}
			else
			{
				this.Log.Error( "attempted to set dropdown options to empty or null. Using default");
			}
		}
	}

	private List<UnityEngine.UI.Dropdown.OptionData> convertedDropdownOptions;

	public List<UnityEngine.UI.Dropdown.OptionData> ConvertedDropdownOptions
	{
		get
		{
			return this.convertedDropdownOptions;
		}
		set
		{
			this.SetProperty( ref this.convertedDropdownOptions, value, "ConvertedDropdownOptions" );
		}
	}

	private string issueSelected;

	public string IssueSelected
	{
		get
		{
			// A null selection falls back to Feedback after logging, so callers never receive null
			// and CanSubmit's check can only fail on an empty string.
			if( this.issueSelected != null )
			{
				return this.issueSelected;
			}
			this.Log.Error( "IssueSelected is null" );
			return "Feedback";
		}
		set
		{
			if( this.SetProperty( ref this.issueSelected, value, "IssueSelected" ) )
			{
				this.SubmitCommand.SafeUpdate();
			}
		}
	}

	private int selectedIndex;
	public int SelectedIndex
	{
		get
		{
			return this.selectedIndex;
		}
		set
		{
			// Accepts the index only when it is below the option count; with three options, 2 is
			// stored while 3 is logged and ignored.
			if( this.IssueTypeDropdownOptions != null && this.IssueTypeDropdownOptions.Count >= value + 1 )
			{
				this.SetProperty( ref this.selectedIndex, value, "SelectedIndex" );
				// Picks the option text by the stored index, and the IssueSelected setter then
				// refreshes the submit command.
				this.IssueSelected = this.IssueTypeDropdownOptions[ this.selectedIndex ];
			}
			else
			{
				this.Log.Error( "SelectedIndex: option is missing for SelectedIndex : {0}", new object[] { value } );
			}
		}
	}

	private bool waiting;

	public bool Waiting
	{
		get
		{
			return this.waiting;
		}
		set
		{
			if( this.SetProperty( ref this.waiting, value, "Waiting" ) )
			{
				this.SubmitCommand.SafeUpdate();
			}
		}
	}

	private ICommand submitCommand;

	public ICommand SubmitCommand
	{
		get
		{
			if( this.submitCommand == null )
			{
				// Built on first access; executing runs CreateAndSubmitTicket and hands back its
				// promise, while the can-execute delegate defers to CanSubmit.
				this.submitCommand = new PromiseCommand( delegate ( object arg )
				{
					return this.CreateAndSubmitTicket();
				},
				delegate ( object arg )
				{
					return this.CanSubmit();
				} );
			}
			return this.submitCommand;
		}
	}

	#endregion

	#region Mono Callbacks
	void Awake()
	{
		this.Log = LogManager.GetLogger<SupportServicePanel>();
	}

	public void OnEnable()
	{
		// ClearFields sets SelectedIndex to 0, which selects the first option still held from
		// before.
		this.ClearFields();
		// Starts the asynchronous schema request; its callbacks replace the options set on the
		// next line once the answer arrives.
		this.RetrieveIssueOptions();

		this.IssueTypeDropdownOptions = new List<string>() { "Feedback" };
		this.waiting = false;
	}

	#endregion

	#region Public Methods
	public void RetrieveIssueOptions()
	{
		// The field is set directly and the command refreshed by hand, so submission is blocked
		// while the options load.
		this.waiting = true;
		this.SubmitCommand.SafeUpdate();

		string language = string.Empty;

		GamePlayerInfoService playerInfoService = ServiceProviderExtensions.GetRequiredService<GamePlayerInfoService>( Turbine.ServiceProvider.Current );
		SupportTicketService supportService = ServiceProviderExtensions.GetRequiredService<SupportTicketService>( Turbine.ServiceProvider.Current );
		Turbine.Threading.Tasks.IUnityTaskScheduler taskScheduler = ServiceProviderExtensions.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>( Turbine.ServiceProvider.Current );
		
		playerInfoService.GetMyPlayerInfoDeferred()
			.ThenWaitFor( taskScheduler, playerInfoRes =>
			{
				// The player info result is not read; the language key for the schema lookup is
				// always en.
				language = "en";
				return supportService.GetTicketSchemaDeferred();
			} )
			.Then( taskScheduler, schemaResult =>
			{
				List<string> convertedOptions = new List<string>();

				// If the schema has no entry for the language, the empty list reaches the setter,
				// which logs and keeps the current options.
				if( schemaResult.Languages.ContainsKey( language ) )
				{
					// The keys of the question type options become the dropdown entries.
					convertedOptions = schemaResult.Languages[ language ].QuestionType.Options.Keys.ToList();
				}
				else
				{
					this.Log.Error( "language option {0} not found in schema to retrieve options. Using default", new object[] { language } );
				}

				this.IssueTypeDropdownOptions = convertedOptions;
				this.waiting = false;
				this.SubmitCommand.SafeUpdate();
			} )
			.Catch( exc =>
			{
				// On any failure in the chain the options are left as they were and waiting is
				// cleared so the form can be submitted again.
				this.Log.Error( "Error retrieving issue type options : {0} ", new object[] { exc.Message } );
				this.waiting = false;
				this.SubmitCommand.SafeUpdate();
			} );
	}

	private bool CanSubmit()
	{
		// Checks run in order and stop at the first failure: valid email, non-empty description,
		// non-empty issue, then no request in flight.
		if( this.IsValidEmail( this.EmailText ) == false )
		{
			return false;
		}

		if( string.IsNullOrEmpty( this.DescriptionText ) )
		{
			return false;
		}

		if( string.IsNullOrEmpty( this.IssueSelected ) )
		{
			return false;
		}

		if( this.waiting )
		{
			return false;
		}

		return true;
	}

	public Turbine.Threading.Deferrable.IPromise CreateAndSubmitTicket()
	{
		// Blocks a second submit while this one runs.
		this.waiting = true;
		this.SubmitCommand.SafeUpdate();

		SupportRequest supportRequest = new SupportRequest();
		GamePlayerInfoService playerInfoService = ServiceProviderExtensions.GetRequiredService<GamePlayerInfoService>( Turbine.ServiceProvider.Current );
		SupportTicketService supportService = ServiceProviderExtensions.GetRequiredService<SupportTicketService>( Turbine.ServiceProvider.Current );
		Turbine.Threading.Tasks.IUnityTaskScheduler taskScheduler = ServiceProviderExtensions.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>( Turbine.ServiceProvider.Current );
		Turbine.Mgp.Accounts.IAccountService accountService = ServiceProviderExtensions.GetRequiredService<Turbine.Mgp.Accounts.IAccountService>( Turbine.ServiceProvider.Current );

		// Form values are copied now, before the panels are cleared and before the asynchronous
		// steps read them.
		string description = DescriptionText;
		string email = EmailText;
		string questionType = IssueSelected;

		PanelViewService panelViewService = ServiceProviderExtensions.GetRequiredService<PanelViewService>( Turbine.ServiceProvider.Current );
		// Closes the open panels and shows a slow progress dialog while the ticket is sent.
		panelViewService.PanelViewStack.ClearPanels();

		DialogUtils.CreateCookie( LocalizationService.Current.Get( "TICKET_SUPPORT" ), LocalizationService.Current.Get( "TICKET_PROCESS" ), DialogUtils.CookieType.SLOW );

		return playerInfoService.GetMyPlayerInfoDeferred()
			.ThenWaitFor( taskScheduler, playerInfoResult =>
			{
				supportRequest.InGameName = playerInfoResult.name;
				supportRequest.Description = description;
				supportRequest.Email = email;
				supportRequest.QuestionType = questionType;
				supportRequest.PlayerId = accountService.PlayerId.Value;
				supportRequest.ClientVersion = AppInfo.Version.FullVersionString;

				GameClient.PlayerModel playerModel = ServiceProviderExtensions.GetRequiredService<GameClient.PlayerModel>( Turbine.ServiceProvider.Current );
				supportRequest.MapId = playerModel.MapId.ToString();

				// These are now not needed and are not required as fields in cs.
				supportRequest.FirstName = "Liege";
				supportRequest.LastName = "Nothing";

				// An iPad model name wins over the platform check; any platform other than Android
				// or iPhone, the editor included, is reported as Android.
				if (SystemInfo.deviceModel.Contains("iPad"))
				{
					supportRequest.DeviceType = "iPad";
				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					supportRequest.DeviceType = "Android";
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					supportRequest.DeviceType = "iPhone";
				}
				else
				{ 
					supportRequest.DeviceType = "Android";
				}

				bool useUKEnglish;
				// Only the whole-hour part of the UTC offset is used: UTC-5 gives -5 and North
				// America; UTC+1 gives Europe with UK English; UTC+5:30 gives 5 and Asia; UTC-3:30
				// gives -3 and Europe.
				TimeSpan offset = System.TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now );
				int offsetHours = offset.Hours;

				if( offsetHours >= -11 && offsetHours <= -4)
				{
					supportRequest.Continent = "North America";
					useUKEnglish = false;
				}
				else if ( offsetHours >= -3 && offsetHours <= 3)
				{
					supportRequest.Continent = "Europe";
					useUKEnglish = true;
				}
				else
				{
					supportRequest.Continent = "Asia";
					useUKEnglish = false;
				}

				// The region choice only changes the result when the preferred language is
				// English.
				supportRequest.Language = GetPreferredLanguage(useUKEnglish);

				this.Log.Info("Creating support request with preferred language {0}", supportRequest.Language);


				supportRequest.OSVersion = SystemInfo.operatingSystem;

				// Android sends the raw model and a fixed GooglePlay variant; on iPhone the raw
				// model is mapped to a readable name.
				if (Application.platform == RuntimePlatform.Android)
				{
					supportRequest.AndroidDevice = SystemInfo.deviceModel;
					supportRequest.DeviceVariant = "GooglePlay";
				}
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					supportRequest.RawDeviceVariant = SystemInfo.deviceModel;
					supportRequest.DeviceVariant = this.MapDeviceModelToAppleDeviceVariant(supportRequest.RawDeviceVariant);
				}

				// The returned ticket promise is what the following Then waits for.
				return supportService.CreateTicketDeferred( supportRequest );
			} )
			.Then( taskScheduler, ticketResult =>
			{
				// The reference code goes to the confirmation dialog, which appends it to its
				// success text.
				this.DisplayConfirmation( ticketResult.ReferenceCode );

				this.waiting = false;
				this.SubmitCommand.SafeUpdate();
			} )
			.Catch( exc =>
			{
				this.Log.Error( "error submitting new support ticket : {0}", new object[] { exc } );
				// An empty code makes the confirmation dialog show its error message instead of a
				// reference.
				this.DisplayConfirmation( string.Empty );

				this.waiting = false;
				this.SubmitCommand.SafeUpdate();
			} );
	}

	/// <summary>
	/// Queues a confirm dialog whose model receives the code as ModelInitArg in its Initialize
	/// call.
	/// </summary>
	private void DisplayConfirmation( string code )
	{
		PanelOptions options = new PanelOptions();
		options.panelType = PanelType.ConfirmDialog;
		options.DataContext = new SupportTicketConfirmationModel();
		options.ModelInitArg = code;
		PanelViewService panelViewService = ServiceProviderExtensions.GetRequiredService<PanelViewService>( Turbine.ServiceProvider.Current );
		panelViewService.PanelViewQueue.EnqueuePanel( options );
	}
	#endregion

	#region Private Methods
	private void ClearFields()
	{
		this.EmailText = string.Empty;
		this.DescriptionText = string.Empty;
		this.SelectedIndex = 0;
	}

	/// <summary>
	/// Turns an iOS hardware identifier into a readable model name; identifiers not listed give
	/// Other. Example: iPhone9,3 gives iPhone 7.
	/// </summary>
	private string MapDeviceModelToAppleDeviceVariant(string deviceModel)
	{
		string deviceVariant = "Other";
		switch (deviceModel)
		{
			//These are the new device models for iPAD
			case "iPad3,4":
			case "iPad3,5":
			case "iPad3,6":
				{
					deviceVariant = "iPad 4th generation";
					break;
				}
			case "iPad4,1":
			case "iPad4,2":
			case "iPad4,3":
				{
					deviceVariant = "iPad Air";
					break;
				}
			case "iPad4,7":
			case "iPad4,8":
			case "iPad4,9":
				{
					deviceVariant = "iPad Mini 3";
					break;
				}
			case "iPad5,1":
			case "iPad5,2":
				{
					deviceVariant = "iPad Mini 4";
					break;
				}
			case "iPad5,3":
			case "iPad5,4":
				{
					deviceVariant = "iPad Air 2";
					break;
				}
			case "iPad6,3":
			case "iPad6,4":
			case "iPad6,7":
			case "iPad6,8":
				{
					deviceVariant = "iPad Pro";
					break;
				}
			case "iPad6,11":
			case "iPad6,12":
				{
					deviceVariant = "iPad 5th Generation";
					break;
				}
			//These are the new device models for iPhone
			case "iPhone5,1":
			case "iPhone5,2":
				{
					deviceVariant = "iPhone 5";
					break;
				}
			case "iPhone5,3":
			case "iPhone5,4":
				{
					deviceVariant = "iPhone 5C";
					break;
				}
			case "iPhone6,1":
			case "iPhone6,2":
				{
					deviceVariant = "iPhone 5S";
					break;
				}
			case "iPhone7,1":
				{
					deviceVariant = "iPhone 6 Plus";
					break;
				}
			case "iPhone7,2":
				{
					deviceVariant = "iPhone 6";
					break;
				}
			case "iPhone8,1":
				{
					deviceVariant = "iPhone 6S";
					break;
				}
			case "iPhone8,2":
				{
					deviceVariant = "iPhone 6S Plus";
					break;
				}
			case "iPhone8,4":
				{
					deviceVariant = "iPhone SE";
					break;
				}
			case "iPhone9,1":
			case "iPhone9,3":
				{
					deviceVariant = "iPhone 7";
					break;
				}
			case "iPhone9,2":
			case "iPhone9,4":
				{
					deviceVariant = "iPhone 7 Plus";
					break;
				}
			case "iPhone10,1":
			case "iPhone10,4":
				{
					deviceVariant = "iPhone 8";
					break;
				}
			case "iPhone10,2":
			case "iPhone10,5":
				{
					deviceVariant = "iPhone 8 Plus";
					break;
				}
			case "iPhone10,3":
			case "iPhone10,6":
				{
					deviceVariant = "iPhone X";
					break;
				}
		}

		return deviceVariant;
	}

	/// <summary>
	/// Rejects null or empty input, converts an internationalized domain to its ASCII form, then
	/// matches the whole string against ValidEmailRegex ignoring case.
	/// </summary>
	private bool IsValidEmail( string strIn )
	{
		if( string.IsNullOrEmpty( strIn ) )
		{
			return false;
		}

		try
		{
			// The pattern captures the @ and everything after it for DomainMapper to rewrite;
			// IdnMapping throws ArgumentException for a domain it cannot convert, and that counts
			// as invalid.
			strIn = Regex.Replace( strIn, "(@)(.+)$", this.DomainMapper );
		}
		catch( ArgumentException )
		{
			return false;
		}

		Match match = Regex.Match( strIn, ValidEmailRegex, RegexOptions.IgnoreCase );
		return match.Success;
	}

	private string DomainMapper( Match match )
	{
		IdnMapping idna = new IdnMapping();

		// Group 1 is the @ sign and group 2 the domain, so the result keeps the @ and replaces
		// only the domain with its ASCII form.
		string domainName = match.Groups[ 2 ].Value;
		domainName = idna.GetAscii( domainName );
		return match.Groups[ 1 ].Value + domainName;
	}

	/// <summary>
	/// Looks up the app's preferred language code: en gives English (UK) or English (US) by region,
	/// other known codes give their name unchanged, and an unknown code gives English (US) whatever
	/// the region.
	/// </summary>
	private string GetPreferredLanguage( bool useUKEnglish )
	{
		string language = AppInfo.Language.PreferredLanguage;
		string paratureLanguageName;

		if (paratureLanguageNames.TryGetValue(language, out paratureLanguageName))
		{
			if (paratureLanguageName == "English")
			{
				paratureLanguageName += useUKEnglish ? " (UK)" : " (US)";
			}
		} else {
			paratureLanguageName = defaultLanguage;
		}

		return paratureLanguageName;
	}
	
	#endregion
}
