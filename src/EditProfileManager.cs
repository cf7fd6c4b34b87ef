/*
 * Drives a profile-editing panel where the player changes their name or allegiance tag. It exposes
 * bindable text, quantity and cost properties, plus four promise-backed commands. Each request
 * stores a new Deferred in pendingPromiseCommand, which shows a pending label and disables the
 * input fields until that Deferred completes. With tokens, a request goes straight to the player
 * info service; without them, an upsell dialog comes first. The outcome arrives as an accepted or
 * rejected feed event, or as an exception. Either way RequestComplete resets the text, drops the
 * feed listeners, refreshes player data and completes the Deferred.
 */
using System;
using System.Text.RegularExpressions;
using GameClient;
using GameClient.Allegiance;
using GameShared;
using GameShared.Error;
using ServiceClients;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.WebUtils;
using UnityEngine;
using ProfileError = PlayerInfoServiceClient.ProfileError;

public class EditProfileManager : NotificationMonoBehaviour {

	#region Constants

	/// <summary>
	/// Shown while a rename request is open. PrepareRenamePendingPromise activates it, and it is
	/// hidden when that request's promise completes.
	/// </summary>
	[SerializeField]
	private GameObject pendingRenameLabel;
	/// <summary>
	/// Shown while a retag request is open, through PrepareAllegianceRetagPendingPromise in the
	/// same way as the rename label.
	/// </summary>
	[SerializeField]
	private GameObject pendingAllegianceRetagLabel;
	/// <summary>
	/// RenameText is reset to this value after every request, and the rename can-execute checks
	/// treat text equal to it as no input.
	/// </summary>
	private string enterNameDefault = string.Empty;
	/// <summary>
	/// RetagText is reset to this value after every request. Text equal to it is never submitted,
	/// but it is still coloured white.
	/// </summary>
	public string enterTagDefault = string.Empty;
	/// <summary>
	/// The single Deferred shared by rename and retag requests. RequestComplete calls Succeed on it
	/// with no null check, so it must be assigned before any path can reach RequestComplete.
	/// </summary>
	private Deferred pendingPromiseCommand;

	//Rename Strings
	private const string RENAME_INVALID_INPUT_TITLE = "RENAME_INVALID_INPUT_TITLE";
	private const string RENAME_INVALID_INPUT_DESC = "RENAME_INVALID_INPUT_DESC";
	private const string RENAME_NO_TOKENS_TITLE = "RENAME_NO_TOKENS_TITLE";
	private const string RENAME_NO_TOKENS_DESC = "RENAME_NO_TOKENS_DESC";
	private const string RENAME_PENDING_TITLE = "RENAME_PENDING_TITLE";
	private const string RENAME_PENDING_DESC = "RENAME_PENDING_DESC";
	private const string RENAME_SAME_NAME_TITLE = "RENAME_SAME_NAME_TITLE";
	private const string RENAME_SAME_NAME_DESC = "RENAME_SAME_NAME_DESC";
	private const string RENAME_PROFANITY_TITLE = "RENAME_PROFANITY_TITLE";
	private const string RENAME_PROFANITY_DESC = "RENAME_PROFANITY_DESC";
	private const string RENAME_INVALID_CHAR_TITLE = "RENAME_INVALID_CHAR_TITLE";
	private const string RENAME_INVALID_CHAR_DESC = "RENAME_INVALID_CHAR_DESC";
	private const string RENAME_NAME_TAKEN_TITLE = "RENAME_NAME_TAKEN_TITLE";
	private const string RENAME_NAME_TAKEN_DESC = "RENAME_NAME_TAKEN_DESC";
	private const string SUCCESS_HEADER = "SUCCESS";
	private const string RENAME_SUCCESS = "RENAME_SUCCESS";

	//Upsell Strings
	private const string NAMECHANGE_UPSELL_DIALOG_HEADER = "NAMECHANGE_UPSELL_DIALOG_HEADER";
	private const string NAMECHANGE_UPSELL_BUY_DIALOG = "NAMECHANGE_UPSELL_BUY_DIALOG";
	private const string NAMECHANGE_UPSELL_USE_DIALOG = "NAMECHANGE_UPSELL_USE_DIALOG";
	private const string RENAME_PLACEHOLDER = "RENAME_PLACEHOLDER";

