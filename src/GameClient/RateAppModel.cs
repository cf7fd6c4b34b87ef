/*
 * Drives the in-game prompt that asks players to rate the app or send feedback: it loads its
 * settings and text from static data each time the curtain rises, and it arms an automatic trigger
 * only when the platform ripcord is enabled and the castle is at a high enough level. Each opening
 * gets a fresh analytics id and pushes a panel onto the feedback stack. Yes/No or Confirm then
 * routes by the star threshold to a store-rating panel or a feedback panel. Dismissing, giving
 * feedback or rating pops that panel, resets the rating and stores either a next-trigger date or a
 * rated date in PlayerPrefs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using GameShared;

namespace GameClient {
    /**
     * Holds all the data needed to use the Rate App panel,
     * a.k.a. the rate app prompt panel or component.
     **/
    [Service]
    public class RateAppModel : NotificationObject, IInitializeService {
        // Player pref identifying the time the next prompt should display
        public static readonly string NEXT_TRIGGER_DATE = "RATE_APP_NEXT_TRIGGER_DATE";
        // Player pref identifying that the game has been rated
        public static readonly string RATE_APP_DATE = "RATE_APP_DATE";

        private Turbine.Logging.ILogger logger;
        private GameConstantTable constantTable;

        /// <summary>
        /// Sentinel meaning no rating has been chosen yet; the Confirm command stays disabled while
        /// the rating equals it.
        /// </summary>
        private const int APP_RATING_DEFAULT = -1;

        /* Variables passed to analytics */
        private const float IOS_MIN_VERSION_REVIEW_API = 10.3f;
        /// <summary>
        /// Step names sent with the open and close analytics events, naming which panel of the flow
        /// the event came from.
        /// </summary>
        private string ANALYTIC_OPENING = "opening";
        private string ANALYTIC_RATE = "rate";
        private string ANALYTIC_FEEDBACK = "feedback";
        private string ANALYTIC_POSITIVE = "positive";
        private string ANALYTIC_NEGATIVE = "negative";
        /// <summary>
        /// Taken from PanelViewService.Current when static data loads; every panel this model shows
        /// or closes goes through this stack, so it must be set before any prompt opens.
        /// </summary>
        private FeedbackStack feedbackStack;
        /* Ripcord is enabled or disabled, allowing the system to activate */
        private bool isActive;
        /* Cooldown timers used for setting when to show the panel next */
        private float dismissPromptCooldown;
        /// <summary>
        /// Each cooldown is a number of hours added to the current UTC time to form the next
        /// trigger date; which one is used depends on how the player closed the flow.
        /// </summary>
        private float dismissRateCooldown;
        private float giveFeedbackCooldown;
        private float dismissFeedbackCooldown;
        /* Strings used to hopefully allow the user to leave reviews */
        private string androidURL;
        private string iOSURL;
        /* Configurable constants */
        private int starThreshold;
        private int highLevelPrompt;
        private LocalizationService localization;
        /// <summary>
        /// Set on every opening; when true, iOS opens the store URL instead of the native review
        /// request.
        /// </summary>
        private bool openedViaSettings;
        /// <summary>
        /// A new GUID per opening, so every open and close event from one run through the flow
        /// carries the same id.
        /// </summary>
        private string analyticIID;

        private PanelViewService panelViewService;

        /* Character portrait and name */
        private string characterPortrait;
        private string characterName;
        private string rateAppPromptText;
        private string rateAppMessageText;
        private string rateAppSecondHeaderText;
        private string giveFeedbackMessageText;

        private int internalAppRating = APP_RATING_DEFAULT;
        
        /* Commands */
        private ICommand dismissCommand;
        private ICommand rateAppPromptNoCommand;
        private ICommand rateAppPromptYesCommand;
        private ICommand rateAppPromptConfirmCommand;
        private ICommand openCSFeedbackPanelCommand;
        private ICommand platformSpecificAppRatingCommand;
        private ICommand rateAppFromSettingsCommand;
        
        /// <summary>
        /// The logger is only used to report iOS version strings that fail to parse.
        /// </summary>
        public RateAppModel(PanelViewService panelViewService, ILogManager logManager) {
            this.panelViewService = panelViewService;
            logger = logManager.GetLogger<RateAppModel>();
        }

        /// <summary>
        /// Resolves the registered instance from the service provider on each access instead of
        /// caching it.
        /// </summary>
        public static RateAppModel Current {
            get { return ServiceProvider.Current.GetRequiredService<RateAppModel>(); }
        }
        
        #region Define Properties
        /* Used to identify the time the next prompt appear */
        private DateTime NextTriggerDate {
            // With no stored key this returns DateTime.MinValue, so a player who has never
            // dismissed a prompt passes the date check at once.
            get { return PlayerPrefs.HasKey(NEXT_TRIGGER_DATE) ? PlayerPrefsExtensions.GetDateTime(NEXT_TRIGGER_DATE) : DateTime.MinValue; }
            set { PlayerPrefsExtensions.SetDateTime(NEXT_TRIGGER_DATE, value); }
        }

        /* Used to identify the time the app was rated*/
         private DateTime AppRatedDate {
            get { return PlayerPrefsExtensions.GetDateTime(RATE_APP_DATE); }
            set { PlayerPrefsExtensions.SetDateTime(RATE_APP_DATE, value); }
        }

        // Local representation of the app rating
        // Sends a refresh command to the confirm button 
        public int InternalAppRating {
            // Setting the rating refreshes the Confirm command, so its can-execute check re-runs
            // and enables the button as soon as a real rating is chosen.
            get { return internalAppRating; }
            set {
                SetProperty(ref internalAppRating, value);
                RateAppPromptConfirmCommand.SafeUpdate();
            }
        }

        // The portrait for the character speaking
        public string CharacterPortrait {
            get { return characterPortrait; }
            set { SetProperty(ref characterPortrait, value); }
        }
        
        // The name of the character speaking
        public string CharacterName {
            get { return characterName; }
            set { SetProperty(ref characterName, value); }
        }

        public string RateAppPromptText {
            get { return rateAppPromptText; }
            set { SetProperty(ref rateAppPromptText, value); }
        }

        public string RateAppMessageText {
            get { return rateAppMessageText; }
            set { SetProperty(ref rateAppMessageText, value); }
        }

        public string RateAppSecondHeaderText {
            get { return rateAppSecondHeaderText; }
            set { SetProperty(ref rateAppSecondHeaderText, value); }
        }

        public string GiveFeedbackMessageText {
            get { return giveFeedbackMessageText; }
            set { SetProperty(ref giveFeedbackMessageText, value); }
        }

        /// <summary>
        /// Android skips the Yes/No prompt and goes straight to the store-rating panel; it also
        /// uses the Android-specific message strings.
        /// </summary>
        public bool IsPlatformAndroid { 
            get { return Application.platform == RuntimePlatform.Android ? true : false; }
        }
        #endregion

        #region Commands
        // No button
        public ICommand DismissCommand {
            // Bound to the panels' close buttons; the cooldown applied depends on which panel is
            // on top when it runs.
            get { return dismissCommand ?? (dismissCommand = new RelayCommand(arg => DissmissPanel())); }
        }

        // No portion for internalAppRating
        public ICommand RateAppPromptNoCommand {
            // Feeds a rating of 1 into the same confirm path as the star picker. It therefore
            // reaches the feedback panel whenever the star threshold is 1 or higher.
            get { return rateAppPromptNoCommand ?? (rateAppPromptNoCommand = new RelayCommand(arg => RateApp(1))); }
        }

        // Yes portion for internalAppRating
        public ICommand RateAppPromptYesCommand {
            // Feeds a rating of 5 into the confirm path; with a threshold of 3, for example, 5 > 3
            // leads to the store-rating panel.
            get { return rateAppPromptYesCommand ?? (rateAppPromptYesCommand = new RelayCommand(arg => RateApp(5))); }
        }

        /// <summary>
        /// Goes through the property setter so the Confirm command is refreshed before confirming.
        /// </summary>
        private void RateApp(int rating) {
            InternalAppRating = rating;
            RateAppPromptConfirm();
        }

        // Uses common setter for InternalAppRating to proceed.
        public ICommand RateAppPromptConfirmCommand {
            // The lambdas are created once and cached, so the UI binding keeps one command
            // instance whose can-execute state follows InternalAppRating.
            get { return rateAppPromptConfirmCommand ?? (rateAppPromptConfirmCommand = new RelayCommand(arg => RateAppPromptConfirm(),
                    arg => RateAppPromptPredicate())); }
        }

        private bool RateAppPromptPredicate() {
            if (InternalAppRating != APP_RATING_DEFAULT) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Logs the close of the opening step as positive and then replaces it with the next panel.
        /// The comparison is strict: with a threshold of 3, a rating of 3 goes to feedback and only
        /// 4 or 5 go to the store.
        /// </summary>
        private void RateAppPromptConfirm() {
            AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_OPENING, InternalAppRating, ANALYTIC_POSITIVE);
            
            if(InternalAppRating > starThreshold) {
                ShowAppRatingPanel();
            } else {
                ShowGiveFeedbackPanel();
            }
        }

        private bool SupportsNativeAppRatingRequest() {
            // Check if iOS version is at least 10.3 to display native App Rating Prompt
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                // Example: "iOS 11.2.1" gives the matches "11.2" and ".1". The first one, 11.2,
                // parses and passes the check. A string without any dot yields no match and
                // returns false.
                string iOSVersion = SystemInfo.operatingSystem;
                string pattern = @"\d*\.\d*";
                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(pattern);
                System.Text.RegularExpressions.MatchCollection matches = rgx.Matches(iOSVersion);

                if (matches.Count == 0) {
                    logger.Error("Unexpected iOS version name: {0}. Will default to normal app rating UI", iOSVersion);
                    return false;
                }

                float numericiOSVersion;
                // Invariant culture makes the dot always count as the decimal separator, whatever
                // the device locale.
                if (!float.TryParse(matches[0].Value, System.Globalization.NumberStyles.Any,
                        System.Globalization.CultureInfo.InvariantCulture, out numericiOSVersion)) {
                    logger.Error("Failed parsing iOS version string: {0}. Will default to normal app rating UI", matches[0].Value);
                    return false;
                }

                if (numericiOSVersion >= IOS_MIN_VERSION_REVIEW_API) {
                    return true;
                }
            }

            // Non-iOS platforms and iOS versions below the minimum both end here.
            return false;
        }

        // Give Feeback Button
        public ICommand OpenCSFeedbackPanelCommand {
            get { return openCSFeedbackPanelCommand ?? (openCSFeedbackPanelCommand = new RelayCommand(arg => OpenCSFeedbackPanel())); }
        }

        /// <summary>
        /// The support panel is pushed on the main panel stack, while the feedback prompt is popped
        /// from the feedback stack. The next prompt is then held back by the give-feedback
        /// cooldown.
        /// </summary>
        private void OpenCSFeedbackPanel() {
            var panelOptions = new PanelOptions();
            panelOptions.panelType = PanelType.SupportServicePanel;
            panelViewService.PanelViewStack.PushPanelDeferred(panelOptions);

            NextTriggerDate = DateTimeService.Current.UtcNow.AddHours(giveFeedbackCooldown);
            feedbackStack.PopPanel();
            AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_FEEDBACK, InternalAppRating, ANALYTIC_POSITIVE);
            ResetPromptPanel();
        }

        public ICommand PlatformSpecificAppRatingCommand {
            get { return platformSpecificAppRatingCommand ?? (platformSpecificAppRatingCommand = new RelayCommand(arg => PlatformSpecificAppRatingRedirect())); }
        }

        /// <summary>
        /// Picks the rating route by platform. Android and Windows players open the Android URL.
        /// Any other platform opens nothing but still records the rated date.
        /// </summary>
        private void PlatformSpecificAppRatingRedirect() {
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                if (!openedViaSettings && SupportsNativeAppRatingRequest()) {
                    NativeBridgeiOS.RequestReview();
                } else {
                    Application.OpenURL(iOSURL);
                }
            } else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer) {
                Application.OpenURL(androidURL);
            }
            // Once this key exists, TriggerAppRating never shows the prompt automatically again;
            // only the settings path can reopen it.
            AppRatedDate = DateTimeService.Current.UtcNow;
            feedbackStack.PopPanel();
            AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_RATE, InternalAppRating, ANALYTIC_POSITIVE);
            ResetPromptPanel();
        }

        public ICommand RateAppFromSettingsCommand {
            get { return rateAppFromSettingsCommand ?? (rateAppFromSettingsCommand = new RelayCommand(arg => RateAppFromSettings())); }
        }

        /// <summary>
        /// Skips the ripcord, level and date checks that gate the automatic trigger.
        /// </summary>
        private void RateAppFromSettings() {
            /* We'll need to kill the main settings panel before transitioning, the regular RateApp panel has standalone pages */
            PanelViewService.Current.PanelViewStack.ClearPanels();
            ShowRateAppPromptPanel("settings", true);
        }
        #endregion

        #region Core Functionality
        /// <summary>
        /// Setup is deferred to each curtain raise, so static data, text and the trigger
        /// subscription are re-evaluated every time.
        /// </summary>
        public void Initialize() {
            GameModeManager.Current.OnCurtainRaised += OnCurtainRaised;
        }

        private void OnCurtainRaised() {
            InitializeValuesFromStaticData();
            CheckRipcordAndSubscribe();
        }

        /* Sets the proper model configurations from static data tables */
        private void InitializeValuesFromStaticData() {
            // Every value below is read from the constant table by fixed ids; the thresholds and
            // cooldowns are cast or read from the numeric Value field.
            constantTable = StaticDataProvider.Get<GameConstantTable>();
            
            localization = LocalizationService.Current;
            CharacterPortrait = constantTable.Get(DataID.GetOrCreate("RateApp_CharacterPortrait")).StringValue;
            CharacterName = localization.Get(constantTable.Get(DataID.GetOrCreate("RateApp_CharacterName")).StringValue, true);
            androidURL = constantTable.Get(DataID.GetOrCreate("RateApp_AndroidURL")).StringValue;
            iOSURL = constantTable.Get(DataID.GetOrCreate("RateApp_iOSURL")).StringValue;
            starThreshold = (int)constantTable.Get(DataID.GetOrCreate("RateApp_StarThreshold")).Value;
            highLevelPrompt = (int)constantTable.Get(DataID.GetOrCreate("RateApp_HighLevelPrompt")).Value;
            
            // Keeps the gendered text in step with the player's avatar; see PlayerPropertyChanged.
            PlayerModel.Current.MyPlayer.PropertyChanged += PlayerPropertyChanged;
            UpdatePanelMessages();
            
            dismissPromptCooldown = constantTable.Get(DataID.GetOrCreate("RateApp_DismissPromptCooldown")).Value;
            dismissRateCooldown = constantTable.Get(DataID.GetOrCreate("RateApp_DismissRateCooldown")).Value;
            giveFeedbackCooldown = constantTable.Get(DataID.GetOrCreate("RateApp_GiveFeedbackCooldown")).Value;
            dismissFeedbackCooldown = constantTable.Get(DataID.GetOrCreate("RateApp_DismissFeedbackCooldown")).Value;
            // Needed by every show, pop and dismiss call, so it must run before any trigger fires.
            feedbackStack = PanelViewService.Current.FeedbackStack;
        }

        /// <summary>
        /// Only avatar changes matter, because they can switch the text between the female and male
        /// variants.
        /// </summary>
        private void PlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "AvatarDescription") {
                UpdatePanelMessages();
            }
        }

        /* Sets the strings needed from localizations depending on gender */
        private void UpdatePanelMessages() {
            // The prompt and store-message keys depend on both platform and avatar. The second
            // header and feedback text depend only on the avatar.
            Avatar playerAvatar = PlayerModel.Current.MyPlayer.AvatarDescription;
            if (IsPlatformAndroid) {
                RateAppPromptText = playerAvatar.UsesFemaleTitles ?
                    localization.Get("RATE_APP_PROMPT_MESSAGE_ANDROID_F", true) : localization.Get("RATE_APP_PROMPT_MESSAGE_ANDROID_M", true);
                RateAppMessageText = playerAvatar.UsesFemaleTitles ?
                    localization.Get("RATE_APP_APP_STORE_RATING_ANDROID_F", true) : localization.Get("RATE_APP_APP_STORE_RATING_ANDROID_M", true);
            } else {
                RateAppPromptText = playerAvatar.UsesFemaleTitles ?
                    localization.Get("RATE_APP_PROMPT_MESSAGE_F", true) : localization.Get("RATE_APP_PROMPT_MESSAGE_M", true);
                RateAppMessageText = playerAvatar.UsesFemaleTitles ?
                    localization.Get("RATE_APP_APP_STORE_RATING_F", true) : localization.Get("RATE_APP_APP_STORE_RATING_M", true);
            }
            RateAppSecondHeaderText = playerAvatar.UsesFemaleTitles ?
                    localization.Get("RATE_APP_APP_STORE_SECOND_HEADER_F", true) : localization.Get("RATE_APP_APP_STORE_SECOND_HEADER_M", true);
            GiveFeedbackMessageText = playerAvatar.UsesFemaleTitles ?
                localization.Get("RATE_APP_GIVE_FEEDBACK_F", true) : localization.Get("RATE_APP_GIVE_FEEDBACK_M", true);
        }

        /* Disables or activates using the Rip Cords */
        private void CheckRipcordAndSubscribe() {
            // Reset first so that a ripcord turned off since the last curtain raise disables the
            // prompt.
            isActive = false;
            if (Application.platform == RuntimePlatform.Android) {
                if (RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_RateApp_Android")) {
                    isActive = true;
                }
            } else {
                if (RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_RateApp")) {
                    isActive = true;
                }
            }
            // When inactive, no handler is attached and TriggerAppRating also returns early.
            if (!isActive) {
                return;
            }

            // Setup event listener for triggering checks
            if (BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Castle).Level >= highLevelPrompt) {
                // Removed before adding on each qualifying raise, so the handler is attached at
                // most once.
                GameModeManager.Current.GameModeTransitionComplete -= TriggerAppRatingOnSceneChange;
                GameModeManager.Current.GameModeTransitionComplete += TriggerAppRatingOnSceneChange;
            }
        }

        /// <summary>
        /// Only arrivals in the City mode trigger the check; other transitions are ignored.
        /// </summary>
        private void TriggerAppRatingOnSceneChange(object sender, EventArgs args) {
            if ((args as GameModeTransitionEventArgs).GameMode == eGameMode.City) {
                TriggerAppRating("scene_transition");
            }
        }

        // Checks for conditions and auto opens the Rate App Prompt
        public void TriggerAppRating(string trigger) {
            // Both conditions must hold: the cooldown since the last dismissal has passed, and the
            // app has never been rated.
            if (!isActive) return;
            if (DateTimeService.Current.UtcNow >= NextTriggerDate &&
                !PlayerPrefs.HasKey(RATE_APP_DATE)) {
                ShowRateAppPromptPanel(trigger);
            }
        }

        /* Used for opening the panel on triggers or through the settings page */
        private void ShowRateAppPromptPanel(string trigger, bool viaSettings = false) {
            // Stored so that the later iOS rating step can tell a settings opening from an
            // automatic one.
            openedViaSettings = viaSettings;
            analyticIID = Guid.NewGuid().ToString();
            AnalyticEventUtils.RatingPromptOpen(analyticIID, ANALYTIC_OPENING, trigger);
            PanelOptions panelOptions;
            // On Android the store panel opens directly, so the rate step's open event is logged
            // here too. Other platforms show the Yes/No prompt for the current game mode.
            if (IsPlatformAndroid) {
                panelOptions = new PanelOptions {
                    panelType = PanelType.RateAppPositive
                };
                feedbackStack.PushPanel(panelOptions, FeedbackPriority.RewardLarge, eGameMode.Invalid);
                AnalyticEventUtils.RatingPromptOpen(analyticIID, ANALYTIC_RATE, string.Empty);
            } else {
                panelOptions = new PanelOptions {
                    panelType = PanelType.RateAppPrompt
                };
                feedbackStack.PushPanel(panelOptions, FeedbackPriority.RewardLarge, GameModeManager.Current.CurrentMode);
            }
        }

        // X button for the panel
        private void DissmissPanel() {
            // Only the panel types of this flow set a cooldown and log a negative close; any other
            // top panel is still popped below.
            if (feedbackStack.CurrentPanelType == PanelType.RateAppPrompt) {
                NextTriggerDate = DateTimeService.Current.UtcNow.AddHours(dismissPromptCooldown);
                AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_OPENING, APP_RATING_DEFAULT, ANALYTIC_NEGATIVE);
            }
            if (feedbackStack.CurrentPanelType == PanelType.RateAppPositive) {
                NextTriggerDate = DateTimeService.Current.UtcNow.AddHours(dismissRateCooldown);
                AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_RATE, InternalAppRating, ANALYTIC_NEGATIVE);
            }
            if (feedbackStack.CurrentPanelType == PanelType.RateAppGiveFeedback) {
                NextTriggerDate = DateTimeService.Current.UtcNow.AddHours(dismissFeedbackCooldown);
                AnalyticEventUtils.RatingPromptClose(analyticIID, ANALYTIC_FEEDBACK, InternalAppRating, ANALYTIC_NEGATIVE);
            }

            // Popping before the reset leaves the rating in place for the analytics calls above.
            feedbackStack.PopPanel();
            ResetPromptPanel();
        }

        // Shows the panel that prompts the user to leave ratings to the app store
        private void ShowAppRatingPanel() {
            var panelOptions = new PanelOptions {
                    panelType = PanelType.RateAppPositive
            };
            // Pops the Yes/No prompt before pushing, so the two panels never stack; the same id
            // continues the analytics trail.
            feedbackStack.PopPanel();
            feedbackStack.PushPanel(panelOptions, FeedbackPriority.RewardLarge, eGameMode.Invalid);
            AnalyticEventUtils.RatingPromptOpen(analyticIID, ANALYTIC_RATE, string.Empty);
        }

        // A second panel for prompting the user to give feedback instead of rate.
        private void ShowGiveFeedbackPanel() {
            var panelOptions = new PanelOptions {
                    panelType = PanelType.RateAppGiveFeedback
            };
            feedbackStack.PopPanel();
            feedbackStack.PushPanel(panelOptions, FeedbackPriority.RewardLarge, eGameMode.Invalid);
            AnalyticEventUtils.RatingPromptOpen(analyticIID, ANALYTIC_FEEDBACK, string.Empty);
        }
        
        // Resetting back to default values
        private void ResetPromptPanel() {
            // Returns the flow to a no-rating state, which disables Confirm again before the next
            // opening.
            InternalAppRating = APP_RATING_DEFAULT;
            RateAppPromptConfirmCommand.SafeUpdate();
        }
        #endregion
    }
}
