/*
 * Drives the friend-code and new-account flows: it fetches and picks the player's own code,
 * validates a typed code, and walks the player through warning dialogs. On confirmation it reloads
 * the PreBootstrap scene. State crosses that reload in PlayerPrefs: the dialogs and
 * CreateNewAccount write keys such as FriendCodPref, KeyNameToUse and HideInterstitial, and the
 * static OnSuccessfullyClaimedCode and HandlFailure record how a claim ended. Initialize reads
 * those keys back and hooks one-shot curtain-raised handlers that show the success or failure
 * dialog. It also loads the regex used to validate typed codes.
 */
using System;
using GameClient;
using Turbine;
using Turbine.Game;
using ServiceClients;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Logging.NLog;
using System.Text.RegularExpressions;
using ReferralServiceClient;
using Turbine.Security.Cryptography;
using GameShared;
using UnityEngine.SceneManagement;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using PlayerPrefs = UnityEngine.PlayerPrefs;

[Service]
public class ReferralModel : NotificationObject, IDisposable, IInitializeService
{
	private ILogger log;
	private LocalizationService loc;
	private ReferralService referralService;
	/// <summary>
	/// Last non-null response from Create; FriendCode is picked from it.
	/// </summary>
	private CreateCodeResponse latestCode;
	/// <summary>
	/// Name of the warning panel last reached in a dialog chain; the create methods report it to
	/// analytics as the panel the player confirmed from.
	/// </summary>
	private string currentPanel;

	private IUnityTaskScheduler scheduler;

	/// <summary>
	/// Null until Initialize runs, which keeps UseInputtedFriendCode disabled until then.
	/// </summary>
	private Regex friendCodeRegex;

	/// <summary>
	/// PlayerPrefs keys; their values outlive the scene reload, which is how a claim's outcome
	/// reaches Initialize on the next start.
	/// </summary>
	public const string FriendCodPref = "FriendCodPref";

	public const string TemporaryKeyName = "TemporaryKeyName";

	public const string KeyNameToUse = "KeyNameToUse";

	public const string HideInterstitial = "HideInterstitial";

	public const string FailedReason = "FailedReason";

	public const string FriendCodeKeyName = "FriendCodeKeyName";

	private const string WARNING = "WARNING";

	private const string CREATE_NEW_ACCOUNT = "CREATE_NEW_ACCOUNT";

	private readonly string unboundWarning1 = "UNBOUND_WARNING_1";

	private readonly string unboundWarning2 = "UNBOUND_WARNING_2";

	private readonly string boundWarning1 = "BOUND_WARNING_1";

	private readonly string createNewAccountInfo = "CREATE_NEW_ACCOUNT_INFO";

	private const string CREATE_ACCOUNT_DESC = "CREATE_ACCOUNT_DESC";

	private const string NEW_ACCOUNT_TITLE = "NEW_ACCOUNT_TITLE";

	private const string NEW_ACCOUNT_CONFIRM_BOUND_DESC = "NEW_ACCOUNT_CONFIRM_BOUND_DESC";

	private const string NEW_ACCOUNT_CONFIRM_UNBOUND_DESC = "NEW_ACCOUNT_CONFIRM_UNBOUND_DESC";

	private const string BIND_ACCOUNT = "BIND_ACCOUNT";

	private const string NEW_ACCOUNT_LAST_WARNING_DESC = "NEW_ACCOUNT_LAST_WARNING_DESC";

	private const string NEW_ACCOUNT_CREATED_SUCCESS = "NEW_ACCOUNT_LAST_WARNING_DESC";

	private const string START_NEW_ACCOUNT = "START_NEW_ACCOUNT";

	private const string NEW_ACCOUNT_LAST_WARNING_DESC_CODE = "NEW_ACCOUNT_LAST_WARNING_DESC_CODE";

	private static ReferralModel refferalModel;

	/// <summary>
	/// Returns the instance the constructor stored; when none is stored, before construction or
	/// after Dispose, it resolves one from the service provider.
	/// </summary>
	public static ReferralModel Current
	{
		get
		{
			if (refferalModel == null)
			{
				return ServiceProvider.Current.GetRequiredService<ReferralModel>();
			}
			return refferalModel;
		}
	}

	public bool IsAccoutBound
	{
		get
		{
			return SocialManagerService.Current.BoundState == BindableAccountState.Bound;
		}
	}

