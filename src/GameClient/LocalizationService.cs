using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Logging.Unity;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Styling;
using Turbine.Unity.Styling.Resources;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameShared;

namespace GameClient
{
    /// <summary>
    /// Service that resolves string keys to text for the current locale, looking in the localized
    /// table first and filling empty entries from the source-language table.
    /// </summary>
    [Service]
    public class LocalizationService : NotificationObject
    {
        /// <summary>
        /// Ripcord flag that turns on pseudo-translation; pseudoTranslate checks it on every
        /// fallback lookup.
        /// </summary>
        public static readonly DataID LocalizationRipcordID = DataID.GetOrCreate("ripcord_LocalizationService_PseudoTranslate");

        /// <summary>
        /// PlayerPrefs key for the player's chosen locale; when it is present it overrides the
        /// device language in GetLocale.
        /// </summary>
        public static readonly string LOCALE_PREFS_KEY = "Locale";
        
        // the filename pattern in LocalizationString Asset Bundle
        private static readonly string ASSET_NAME = "{0}.txt";

        // built-in locale parsing
        private static readonly string PreBootstrapResourcesDir = "PreBootstrapLocalization";
        /// <summary>
        /// Takes the result of GetResourceName, so "en-US" gives
        /// "PreBootstrapLocalization_enUS.txt"; the ".txt" is removed again before Resources.Load.
        /// </summary>
        private static readonly string PreBootstrapStringFilename = "PreBootstrapLocalization_{0}";
        private static readonly string PreBootstrapLocaleCodeTableFilename = "LocaleCodeTable";

        private CultureInfo currentCultureInfo;
        private static LocalizationService instance = null;
        private LocaleCodeTable supportedLanguages;
        protected ICommand setLocalePrefsCommand;
        private string currentLocale;
        private string currentLanguage;
        // Source language serves as a fallback to all other languages
        private Dictionary<string, string> sourceStrings = new Dictionary<string, string>();
        private Dictionary<string, string> localizedStrings = new Dictionary<string, string>();
        // Localized Pseudo-Translation Charlists
        static Dictionary<string, string> charList = new Dictionary<string, string> {
            { "de-DE", "ÄÖÜäöüß‚„" }, // German
            { "es-MX", "áéíóúüñÁÉÍÓÚÜÑ¿¡ªº" }, // Mexican Spanish
            { "en-US", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|} ¢£¥©®°´č–‘’“”…€™" }, // English
            { "fr-FR", "àâæéèêëîïôœùûüçÀÂÆÉÈÊËÎÏÔŒÙÛÜÇ" }, // French
            { "it-IT", "àéèìòùÀÉÈÌÒÙªº" }, // Italian
            { "ja-JP", "ぁあぃいぅうぇえぉおかがきぎくぐけげこごさざしじすずせぜそぞただちっつづてでとどなにぬねのはばぱひびぴふぶぷへべぺほぼぽまみむめもゃやゅゆょよらりるれろわをんァアィイゥウェエォオカガキギクグケゲコゴサザシジスズセゼソゾタダチヂッツテデトドナニヌネノハバパヒビピフブプヘベペホボポマミムメモャヤュユョヨラリルレロヮワヲンヴヶ・ー−。｡、､（(）)「｢」｣『』｛{｝}［[］]〔〕〈〉《》【】〝〟‥…・･•◦！ !？ ?‼ーｰ※—–〜々ゝゞヽヾ．.，,： :； ;－-‐＇'＊*†‡／/＼‘’“”＂\"« »～~＃#＆&＠@＿_′″｜|¦\u3000％前俺見奴人何行出分気手中撃間上大時戦一達私思今声発敵言車女使仕全者動死彼入来下倒部物場最自警無咳殺方所力払置目知後笑君誰攻装本叫事近爆子地生体止通器破終要向付話解度怖実確追様用街逃作回探聞居電軍壊兵長的" }, // Japanese
            { "ko-KR", "이어지다가을는하아고에기야리해로도그있를니거나시게트의라은서정한들사배요수인스자면대무내전보우장으할만감려겠제군없주오안마표상여맨일현했치말드신놈데네모러었조까저적알부소발구습비음건걸크실격위용공않바것진동죽방더당래너았운차처생미되때중원물박간계화명같와속레테버날경터두십각직히난력과문못든좋입봐통람금선식쥐타녀줄파님포찾작잡폭담병성세석살디피호르단잖체분런커행합심워목질침뭐점관망누된돌던빌연끝막슨잘번확며줘케숨돼렇프유회준후근른불먹얼민재쓰떻브쪽투설루외널랑개럼추반달견완길청친남좀죠움탄받영갈예넌냐릴필됐순될났겁결태싸출둘록웃손찰캄" }, // Korean
            { "pt-BR", "àáâãçéêíóôõúüÀÁÂÃÇÉÊÍÓÔÕÚÜ" }, // Portuguese
            { "ru-RU", "абвгдеёжзийклмнопрстуфхцчшщъыьэюяАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ№" }, // Russian
            };