	//Allegiance Retag Strings
	private const string ALLEGIANCERETAG_UPSELL_DIALOG_HEADER = "ALLEGIANCERETAG_UPSELL_DIALOG_HEADER";
	private const string ALLEGIANCERETAG_UPSELL_BUY_DIALOG = "ALLEGIANCERETAG_UPSELL_BUY_DIALOG";
	private const string ALLEGIANCERETAG_UPSELL_USE_DIALOG = "ALLEGIANCERETAG_UPSELL_USE_DIALOG";
	private const string ALLEGIANCERETAG_ERROR_BAD_REQUEST_TITLE = "ALLEGIANCERETAG_ERROR_BAD_REQUEST_TITLE";
	private const string ALLEGIANCERETAG_ERROR_BAD_REQUEST_DESC = "ALLEGIANCERETAG_ERROR_BAD_REQUEST_DESC";
	private const string ALLEGIANCERETAG_ERROR_INVALID_TAG_TITLE = "ALLEGIANCERETAG_ERROR_INVALID_TAG_TITLE";
	private const string ALLEGIANCERETAG_ERROR_INVALID_TAG_DESC = "ALLEGIANCERETAG_ERROR_INVALID_TAG_DESC";
	private const string ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_TITLE = "ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_TITLE";
	private const string ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_DESC = "ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_DESC";
	private const string ALLEGIANCERETAG_ERROR_TAG_TAKEN_TITLE = "ALLEGIANCERETAG_ERROR_TAG_TAKEN_TITLE";
	private const string ALLEGIANCERETAG_ERROR_TAG_TAKEN_DESC = "ALLEGIANCERETAG_ERROR_TAG_TAKEN_DESC";
	private const string ALLEGIANCERETAG_ERROR_TAG_CONFLICT_TITLE = "ALLEGIANCERETAG_ERROR_TAG_CONFLICT_TITLE";
	private const string ALLEGIANCERETAG_ERROR_TAG_CONFLICT_DESC = "ALLEGIANCERETAG_ERROR_TAG_CONFLICT_DESC";
	private const string ALLEGIANCERETAG_PROFANITY_TITLE = "ALLEGIANCERETAG_PROFANITY_TITLE";
	private const string ALLEGIANCERETAG_PROFANITY_DESC = "ALLEGIANCERETAG_PROFANITY_DESC";
	private const string ALLEGIANCERETAG_PLACEHOLDER = "ALLEGIANCERETAG_PLACEHOLDER";
	private const string ALLEGIANCERETAG_SUCCESS = "ALLEGIANCERETAG_SUCCESS";

	#endregion

	#region Bindable Game Objects
	/// <summary>
	/// Resolved from the service provider on first access and cached in gPlayerInfoService after
	/// that.
	/// </summary>
	public GamePlayerInfoServiceClient.GamePlayerInfoService GPlayerInfoService {
		get {
			if(this.gPlayerInfoService == null) {
				this.gPlayerInfoService = ServiceProvider.Current.GetRequiredService<GamePlayerInfoServiceClient.GamePlayerInfoService>();
			}
			return this.gPlayerInfoService;
		}
	}
	
	/// <summary>
	/// Not cached: every access asks the service provider again. Awake, OnDestroy and the inventory
	/// handler each resolve it separately.
	/// </summary>
	public InventoryCache InvCache {
		get { return ServiceProvider.Current.GetRequiredService<InventoryCache>(); }
	}