	private string codeInputField;
	public string CodeInputField
	{
		get
		{
			return codeInputField;
		}
		set
		{
			// Only a real change, as reported by SetProperty, calls SafeUpdate on
			// UseInputtedFriendCode, whose can-execute test depends on this text.
			if (SetProperty(ref codeInputField, value, "CodeInputField"))
			{
				UseInputtedFriendCode.SafeUpdate();
			}
		}
	}

	private CreateCodeResponse.CodeInfo friendCode;

	public CreateCodeResponse.CodeInfo FriendCode
	{
		get
		{
			return friendCode;
		}
		set
		{
			SetProperty(ref friendCode, value, "FriendCode");
		}
	}

	private ICommand useInputtedFriendCode;
	public ICommand UseInputtedFriendCode
	{
		get
		{
			if (useInputtedFriendCode == null)
			{
				// Enabled only when the regex is loaded and the non-null input matches it; with
				// the fallback ".*" any non-null text passes.
				useInputtedFriendCode = new PromiseCommand(
					arg => ClaimDeferred(CodeInputField),
					_ => friendCodeRegex != null && CodeInputField != null && friendCodeRegex.IsMatch(CodeInputField));
			}
			return useInputtedFriendCode;
		}
	}

	private ICommand createNewAccountCommand;
	public ICommand CreateNewAccountCommand
	{
		get
		{
			if (createNewAccountCommand == null)
			{
				createNewAccountCommand = new PromiseCommand(
					arg => StartNewAccountDialog());
			}
			return createNewAccountCommand;
		}
	}

	private ICommand inviteFriendCommand;
	public ICommand InviteFriendCommand
	{
		get
		{
			if (inviteFriendCommand == null)
			{
				inviteFriendCommand = new PromiseCommand(
					arg => DisplayFriendCodePanel());
			}
			return inviteFriendCommand;
		}
	}

	private ICommand useFriendCodeCommand;
	public ICommand UseFriendCodeCommand
	{
		get
		{
			if (useFriendCodeCommand == null)
			{
				useFriendCodeCommand = new PromiseCommand(
					arg => DisplayInputCodePanel());
			}
			return useFriendCodeCommand;
		}
	}

	private IAccountService accountService;

	/// <summary>
	/// Publishes this instance as Current at once; Initialize must still run before typed codes can
	/// be validated.
	/// </summary>
	public ReferralModel(IAccountService account, ReferralService service, ILogManager logManager, LocalizationService localizationService, IUnityTaskScheduler unityTaskScheduler)
	{
		log = logManager.GetLogger<ReferralModel>();
		loc = localizationService;
		refferalModel = this;
		referralService = service;
		scheduler = unityTaskScheduler;
		accountService = account;
	}

	public void Create()
	{
		// Not awaited: a response updates FriendCode through OnCodeCreated, and failures are only
		// logged.
		referralService.Create().Then(delegate(CreateCodeResponse response)
		{
			OnCodeCreated(response);
		}).Catch(delegate(Exception ex)
		{
			log.Error("Failed to Create Code! ex: {0}", ex);
		});
	}

	public Turbine.Threading.Deferrable.IPromise ClaimDeferred(string code)
	{
		// Stored upper-cased, so "ab12" is saved as "AB12"; the regex check ran on the text as
		// typed.
		code = code.ToUpper();

		// The dialog method returns an already-succeeded promise, so the code is written to
		// FriendCodPref when the dialogs open, before the player picks a button; SendAnalytic
		// reads it from there.
		return NewAccountDialogViaFriendCodeDeferred().Then(() =>
		{
			PlayerPrefs.SetString(FriendCodPref, code);
			PlayerPrefs.Save();
		}).Catch(e =>
		{
		});
	}