        /// <summary>
        /// Loads the built-in tables so strings can be shown before bootstrap data is available;
        /// InitializeDeferred later replaces both tables.
        /// </summary>
        public LocalizationService(ILogManager logManager = null)
        {
            var logger = logManager ?? new UnityLogManager();
            Logger = logger.GetLogger<LocalizationService>();

            try
            {
                // Load strings into strings table
                var languagesJSONText = Resources.Load<TextAsset>($"{PreBootstrapResourcesDir}/{PreBootstrapLocaleCodeTableFilename}");
                // SupportedLanguages must be set before GetLocale, which calls
                // FindClosestLocaleCode on it when no preference is saved.
                this.SupportedLanguages = JsonUtils.Deserialize<LocaleCodeTable>(languagesJSONText.text);
                this.CurrentLocale = GetLocale();

                // Always load source language into the sourceStrings table since it is a fallback.
                // If source langauge is also the language, it gets loaded into localizedStrings as well
                this.sourceStrings = LoadPreBootstrapDictionary(string.Format(PreBootstrapStringFilename, GetResourceName(SupportedLanguages.SourceLocaleCode)));
                this.localizedStrings = LoadPreBootstrapDictionary(string.Format(PreBootstrapStringFilename, GetResourceName(currentLocale)));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to load built in localization: {0}", e);
            }
        }

        public string GetResourceName(string localeCode)
        {
            // Hyphens are removed from the locale code: "pt-BR" becomes "ptBR.txt".
            return string.Format(ASSET_NAME, localeCode.Replace("-", string.Empty));
        }

        public LocaleCodeTable SupportedLanguages
        {
            get { return this.supportedLanguages; }
            private set
            { 
                // Only a changed value reaches SafeUpdate; the command field is still null until
                // SetLocalePrefsCommand has been read.
                if (SetProperty(ref this.supportedLanguages, value))
                {
                    // Enable/disable supported languages command now that supported languages set changed
                    setLocalePrefsCommand.SafeUpdate();
                }
            }
        }

        public CultureInfo CurrentCultureInfo
        {
            get { return this.currentCultureInfo; }
            private set { SetProperty(ref this.currentCultureInfo, value); }
        }
        public static LocalizationService Current
        {
            get
            {
                // Hack for tests. We could register a default LocalizationService but then a user
                // could overwrite it with a different instance!
                if (instance == null)
                {
                    // Created lazily on first access, and this builds the built-in tables straight
                    // away.
                    instance = new LocalizationService();
                }

                return instance;
            }
        }

        /// <summary>
        /// Logger.
        /// </summary>
        private Turbine.Logging.ILogger Logger { get; set; }

        /// <summary>
        /// Used by the tester to reattach the LocalizationService to the new log manager before reinitializing
        /// </summary>
        /// <param name="logManager">Log manager.</param>
        public void ReinitializeLogging(ILogManager logManager)
        {
            // The logManager argument is not used; the logger comes from the static LogManager.
            Logger = LogManager.GetLogger<LocalizationService>();
        }

        public bool IsInitialized { get; private set; }

        public bool UseFemaleLocalization { get; set; }

        /// <summary>
        /// Saves a supported locale and reloads the PreBootstrap scene so every table is built
        /// again under the new locale.
        /// </summary>
        public void SetLocale(string localeCode)
        {
            // Player shouldnt be able to select a locale code that isnt supported
            if (!this.supportedLanguages.IsLocaleSupported(localeCode))
            {
                return;
            }

            // Don't save the same locale again.
            string currentLocale;
            // If the saved value equals localeCode, nothing is saved and the scene is not
            // reloaded.
            if (PlayerPrefs.HasKey(LOCALE_PREFS_KEY))
            {
                currentLocale = PlayerPrefs.GetString(LOCALE_PREFS_KEY);
                if (localeCode == currentLocale)
                {
                    return;
                }
            }

            PlayerPrefs.SetString(LOCALE_PREFS_KEY, localeCode);
            SceneManager.LoadScene("PreBootstrap");
        }