	/// <summary>
	/// Built once, on first access, from the string value of the "AllegianceRetagRules" game
	/// constant, then cached. Both the text colour and CanRetagUpsell test tags against this one
	/// pattern.
	/// </summary>
	public Regex RegexChecker {
		get {
			if(regexChecker == null) {
				regexChecker = new Regex(StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate("AllegianceRetagRules")).StringValue);
			}
			return regexChecker;
		}
	}

	private GamePlayerInfoServiceClient.GamePlayerInfoService gPlayerInfoService;
	private Regex regexChecker;

	#endregion

	#region Properties
	/// <summary>
	/// The scheduler passed to the Then and Catch continuations below, so dialog results and errors
	/// are handled on it. It is resolved lazily, but the setter can replace it.
	/// </summary>
	public IUnityTaskScheduler UnityTaskScheduler {
		get {
			if(unityTaskScheduler == null) {
				unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
			}
			return unityTaskScheduler;
		}
		set { unityTaskScheduler = value; }
	}

	private IUnityTaskScheduler unityTaskScheduler;

	/// <summary>
	/// Bound to the input fields. PreparePending sets it false, and it goes back to true when the
	/// pending promise completes.
	/// </summary>
	public bool ShouldInputFieldsBeActive {
		get { return this.shouldInputFieldsBeActive; }
		set { this.SetProperty(ref shouldInputFieldsBeActive, value); }
	}
	bool shouldInputFieldsBeActive = true;
	
	/// <summary>
	/// CanRename and CanRenameUpsell both read this text, so every change re-evaluates the three
	/// rename commands.
	/// </summary>
	public string RenameText {
		get { return this.renameText; }
		set {
			this.SetProperty(ref renameText, value);
			RenameCommand.SafeUpdate();
			RenameAndCloseCommand.SafeUpdate();
			RenameUpsellCommand.SafeUpdate();
		}
	}

	/// <summary>
	/// Stores the raw value, then forwards it unchanged to RenameText, which does the command
	/// refresh.
	/// </summary>
	public string RenameTextEnforced {
		get { return this.renameTextEnforced; }
		set {
			this.SetProperty(ref renameTextEnforced, value);
			RenameText = value;
		}
	}

	/// <summary>
	/// Each change recomputes RenameItemAndTokenTotal, which in turn decides ShouldShowGoldCost.
	/// </summary>
	public long RenameItemQuantity {
		get { return this.renameItemQuantity; }
		set {
			this.SetProperty(ref renameItemQuantity, value);
			RenameItemAndTokenTotal = RenameTokenQuantity + RenameItemQuantity;
		}
	}

	public int RenameTokenQuantity {
		get { return this.renameTokenQuantity; }
		set {
			this.SetProperty(ref renameTokenQuantity, value);
			RenameItemAndTokenTotal = RenameTokenQuantity + RenameItemQuantity;
		}
	}

	/// <summary>
	/// The getter always recomputes from the name-change item row and never reads renameTokenCost.
	/// It returns 0 when the row is missing, otherwise ceil(GoldConversion ^
	/// GoldConversionExponent). For example, 10 and 1.5 give ceil(31.62) = 32.
	/// </summary>
	public int RenameTokenCost {
		get {
			Item nameChangeItem = StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.NameChange);
			if(nameChangeItem == null) {
				return 0;
			}
			return (int)Math.Ceiling(Math.Pow(nameChangeItem.GoldConversion, nameChangeItem.GoldConversionExponent));
		}
		set {
			this.SetProperty(ref renameTokenCost, value);
		}
	}

	/// <summary>
	/// Set only from RenameItemAndTokenTotal; true means the player holds neither tokens nor items.
	/// </summary>
	public bool ShouldShowGoldCost {
		get { return this.shouldShowGoldCost; }
		set { this.SetProperty(ref shouldShowGoldCost, value); }
	}

	/// <summary>
	/// The default check comes before the regex, so the reset in RequestComplete never runs the
	/// pattern. Any other text turns red unless RegexChecker matches it.
	/// </summary>
	public string RetagText {
		get { return this.retagText; }
		set {
			this.SetProperty(ref retagText, value);
			RetagUpsellCommand.SafeUpdate();
			if(retagText == enterTagDefault || RegexChecker.IsMatch(value)) {
				RetagTextColor = Color.white;
			} else {
				RetagTextColor = Color.red;
			}
		}
	}

	/// <summary>
	/// Upper-casing happens before both stores, so RetagText and the regex only ever see the
	/// upper-case form; for example, "ab1" becomes "AB1".
	/// </summary>
	public string RetagTextEnforced {
		get { return this.retagTextEnforced; }
		set {
			//Text should only be capital letters
			value = value.ToUpper();
			this.SetProperty(ref retagTextEnforced, value);
			RetagText = value;	
		}
	}

	public Color RetagTextColor {
		get { return this.retagTextColor; }
		set { this.SetProperty(ref retagTextColor, value); }
	}

	/// <summary>
	/// Zero or less shows the gold cost. For example, 0 tokens plus 0 items shows it, while 1 token
	/// plus 0 items hides it.
	/// </summary>
	public long RenameItemAndTokenTotal {
		get { return this.renameItemAndTokenTotal; }
		set {
			this.SetProperty(ref renameItemAndTokenTotal, value);
			ShouldShowGoldCost = RenameItemAndTokenTotal <= 0;
		}
	}

	/// <summary>
	/// Same rule as the rename total: ShouldShowGoldCostAllegiance is true exactly when tokens plus
	/// items come to zero or less.
	/// </summary>
	public long RetagItemAndTokenTotal {
		get { return this.retagItemAndTokenTotal; }
		set {
			this.SetProperty(ref retagItemAndTokenTotal, value);
			ShouldShowGoldCostAllegiance = RetagItemAndTokenTotal <= 0;
		}
	}

	public int RetagTokenQuantity {
		get { return this.retagTokenQuantity; }
		set {
			this.SetProperty(ref retagTokenQuantity, value);
			RetagItemAndTokenTotal = RetagTokenQuantity + RetagItemQuantity;
		}
	}

	public long RetagItemQuantity {
		get { return this.retagItemQuantity; }
		set {
			this.SetProperty(ref retagItemQuantity, value);
			RetagItemAndTokenTotal = RetagTokenQuantity + RetagItemQuantity;
		}
	}

	/// <summary>
	/// Like RenameTokenCost, the getter ignores the stored field and reads the cost of the
	/// allegiance tag change item through PurchaseUtils each time.
	/// </summary>
	public int RetagTokenCost {
		get { return PurchaseUtils.GetCostFromItemTable((long)ReservedDataID.AllegianceTagChange); }
		set {
			this.SetProperty(ref retagTokenCost, value);
		}
	}

	public bool ShouldShowGoldCostAllegiance {
		get { return this.shouldShowGoldCostAllegiance; }
		set { this.SetProperty(ref this.shouldShowGoldCostAllegiance, value); }
	}


	private string renameText;
	private string renameTextEnforced;
	private long renameItemQuantity;
	private int renameTokenQuantity;
	private int renameTokenCost;
	private bool shouldShowGoldCost = true;

	private string retagText;
	private string retagTextEnforced;
	private Color retagTextColor = Color.white;
	private long renameItemAndTokenTotal;
	private long retagItemAndTokenTotal;
	private int retagTokenQuantity;
	private long retagItemQuantity;
	private int retagTokenCost;
	private bool shouldShowGoldCostAllegiance = true;
	#endregion

	#region Mono Callbacks

	/// <summary>
	/// Reads the initial item counts before subscribing, so the totals are set even if no inventory
	/// update ever arrives.
	/// </summary>
	void Awake() {
		this.UpdateInventoryItemQuantity();
		this.InvCache.InventoryUpdated += this.InventoryCache_InventoryUpdated;
	}

	/// <summary>
	/// Refreshes allegiance tag info each time the panel is enabled. Always re-evaluates all four
	/// commands whether the refresh succeeded or failed, because token counts feed their
	/// can-execute checks.
	/// </summary>
	void OnEnable() {
		PlayerModel
			.Current
			.UpdateAllegianceTagInfoDeferred()
			.Always( (ex) => {
				RetagUpsellCommand.SafeUpdate();
				RenameCommand.SafeUpdate();
				RenameAndCloseCommand.SafeUpdate();
				RenameUpsellCommand.SafeUpdate();
		});
	}

	/// <summary>
	/// Detaches the inventory handler added in Awake. Rename feed listeners are removed only when a
	/// feed service still exists.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();

		if(this.InvCache != null) {
			this.InvCache.InventoryUpdated -= this.InventoryCache_InventoryUpdated;
		}

		if( RoninFeedService.Current != null ) {
			this.UnsubscribeRenameEvents();
		}
	}
	#endregion

	#region Commands

	/// <summary>
	/// Lazily created. Executing it starts RenameDeferred, and it can execute only with non-default
	/// text, at least one rename token and no pending request.
	/// </summary>
	public ICommand RenameCommand {
		get {
			if(renameCommand == null) {
				renameCommand = new PromiseCommand(
					arg => this.RenameDeferred(),
					arg => this.CanRename()
				);
			}
			return renameCommand;
		}
	}

	/// <summary>
	/// Same gate as RenameCommand, but it pops the current panel before renaming.
	/// </summary>
	public ICommand RenameAndCloseCommand {
		get {
			if(renameAndCloseCommand == null) {
				renameAndCloseCommand = new PromiseCommand(
					arg => RenameAndCloseDeferred(),
					arg => CanRename()
				);
			}

			return renameAndCloseCommand;
		}
	}

	/// <summary>
	/// No token check here: RenameUpsellDeferred renames directly when tokens exist and opens the
	/// upsell dialog otherwise.
	/// </summary>
	public ICommand RenameUpsellCommand {
		get {
			if(this.renameUpsellCommand == null) {
				this.renameUpsellCommand = new PromiseCommand(
					arg => this.RenameUpsellDeferred(),
					arg => this.CanRenameUpsell()
				);
			}
			return this.renameUpsellCommand;
		}
	}

	/// <summary>
	/// The retag entry point. It handles both the token path and the upsell path, gated by
	/// CanRetagUpsell.
	/// </summary>
	public ICommand RetagUpsellCommand {
		get {
			if(this.retagUpsellCommand == null) {
				this.retagUpsellCommand = new PromiseCommand(
					arg => this.RetagUpsellDeferred(),
					arg => this.CanRetagUpsell()
				);
			}
			return this.retagUpsellCommand;
		}
	}

	private ICommand renameCommand;
	private ICommand renameAndCloseCommand;
	private ICommand renameUpsellCommand;
	private ICommand retagUpsellCommand;
	#endregion

	#region Feed and Inventory Callbacks
	/// <summary>
	/// Keeps the item quantities current, which keeps both gold-cost flags current.
	/// </summary>
	void InventoryCache_InventoryUpdated(object sender, InventoryUpdatedEventArgs args) {
		UpdateInventoryItemQuantity();
	}

	/// <summary>
	/// A rejected tag gets the profanity notification, then RequestComplete resets the form and
	/// completes the pending promise.
	/// </summary>
	void PlayerPersistentFeed_AllegianceRetagRejected(object sender, AllegianceRetagRejectedEvent e) {
		ShowKnownError(ALLEGIANCERETAG_PROFANITY_TITLE, ALLEGIANCERETAG_PROFANITY_DESC);
		RequestComplete();
	}

	/// <summary>
	/// Same handling for a rejected name, with the rename profanity keys.
	/// </summary>
	void PlayerPersistentFeed_KingdomRenameRejected(object sender, KingdomRenameRejectedEvent e) {
		ShowKnownError(RENAME_PROFANITY_TITLE, RENAME_PROFANITY_DESC);	
		RequestComplete();
	}

	/// <summary>
	/// The tag must be read from RetagText before RequestComplete, because RequestComplete resets
	/// RetagText to enterTagDefault. The allegiance is then re-fetched so it shows the new tag.
	/// </summary>
	void PlayerPersistentFeed_AllegianceRetagAccepted(object sender, AllegianceRetagAcceptedEvent e) {
		PlayerModel.Current.MyPlayer.AllegianceTag = RetagText;
		AllegianceModel.Current.GetMyAllegianceDeferred();
		DialogUtils.CreateCookie(LocalizationService.Current.Get(SUCCESS_HEADER), LocalizationService.Current.Get(ALLEGIANCERETAG_SUCCESS), DialogUtils.CookieType.MED);
		RequestComplete();
	}

	/// <summary>
	/// Analytics and the local player name both read RenameText before RequestComplete resets it to
	/// enterNameDefault.
	/// </summary>
	void PlayerPersistentFeed_KingdomRenameAccepted(object sender, KingdomRenameAcceptedEvent e) {
		AnalyticEventUtils.Rename(RenameText, true);
		PlayerModel.Current.MyPlayer.name = RenameText;
		DialogUtils.CreateCookie(LocalizationService.Current.Get(SUCCESS_HEADER), LocalizationService.Current.Get(RENAME_SUCCESS), DialogUtils.CookieType.MED);
		RequestComplete();
	}
	#endregion

	#region Private Handlers
	/// <summary>
	/// Requires non-empty, non-default text that matches RegexChecker, and no request in flight.
	/// Tokens are not required, because the upsell path covers players without them.
	/// </summary>
	private bool CanRetagUpsell() {
		return !string.IsNullOrEmpty(RetagText) &&
			RetagText != enterTagDefault &&
			RegexChecker.IsMatch(RetagText) &&
			!PromiseIsPending();
	}

	/// <summary>
	/// Like CanRename but without the token requirement, since the upsell dialog can buy or use an
	/// item instead.
	/// </summary>
	private bool CanRenameUpsell() {
		return !string.IsNullOrEmpty(RenameText) &&
			RenameText != enterNameDefault &&
			!PromiseIsPending();
	}

	/// <summary>
	/// The direct rename path needs at least one rename token on the current player.
	/// </summary>
	private bool CanRename() {
		return !string.IsNullOrEmpty(RenameText) &&
			RenameText != enterNameDefault &&
			HasRenameTokens() &&
			!PromiseIsPending();
	}

	private static bool HasRenameTokens() {
		return PlayerModel.Current.MyPlayer.rename_tokens > 0;
	}

	/// <summary>
	/// Returns false while the tag info has not been loaded, so the retag flow falls back to the
	/// upsell dialog.
	/// </summary>
	private static bool HasRetagTokens() {
		if(PlayerModel.Current.MyPlayerTag == null) {
			return false;
		}

		return PlayerModel.Current.MyPlayerTag.retag_tokens > 0;
	}

	/// <summary>
	/// A request counts as pending only while its Deferred exists and its promise has not
	/// completed; RequestComplete ends it through Succeed.
	/// </summary>
	private bool PromiseIsPending() {
		return pendingPromiseCommand != null && !pendingPromiseCommand.Promise.IsCompleted;
	}
	#endregion

	#region Public Handlers

	/// <summary>
	/// Players with tokens take RetagWithToken. Otherwise a request already in flight returns null
	/// before a new Deferred could overwrite it. Feed listeners are added before the dialog, so an
	/// accepted or rejected event that follows the dialog's action is caught. A declined dialog
	/// completes at once; a confirmed one stays pending until a feed event or an error arrives.
	/// </summary>
	private IPromise RetagUpsellDeferred() {
		if(HasRetagTokens()) {
			return RetagWithToken();
		}

		try {
			if(PromiseIsPending()) {
				return null;
			}

			this.pendingPromiseCommand = PrepareAllegianceRetagPendingPromise();

			SubscribeRetagEvents();

			UseRetagItemDialog().Then(UnityTaskScheduler, (confirmed) => {
				if(!confirmed) {
					RequestComplete();
					return;
				}
			}).Catch( UnityTaskScheduler, (exc) => {
				HandleErrors(exc);
			} );
		} catch(Exception) {
			RequestComplete();
		}

		return pendingPromiseCommand.Promise;
	}

	/// <summary>
	/// Feed listeners are added only after SetAllegianceTagDeferred resolves. The Deferred then
	/// stays open until an accepted or rejected event calls RequestComplete. A synchronous throw or
	/// a failed call completes it straight away.
	/// </summary>
	private IPromise RetagWithToken() {
		pendingPromiseCommand = PrepareAllegianceRetagPendingPromise();

		try {
			GPlayerInfoService
				.SetAllegianceTagDeferred(RetagText, true, false)
				.Then(() => {
					SubscribeRetagEvents();
				})
				.Catch(UnityTaskScheduler, (exc) => {
					HandleErrors(exc);
				});
		} catch(Exception) {
			RequestComplete();
		}

		return pendingPromiseCommand.Promise;
	}

	/// <summary>
	/// Mirrors RetagUpsellDeferred for names. With tokens it goes straight to RenameDeferred;
	/// otherwise it guards against a pending request, subscribes, and shows the name-change dialog.
	/// </summary>
	private IPromise RenameUpsellDeferred() {
		if(HasRenameTokens()) {
			return RenameDeferred();
		}

		try {
			if(PromiseIsPending()) {
				return null;
			}

			this.pendingPromiseCommand = PrepareRenamePendingPromise();

			this.SubscribeRenameEvents();

			this.UseNameChangeItemDialog().Then(UnityTaskScheduler, (confirmed) => {
				if(!confirmed) {
					this.RequestComplete();
					return;
				}
				
			}).Catch( UnityTaskScheduler, (exc) => {
				HandleErrors(exc);
			} );
		} catch(Exception) {
			RequestComplete();
		}

		return pendingPromiseCommand.Promise;
	}

	/// <summary>
	/// The panel is popped first; the rename then runs on this component, and its labels and
	/// listeners still belong to it.
	/// </summary>
	private IPromise RenameAndCloseDeferred() {
		PanelViewService.Current.PanelViewStack.PopPanel();
		return RenameDeferred();
	}

	/// <summary>
	/// Has no pending check of its own: the commands' can-execute checks and RenameUpsellDeferred's
	/// callers gate it. It follows the same subscribe-after-success pattern as RetagWithToken.
	/// </summary>
	private IPromise RenameDeferred() {
		pendingPromiseCommand = PrepareRenamePendingPromise();

		try {
			GPlayerInfoService
				.SetNameDeferred(RenameText, true, false)
				.Then(() => {
					SubscribeRenameEvents();
				})
				.Catch(UnityTaskScheduler, (exc) => {
					HandleErrors(exc);
				});
		} catch(Exception) {
			RequestComplete();
		}

		return pendingPromiseCommand.Promise;
	}

	/// <summary>
	/// Upsell player to use or buy allegiance retag token when player does not have enough
	/// </summary>
	public IPromise<bool> UseRetagItemDialog() {
		
		// Passes the typed tag, the allegiance tag change item row and the three upsell keys. The
		// caller treats a false result as a decline and completes the request.
		return DialogUtils.AllegianceRetagDialog(
			RetagText,
			StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.AllegianceTagChange),
			ALLEGIANCERETAG_UPSELL_DIALOG_HEADER,
			ALLEGIANCERETAG_UPSELL_BUY_DIALOG,
			ALLEGIANCERETAG_UPSELL_USE_DIALOG,
			UnityTaskScheduler,true);

	}

	/// <summary>
	/// Upsell player to use or buy rename token when player does not have enough
	/// </summary>
	public IPromise<bool> UseNameChangeItemDialog() {

		// Same as the retag dialog, but for RenameText and the name-change item row.
		return DialogUtils.NameChangeDialog(
			RenameText,
			StaticDataProvider.Get<ItemTable>().Get((long)ReservedDataID.NameChange),
			NAMECHANGE_UPSELL_DIALOG_HEADER,
			NAMECHANGE_UPSELL_BUY_DIALOG,
			NAMECHANGE_UPSELL_USE_DIALOG,
			UnityTaskScheduler, true);
	}
	
	#endregion

	#region Pending and Errors

	/// <summary>
	/// Shows the rename label and disables the inputs at once. It registers an Always callback that
	/// undoes both, so any completion of this Deferred restores the form.
	/// </summary>
	private Deferred PrepareRenamePendingPromise() {
		Deferred promiseCommand = new Deferred();
		
		pendingRenameLabel.SetActive(true);
		ShouldInputFieldsBeActive = false;

		promiseCommand.Promise.Always(ex => {
			pendingRenameLabel.SetActive(false);
			ShouldInputFieldsBeActive = true;
		});

		return promiseCommand;
	}

	/// <summary>
	/// Same as the rename version, but it toggles the retag label.
	/// </summary>
	private Deferred PrepareAllegianceRetagPendingPromise() {
		Deferred promiseCommand = new Deferred();
		
		pendingAllegianceRetagLabel.SetActive(true);
		ShouldInputFieldsBeActive = false;

		promiseCommand.Promise.Always(ex => {
			pendingAllegianceRetagLabel.SetActive(false);
			ShouldInputFieldsBeActive = true;
		});

		return promiseCommand;
	}

	/// <summary>
	/// Checks three places in turn: the exception itself, the innermost exception, then the direct
	/// inner exception. It returns null if none is an HttpProblemException. For example, for A
	/// wrapping an HttpProblemException wrapping C, the innermost check finds C and fails, and the
	/// inner check finds the HttpProblemException.
	/// </summary>
	private HttpProblemException CastExceptionType(Exception exc) {
		HttpProblemException httpErrorException = exc as HttpProblemException;
		
		if(httpErrorException == null) {
			httpErrorException = exc.GetBaseException() as HttpProblemException;
		}
		
		if(httpErrorException == null) {
			httpErrorException = exc.InnerException as HttpProblemException;
		}

		return httpErrorException;
	}

	/// <summary>
	/// Parses through HttpProblemException error type entering only into localized, known error cases. Everything else funnels to a generic error notification.
	/// </summary>
	private void HandleErrors(Exception exc) {
		// Completes the request first, so the form resets and the pending promise ends whichever
		// branch below runs.
		RequestComplete();
		
		HttpProblemException problemException = CastExceptionType(exc);

		// Failures that carry no HTTP problem get the generic unhandled notification.
		if(problemException == null) {
			new GameException<CommonError>( CommonError.Unhandled ).AsGenericNotificationError().Handle();
			return;
		}

		ProfileError profileError;

		try {
			// The error code is matched against ProfileError member names. A null or unknown name
			// throws and is logged, then reported as the generic unhandled error.
			profileError = (ProfileError)Enum.Parse(typeof(ProfileError), problemException.HttpProblem.ErrorCode);
		}
		catch(Exception parseException) {
			LogManager
				.Current
				.GetLogger<EditProfileManager>()
				.Error("Unhandled error type: {0}", problemException.HttpProblem.ErrorCode);
			new GameException<CommonError>( CommonError.Unhandled, parseException ).AsGenericNotificationError().Handle();
			return;
		}

		// One switch covers both rename and retag codes, whichever request produced the error.
		switch(profileError) {
			//For rename
			case ProfileError.ERROR_INVALID_INPUT:
				ShowKnownError(RENAME_INVALID_INPUT_TITLE, RENAME_INVALID_INPUT_DESC);
				break;
			case ProfileError.ERROR_NO_RENAME_TOKENS:
				ShowKnownError(RENAME_NO_TOKENS_TITLE, RENAME_NO_TOKENS_DESC);
				break;
			case ProfileError.ERROR_PENDING_NAME_ALREADY_SET:
				ShowKnownError(RENAME_PENDING_TITLE, RENAME_PENDING_DESC);
				break;
			case ProfileError.ERROR_PENDING_NAME_CANNOT_MATCH_CURRENT_NAME:
				ShowKnownError(RENAME_SAME_NAME_TITLE, RENAME_SAME_NAME_DESC);
				break;
			case ProfileError.ERROR_INVALID_CHARACTERS:
				ShowKnownError(RENAME_INVALID_CHAR_TITLE, RENAME_INVALID_CHAR_DESC);
				break;
			case ProfileError.ERROR_NAME_TAKEN:
				ShowKnownError(RENAME_NAME_TAKEN_TITLE, RENAME_NAME_TAKEN_DESC);
				break;
			//For allegiance retag
			case ProfileError.ERROR_CLIENT_BAD_REQUEST:
				ShowKnownError(ALLEGIANCERETAG_ERROR_BAD_REQUEST_TITLE, ALLEGIANCERETAG_ERROR_BAD_REQUEST_DESC);
				break;
			case ProfileError.ERROR_INVALID_TAG:
				ShowKnownError(ALLEGIANCERETAG_ERROR_INVALID_TAG_TITLE, ALLEGIANCERETAG_ERROR_INVALID_TAG_DESC);
				break;
			case ProfileError.ERROR_INSUFFICIENT_RETAG_TOKENS:
				ShowKnownError(ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_TITLE, ALLEGIANCERETAG_ERROR_INSUFFICIENT_RETAG_TOKENS_DESC);
				break;
			case ProfileError.ERROR_TAG_TAKEN:
				ShowKnownError(ALLEGIANCERETAG_ERROR_TAG_TAKEN_TITLE, ALLEGIANCERETAG_ERROR_TAG_TAKEN_DESC);
				break;
			case ProfileError.ERROR_TAG_CONFLICT:
				ShowKnownError(ALLEGIANCERETAG_ERROR_TAG_CONFLICT_TITLE, ALLEGIANCERETAG_ERROR_TAG_CONFLICT_DESC);
				break;
			// Parsed codes with no mapping here fall through to the generic notification, with the
			// original exception attached.
			default:
				new GameException<CommonError>( CommonError.Unhandled, exc ).AsGenericNotificationError().Handle();
				break;
		}
	}
	#endregion

	#region Utilities
	/// <summary>
	/// The order matters. Resetting the text fires the setters that refresh the commands. Both
	/// listener sets are dropped whichever request ran. Player data is refreshed. Succeed comes
	/// last, which runs the Always callbacks that hide the label and re-enable the inputs.
	/// </summary>
	private void RequestComplete() {
		RenameText = enterNameDefault;
		RetagText = enterTagDefault;
		UnsubscribeRetagEvents();
		UnsubscribeRenameEvents();
		GetPlayerUpdate();
		pendingPromiseCommand.Succeed();
	}

	/// <summary>
	/// Player info and tag info are fetched one after the other. The commands are re-evaluated
	/// afterwards, success or failure, because the token counts may have changed.
	/// </summary>
	private void GetPlayerUpdate() {
		PlayerModel.Current
			.UpdateMyPlayerInfoDeferred()
			.ThenWaitFor(() => PlayerModel.Current.UpdateAllegianceTagInfoDeferred())
			.Always( (ex) => {
				RetagUpsellCommand.SafeUpdate();
				RenameCommand.SafeUpdate();
				RenameAndCloseCommand.SafeUpdate();
				RenameUpsellCommand.SafeUpdate();
		});
	}

	/// <summary>
	/// Localizes both keys and queues the notification on the panel service instead of showing it
	/// directly.
	/// </summary>
	private void ShowKnownError(string title, string description) {
		NotificationModel notificationModel = new NotificationModel() {
			TitleText = LocalizationService.Current.Get(title),
			DescText = LocalizationService.Current.Get(description),
		};
		ServiceProvider.Current.GetRequiredService<PanelViewService>().NotificationQueue.EnqueueNotificationModel(notificationModel);
	}
	
	#endregion

	#region Event Handler Utilities
	/// <summary>
	/// Listeners stay registered until RequestComplete removes them along with the rename
	/// listeners.
	/// </summary>
	private void SubscribeRetagEvents() {
		RoninFeedService.Current.AddListener<PlayerInfoServiceSubscriber, AllegianceRetagAcceptedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_AllegianceRetagAccepted);
		RoninFeedService.Current.AddListener<PlayerInfoServiceSubscriber, AllegianceRetagRejectedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_AllegianceRetagRejected);
	}

	/// <summary>
	/// Registered before the upsell dialog, or after SetNameDeferred resolves, and removed in
	/// RequestComplete and OnDestroy.
	/// </summary>
	private void SubscribeRenameEvents() {
		RoninFeedService.Current.AddListener<PlayerInfoServiceSubscriber, KingdomRenameAcceptedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_KingdomRenameAccepted);
		RoninFeedService.Current.AddListener<PlayerInfoServiceSubscriber, KingdomRenameRejectedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_KingdomRenameRejected);
	}

	private void UnsubscribeRetagEvents() {
		RoninFeedService.Current.RemoveListener<PlayerInfoServiceSubscriber, AllegianceRetagAcceptedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_AllegianceRetagAccepted);
		RoninFeedService.Current.RemoveListener<PlayerInfoServiceSubscriber, AllegianceRetagRejectedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_AllegianceRetagRejected);
	}

	private void UnsubscribeRenameEvents() {
		RoninFeedService.Current.RemoveListener<PlayerInfoServiceSubscriber, KingdomRenameAcceptedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_KingdomRenameAccepted);
		RoninFeedService.Current.RemoveListener<PlayerInfoServiceSubscriber, KingdomRenameRejectedEvent>(PlayerInfoServiceSubscriber.SystemCategory, PlayerPersistentFeed_KingdomRenameRejected);
	}
	#endregion

	#region Misc
	/// <summary>
	/// Used in Awake and on inventory updates, this updates the item totals from the inventory cache
	/// </summary>
	private void UpdateInventoryItemQuantity() {
		// A quantity is only written when its entry exists. A missing entry leaves the previous
		// count, and so the previous gold-cost flag, unchanged.
		ItemModelEntry itemEntry = null;

		// Assigning the quantity recomputes RenameItemAndTokenTotal and so ShouldShowGoldCost.
		if(ItemModel.Current.TryGetItemEntry(ReservedDataID.NameChange, out itemEntry)) {
			this.RenameItemQuantity = itemEntry.Quantity;
		}

		if(ItemModel.Current.TryGetItemEntry(ReservedDataID.AllegianceTagChange, out itemEntry)) {
			this.RetagItemQuantity = itemEntry.Quantity;
		}
	}
	#endregion
}