	private Turbine.Threading.Deferrable.IPromise NewAccountDialogViaFriendCodeDeferred()
	{

		// Bound accounts get one warning whose continue path reloads directly; unbound ones first
		// get a warning offering a bind label, whose continue path leads to a last warning naming
		// the typed code.
		if (IsAccoutBound)
		{
			currentPanel = boundWarning1;
			string desc = loc.Get("NEW_ACCOUNT_CONFIRM_BOUND_DESC", true);
			string title = loc.Get("WARNING", true);
			// In these dialogs the eighth argument runs when the player goes on (its analytics say
			// continued = true); the ninth sends the same panel's analytic without continuing.
			DialogUtils.ConfirmDialog(desc, null, null, title, null, null, null, CreateNewAccountViaFriendCode, delegate
			{
				SendAnalytic(true, boundWarning1);
			}, PanelType.ReverseConfirmationDialog);
		} 
		else
		{
			string desc = loc.Get("NEW_ACCOUNT_CONFIRM_UNBOUND_DESC", true);
			string title = loc.Get("WARNING", true);
			string bind = loc.Get("BIND_ACCOUNT", true);
			DialogUtils.ConfirmDialog(desc, null, null, title, null, bind, null, delegate
			{
				SendAnalytic(true, unboundWarning1, true);
				currentPanel = unboundWarning2;
				// The typed code is formatted into this warning as entered, not upper-cased.
				string desc2 = string.Format(loc.Get("NEW_ACCOUNT_LAST_WARNING_DESC_CODE", true),CodeInputField);
				string title2 = loc.Get("WARNING", true);
				DialogUtils.ConfirmDialog(desc2, null, null, title2, null, null, null, CreateNewAccountViaFriendCode, delegate
				{
					SendAnalytic(true, unboundWarning2);
				}, PanelType.ReverseConfirmationDialog);
			}, delegate
			{
				SendAnalytic(true, unboundWarning1);
			}, PanelType.ReverseConfirmationDialog);
		}
		// Returns success without waiting for any dialog; the outcome arrives only through the
		// callbacks.
		return Turbine.Threading.Deferrable.Promise.Success;
	}

	/// <summary>
	/// Same chain as the friend-code variant with an extra introductory dialog in front, ending in
	/// CreateNewAccount; its analytics pass usedCode = false, giving the account-reset event.
	/// </summary>
	private Turbine.Threading.Deferrable.IPromise StartNewAccountDialog()
	{
		//Show warning about creating account
		string desc1 = loc.Get("CREATE_ACCOUNT_DESC", true);
		string title1 = loc.Get("START_NEW_ACCOUNT", true);

		DialogUtils.ConfirmDialog(desc1, null, null, title1, null, null, null, delegate
		{
			if (IsAccoutBound)
			{
				currentPanel = boundWarning1;

				string desc2 = loc.Get("NEW_ACCOUNT_CONFIRM_BOUND_DESC", true);
				string start = loc.Get("START_NEW_ACCOUNT", true);
				DialogUtils.ConfirmDialog(desc2, null, null, start, null, null, null, CreateNewAccount, delegate
				{
					SendAnalytic(false, boundWarning1);
				}, PanelType.ConfirmDialog);
			}
			else
			{
				string desc2 = loc.Get("NEW_ACCOUNT_CONFIRM_UNBOUND_DESC", true);
				string title = loc.Get("WARNING", true);
				string bind = loc.Get("BIND_ACCOUNT", true);

				DialogUtils.ConfirmDialog(desc2, null, null, title, null, bind, null, delegate
				{
					SendAnalytic(false, unboundWarning1, true);
					currentPanel = unboundWarning2;

					string desc3 = loc.Get("NEW_ACCOUNT_LAST_WARNING_DESC", true);
					string start = loc.Get("START_NEW_ACCOUNT", true);

					DialogUtils.ConfirmDialog(desc3, null, null, start, null, null, null, CreateNewAccount, delegate
					{
						SendAnalytic(false, unboundWarning2);
					}, PanelType.ReverseConfirmationDialog);
				}, delegate
				{
					SendAnalytic(false, unboundWarning1);
				}, PanelType.ReverseConfirmationDialog);
			}

		}, delegate
		{
			SendAnalytic(false, createNewAccountInfo);
		}, PanelType.ReverseConfirmationDialog);
		return Turbine.Threading.Deferrable.Promise.Success;
	}

	private Turbine.Threading.Deferrable.IPromise DisplayFriendCodePanel()
	{
		var options = new PanelOptions { panelType = PanelType.GenerateFriendCodePanel };
		// Requests a fresh code; FriendCode changes later through OnCodeCreated, and the panel
		// push does not wait for it.
		Create();
		return PanelViewService.Current.PanelViewStack.PushPanelDeferred(options).ToTypeless();
	}