        /// <summary>
        /// Figure out whether an accepted locale is available and return it, otherwise return the default
        /// </summary>
        /// <returns></returns>
        public string GetLocale()
        {
            // See if the player has set a preference
            if (PlayerPrefs.HasKey(LOCALE_PREFS_KEY))
            {
                // Returned as saved, without another support check.
                return PlayerPrefs.GetString(LOCALE_PREFS_KEY);
            }

            var language = AppInfo.Language.PreferredLanguage;
            var locale = AppInfo.Language.PreferredLocale;
            // The combined code has the form "language-locale"; mapping it to a supported entry is
            // left to FindClosestLocaleCode.
            var guessLocaleCode = this.supportedLanguages.FindClosestLocaleCode(string.Format("{0}-{1}", language, locale));
            return guessLocaleCode;
        }

        public ICommand SetLocalePrefsCommand
        {
            get
            {
                // The command instance will be cached as a member variable
                if (this.setLocalePrefsCommand == null)
                {
                    // CanExecute uses the same support check as SetLocale, so a UI control bound
                    // to the command is disabled for unsupported codes.
                    this.setLocalePrefsCommand = new RelayCommand(arg => this.SetLocale((string)arg), arg => this.supportedLanguages.IsLocaleSupported((string)arg));
                }

                return this.setLocalePrefsCommand;
            }
        }

        public string CurrentLocale
        {
            get { return this.currentLocale; }
            private set 
            {
                SetProperty(ref currentLocale, value);
                // useUserOverride false keeps formatting on culture defaults and ignores the
                // device's own settings.
                CurrentCultureInfo = new CultureInfo(CurrentLocale, useUserOverride: false);

                var split = CurrentLocale.Split('-');
                // Language is the part before the first hyphen: "fr-FR" gives "fr".
                currentLanguage = split[0];
            }
        }

        public string CurrentLanguage { get { return currentLanguage; } }

        /// <summary>
        /// Load a LDC dictionary according to the currentLocale
        /// </summary>
        /// <param name="overrideLocalizedStrings">Dictionary of localized strings override </param>
        /// <returns></returns>
        public IPromise InitializeDeferred(Dictionary<string, string> overrideLocalizedStrings = null)
        {
            // Replaces the built-in locale table with static data, so the locale may be chosen
            // again here.
            this.SupportedLanguages = StaticDataProvider.Get<LocaleCodeTable>();
            CurrentLocale = GetLocale();
            var sourceLocale = this.supportedLanguages.SourceLocaleCode;

            return LoadDictionaryDeferred(GetResourceName(sourceLocale))
                .ThenWaitFor(sourceDictionary =>
                {
                    sourceStrings = sourceDictionary;
                    // An override dictionary replaces the locale table outright and skips the load
                    // for the current locale.
                    if (overrideLocalizedStrings != null)
                    {
                        // Source language assumed already loaded.
                        return Promise<Dictionary<string, string>>.FromValue(overrideLocalizedStrings);
                    }

                    // Loading code is designed to take care of resource sharing (ie. no unecessary loads) so
                    // no need to care here that we might be loading the same asset again.
                    if (currentLocale == sourceLocale)
                    {
                        return Promise<Dictionary<string, string>>.FromValue(sourceStrings);
                    }

                    return LoadDictionaryDeferred(GetResourceName(currentLocale));
                })
                .Then(localeDictionary =>
                {
                    localizedStrings = localeDictionary;
                    IsInitialized = true;
                });
        }

        /// <summary>
        /// Translate the source string to a "pseudo" version
        /// (localized charlist added to make every string length different and easy to spot).
        /// Also makes the string a few chars longer so UI developers can test what their text strings
        /// look like when longer.
        /// </summary>
        /// <returns>The pseudo translated string</returns>
        /// <param name="sourceText">Source text.</param>
        private string pseudoTranslate(string sourceText, bool smartSize = true)
        {
            // bail if pseudo translate not enabled
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(LocalizationRipcordID))
            {
                return sourceText;
            }

            // if no charlist defined, we can't pseudotranslate (crashes, no point) 
            if (!charList.ContainsKey(currentLocale))
            {
                return sourceText;
            }

            // init our string
            string pseudoText = string.Empty;
            // length we want to go to is 30% of source text length)
            double newLength = 0.3 * sourceText.Length;
            // length of charlist we are using to pseudotranslate
            int maxCharIndex = charList[currentLocale].Length;
            // the charlist we are using
            string myCharList = charList[currentLocale];