	private Turbine.Threading.Deferrable.IPromise DisplayInputCodePanel()
	{
		var options = new PanelOptions { panelType = PanelType.InputFriendCodePanel };
		return PanelViewService.Current.PanelViewStack.PushPanelDeferred(options).ToTypeless();
	}

	private void OnCodeCreated(CreateCodeResponse response)
	{
		if (response == null)
		{
			log.Error("Got OnCodeCreated with a null response, this is bad, doing nothing!");
			return;
		}
		latestCode = response;
		FriendCode = GetBestCode(latestCode);
		AnalyticEventUtils.GenerateKingdomCode(FriendCode.Code);
	}

	private void SendAnalytic(bool usedCode, string panelName, bool continued = false)
	{
		if (usedCode)
		{
			// The code comes from FriendCodPref, written by ClaimDeferred.
			AnalyticEventUtils.InputKingdomCode(continued, PlayerPrefs.GetString(FriendCodPref), panelName);
		}
		else
		{
			AnalyticEventUtils.AccountReset(panelName, continued);
		}
	}

	private void CreateNewAccountViaFriendCode()
	{
		log.Info("User started new game via friend code with Account Bound Status: {0}", SocialManagerService.Current.BoundState);
		SendAnalytic(true, currentPanel, true);
		// Saves the current player id under previous_user_id before the reload ends this session.
		PlayerPrefs.SetString("previous_user_id", PlayerModel.Current.MyPlayer.PlayerId.ToString());
		// Reloads without deleting the RSA key or the profile pref, unlike CreateNewAccount.
		SceneManager.LoadScene("PreBootstrap");
		log.Info("Reloading PreBootstrap");
	}

	private void CreateNewAccount()
	{
		log.Info("User started new game with Account Bound Status: {0}", SocialManagerService.Current.BoundState);
		SendAnalytic(false, currentPanel, true);
		PlayerPrefs.SetString("previous_user_id", PlayerModel.Current.MyPlayer.PlayerId.ToString());

		// Deletes the stored RSA key and the profile pref and sets KeyNameToUse to that same key
		// name, so the reloaded client finds no key under it. HideInterstitial = 0 makes the next
		// Initialize hook the handler that removes it.
		IRsaKeyProvider rsaKeyProvider = ServiceProvider.Current.GetRequiredService<IRsaKeyProvider>();
		rsaKeyProvider.DeleteKey("GoTConquest");
		PlayerPrefs.DeleteKey("profile");
		PlayerPrefs.SetString(KeyNameToUse, "GoTConquest");
		PlayerPrefs.SetInt(HideInterstitial, 0);
		ResetTutorialAndPrefs();

		SceneManager.LoadScene("PreBootstrap");
		log.Info("Reloading PreBootstrap");
	}

	private static void ResetTutorialAndPrefs()
	{
		GameClient.Tutorial.TutorialProgressToDisk tutorialProgress = ServiceProvider.Current.GetRequiredService<GameClient.Tutorial.TutorialProgressToDisk>();
		tutorialProgress.ClearProgress();
		PlayerModel.Current.ResetSelectedMapMarker();
	}

	private CreateCodeResponse.CodeInfo GetBestCode(CreateCodeResponse obj)
	{
		if (obj == null || obj.Codes == null || obj.Codes.Count == 0)
		{
			return null;
		}
		int maxuse = 0;
		for (int i = 0; i < obj.Codes.Count; i++)
		{
			// Keeps the index of the first code with the most uses; ties keep the earlier one,
			// e.g. uses [2, 5, 5] pick index 1.
			maxuse = obj.Codes[i].Uses > obj.Codes[maxuse].Uses ? i : maxuse;
		}

		return obj.Codes[maxuse];
	}

	/// <summary>
	/// For a successful claim: drops the pending code, makes the temporary key the one to use, and
	/// resets tutorial progress. It also subscribes a one-shot handler that shows the success
	/// dialog with the map id at the next curtain raise.
	/// </summary>
	public static void OnSuccessfullyClaimedCode(string codeConsumed)
	{
		AnalyticEventUtils.KingdomCodeDone(codeConsumed, "None", true);
		PlayerPrefs.DeleteKey(FriendCodPref);
		PlayerPrefs.SetString(KeyNameToUse, PlayerPrefs.GetString(TemporaryKeyName));
		ResetTutorialAndPrefs();
		PlayerPrefs.SetInt(HideInterstitial, 0);
		GameModeManager.Current.OnCurtainRaised += GameModeManager_OnCurtainRaised_Success;
	}

	private static void GameModeManager_OnCurtainRaised_Success()
	{
		// Unsubscribes first, so each subscription shows the dialog once.
		GameModeManager.Current.OnCurtainRaised -= GameModeManager_OnCurtainRaised_Success;
		string infoMessage = string.Format(LocalizationService.Current.Get("NEW_ACCOUNT_CREATED_SUCCESS", true), PlayerModel.Current.MapId);
		string title = LocalizationService.Current.Get("SUCCESS", true);
		DialogUtils.InfoDialog(infoMessage, null, null, null, title);
	}

	private static void GameModeManager_OnCurtainRaised_Failed()
	{
		GameModeManager.Current.OnCurtainRaised -= GameModeManager_OnCurtainRaised_Failed;
		// FailedReason holds the error code, which also serves as the localization key; it is
		// deleted afterwards so the next start does not repeat the dialog.
		string infoMessage = LocalizationService.Current.Get(PlayerPrefs.GetString(FailedReason), true);
		string title = LocalizationService.Current.Get("FAILED", true);
		DialogUtils.InfoDialog(infoMessage, null, null, null, title);
		PlayerPrefs.DeleteKey(FailedReason);
	}

	private static void GameModeManager_OnCurtainRaised()
	{
		// Removing HideInterstitial at the first curtain raise limits its effect to one start.
		PlayerPrefs.DeleteKey(HideInterstitial);
		GameModeManager.Current.OnCurtainRaised -= GameModeManager_OnCurtainRaised;
	}

	/// <summary>
	/// Returns true only for a handled AccountException, given directly or as the single inner
	/// exception of an AggregateException; FriendCodPref is cleared in every case.
	/// </summary>
	public static bool HandlFailure(Exception exc)
	{
		PlayerPrefs.DeleteKey(FriendCodPref);
		AggregateException ae = exc as AggregateException;
		if (ae != null)
		{
			// An aggregate of two or more exceptions is not inspected and yields false.
			if (ae.InnerExceptions.Count == 1)
			{
				exc = ae.InnerException;
			}
			else
			{
				return false;
			}
		}

		AccountException aException = exc as AccountException;
		if (aException == null) return false;

		switch (aException.ErrorCode)
		{
			case "ERROR_INVALID_CODE":
			case "ERROR_CODE_EXHAUSTED":
			case "ERROR_MAP_AT_CAPACITY":
				// For these three codes the temporary key is dropped, and the reason is saved for
				// Initialize's failure dialog on the next start. The client then disconnects with
				// the localized message.
				PlayerPrefs.DeleteKey(TemporaryKeyName);
				PlayerPrefs.SetInt(HideInterstitial, 0);
				PlayerPrefs.SetString(FailedReason, aException.ErrorCode);
				(GameBase.Instance as RoninGame).Disconnect(LocalizationService.Current.Get(aException.ErrorCode, true), true, aException);
				return true;

		}
		return false;
	}

	public void Dispose()
	{
		// Clears the static so Current falls back to the service provider.
		refferalModel = null;
	}

	public void Initialize()
	{
		// Queued on the Unity scheduler rather than run inline; each key left by an earlier run
		// hooks its curtain handler.
		scheduler.QueueTask(delegate
		{
			if (PlayerPrefs.HasKey(HideInterstitial))
			{
				GameModeManager.Current.OnCurtainRaised += GameModeManager_OnCurtainRaised;
			}
			if (PlayerPrefs.HasKey(FailedReason))
			{
				GameModeManager.Current.OnCurtainRaised += GameModeManager_OnCurtainRaised_Failed;
				// The failure analytic is sent only when the account service is the concrete
				// AccountService, whose options carry the attempted friend code.
				var serviceOptions = accountService as AccountService;
				if (serviceOptions!= null)
				{
					AnalyticEventUtils.KingdomCodeDone(serviceOptions.Options.FriendCode, PlayerPrefs.GetString(FailedReason), false);
				}
			}
		});
		try
		{
			// Any failure looking up or compiling the constant falls back to ".*", which accepts
			// any non-null input.
			friendCodeRegex = new Regex(StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("FriendCodeRegex")).StringValue);
		}
		catch
		{
			friendCodeRegex = new Regex(".*");
		}
	}
}