            // So labels with just 1 character don't show up as a space
            // Labels shorter than 10 characters are sometimes too short and look janky after
            // 30% is increased so we'll use the string length as 'newLength'
            // labels longer than 20 characters end up a bit too long so we'll reduce them to 50%
            if (smartSize) {
                // With smartSize, a length of 1 or less adds nothing, 2–9 doubles the text, 10–19
                // adds 50%, and 20 or more adds 30%: 15 chars get 8 extra, since the loop runs
                // while i < 7.5.
                if (sourceText.Length <= 1)
                {
                    newLength = 0;
                }
                else if (sourceText.Length < 10)
                {
                    newLength = sourceText.Length;
                }
                else if (sourceText.Length < 20)
                {
                    newLength = 0.5 * sourceText.Length;
                }
                else
                {
                    newLength = 0.3 * sourceText.Length;
                }
            }

            for (int i = 0; i < newLength; ++i)
            {
                // append all the extra characters to our string
                pseudoText += myCharList[i % maxCharIndex];
            }
            
            // prepend our new characters to our original string
            return pseudoText + sourceText;
        }
  

        /// <summary>
        /// Return the translation for an identifier
        /// </summary>
        /// <param name="key"> string identifier e.g. UI_LOGOUT</param>
        /// <param name="changeOnFallback">whether we change text color in the event that we dont have a matching translation</param>
        /// <returns></returns>
        public string Get(string key, bool changeOnFallback = true)
        {
            string result;
            // A missing key is logged and the key is returned, wrapped in arrows when
            // changeOnFallback is set so it stands out on screen.
            if (!TryGet(key, changeOnFallback, out result))
            {
                Logger.Warn("String identifier {0} not found in {1}", key, currentLocale);

                // Identify non-localized String entry
                if (changeOnFallback)
                {
                    return string.Format("→ {0} ←", key);
                }

                return key;
            }

            return result;
        }

        /// <summary>
        /// Returns translation for string identifier with argument
        /// </summary>
        /// <param name="key">string identifier</param>
        /// <param name="changeOnFallback">whether we change text color in the event that we dont have a matching translation</param>
        /// <param name="args">the place holders of the identifier</param>
        /// <returns></returns>
        public string Get(string key, bool changeOnFallback = true, params object[] args)
        {
            return string.Format(this.Get(key, changeOnFallback), args);
        }

        /// <summary>
        /// Try if string identifier exists in current locale.
        /// </summary>
        /// <param name="key">string identifier e.g. UI_LOGOUT</param>
        /// <param name="pseudoTranslateFallback">whether fall back to source or localized pseudotranslated charlist</param>
        /// <param name="result">string value returned if key exists</param>
        /// <returns></returns>
        public bool TryGet(string key, bool pseudoTranslateFallback, out string result)
        {
            if (!localizedStrings.TryGetValue(key, out result))
            {
                return false;
            }

            string femaleOverride;
            // The "_F" variant is used only when it exists and is not empty; otherwise the base
            // entry stays.
            if (UseFemaleLocalization && localizedStrings.TryGetValue($"{key}_F", out femaleOverride) && femaleOverride != string.Empty)
            {
                result = femaleOverride;
            }

            // Empty translation. Fall back to source
            if (result == string.Empty)
            {
                // If the source table also lacks the key, result becomes null while the method
                // still returns true.
                sourceStrings.TryGetValue(key, out result);

                if (pseudoTranslateFallback)
                {
                    result = pseudoTranslate(result);
                }
            }

            return true;
        }

        public bool TryGet(string key, out string result)
        {
            return TryGet(key, true, out result);
        }

        #region Private API

        /// <summary>
        /// On any load or parse error this logs it and yields an empty dictionary, so the promise
        /// chain never fails here.
        /// </summary>
        private IPromise<Dictionary<string, string>> LoadDictionaryDeferred(string assetName)
        {
           return ResourceUtils.LoadTextFile(assetName)
                .Then(text => LocalizationUtils.ParseLDC(text))
                .Catch(ex => 
                {
                    Logger.Error("{0}", ex);
                    return new Dictionary<string, string>();
                });
        }


        private Dictionary<string, string> LoadPreBootstrapDictionary(string fileName)
        {
            // The extension is removed because Resources.Load takes paths without one.
            var resource = Resources.Load<TextAsset>($"{PreBootstrapResourcesDir}/{Path.GetFileNameWithoutExtension(fileName)}");

            var LSR = resource.text;
            return LocalizationUtils.ParseLDC(LSR);
        }

        #endregion
    }
}
