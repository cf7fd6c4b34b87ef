/*
 * Holds one chat message as a set of translations keyed by language code, and decides which
 * translation to show. Setting Translations picks the preferred language from the player's current
 * language and falls back to SourceLanguage, so SourceLanguage must be set first. Message stays
 * unset until ChangeShownLanguage, the toggle command or AppenedMessage calls
 * UpdateShownTranslation. The displayingSource flag records which side is shown, so toggling and
 * appended text keep the same view, and Metadata fills in the sender's name, allegiance tag,
 * avatar and title.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Player;
using Turbine.ComponentModel;
using ServiceClients;
using Turbine.Bindings;
using System.Globalization;

namespace GameClient
{
    public class ChatMessage : NotificationObject
    {
        /// <summary>
        /// Avatar used when the sender's metadata has no skin.
        /// </summary>
        private const string DefaultAvatar = "icon_avatar_seasoned_male.png";

        private string preferredLanguage;
        /// <summary>
        /// True when Message holds the source text; decides which way ToggleTranslation and
        /// AppenedMessage go.
        /// </summary>
        private bool displayingSource;
        private string translatedFromString;
        private string message;
        private Dictionary<string, string> translations;

        private RelayCommand showTitleInfoCommand;

        public ChatMessage()
        {
        }

        public string Name { get; set; }

        public string SourceLanguage { get; set; }

        /// <summary>
        /// True when showing a translation would add nothing: the same language, an unknown source,
        /// or identical text (for example, source fr and preferred en holding the same string).
        /// Both languages must be keys in Translations, or the dictionary lookup throws.
        /// </summary>
        public bool TranslationUIDisabled
        {
            get { return preferredLanguage == SourceLanguage || SourceLanguage == "unknown" || Translations[preferredLanguage] == Translations[SourceLanguage]; }
        }

        public string TranslatedFromString
        {
            get { return this.translatedFromString; }
            private set { this.SetProperty<string>(ref this.translatedFromString, value, "TranslatedFromString"); }
        }

        public string Message
        {
            get { return this.message; }
            private set { this.SetProperty<string>(ref this.message, value, "Message"); }
        }

        public Dictionary<string, string> Translations
        {
            get { return this.translations; }
            // Replacing the dictionary recomputes preferredLanguage but does not refresh Message;
            // call ChangeShownLanguage afterwards to show it.
            set
            {
                this.translations = value;
                this.preferredLanguage = this.ChooseDisplayLanguage();
            }
        }

        public BannerDesc Banner { get; set; }

        public string Allegiance { get; set; }

        public DateTime TimeStamp { get; set; }

        public Guid Sender { get; set; }

        public bool IsAllegiance { get; set; }

        public TitleMetadata Title { get; private set; }

        public string TitleFriendlyName { get; private set; }

        public string Skin { get; set; }

        public ICommand ShowTitleInfoCommand
        {
            // Created on first access and reused, so bindings always get the same command
            // instance.
            get
            {
                if (this.showTitleInfoCommand == null)
                {
                    this.showTitleInfoCommand = new RelayCommand((arg) =>
                    {
                        this.ShowTitleInfo();
                    });
                }
                return this.showTitleInfoCommand;
            }
        }

        private void ShowTitleInfo()
        {
            PanelOptions opt = new PanelOptions();
            opt.panelType = PanelType.TitleInfoDialog;
            // Requires Title to have been set by Metadata, which only happens when the sender
            // holds a seat title.
            opt.DataContext = new SeatOfPowerDetailTitleManager(this.Title.DID);
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(opt);
        }

        private RelayCommand toggleTranslationCommand;
        public ICommand ToggleTranslationCommand
        {
            get
            {
                if (this.toggleTranslationCommand == null)
                {
                    this.toggleTranslationCommand = new RelayCommand((arg) =>
                    {
                        this.ToggleTranslation();
                    });
                }
                return this.toggleTranslationCommand;
            }
        }

        private void ToggleTranslation()
        {
            // Going back to the translation recomputes the preferred language, so a language
            // change made since the message arrived is picked up on the next toggle.
            if (!this.displayingSource)
            {
                this.UpdateShownTranslation(this.SourceLanguage);
            }
            else
            {
                this.preferredLanguage = this.ChooseDisplayLanguage();
                this.UpdateShownTranslation(this.preferredLanguage);
            }
        }

        public PlayerMetadata Metadata
        {
            set
            {
                this.Name = value.Player.Name;
                this.Allegiance = value.Allegiance.Tag;
                this.Skin = value.Player.Skin == null ? DefaultAvatar : value.Player.Skin;
                // Without a valid title DID, Title and TitleFriendlyName keep their previous
                // values.
                if (value.Seat.TitleDID != DataID.Invalid)
                {
                    TitleMetadataTable titles = StaticDataProvider.Get<TitleMetadataTable>();
                    this.Title = titles.Get((long)value.Seat.TitleDID);                    
                    // The friendly name is the localized female or male title name, chosen by the
                    // avatar description.
                    this.TitleFriendlyName = value.Player.AvatarDescription.UsesFemaleTitles ?
                                             LocalizationService.Current.Get(this.Title.FriendlyFemaleName, true) :
                                             LocalizationService.Current.Get(this.Title.FriendlyMaleName, true);
                }
            }
        }

        public void ChangeShownLanguage(bool showTranslation)
        {
            if (showTranslation)
            {
                this.UpdateShownTranslation(this.preferredLanguage);
            }
            else
            {
                this.UpdateShownTranslation(this.SourceLanguage);
            }
        }

        private void UpdateShownTranslation(string language)
        {
            // When translation is disabled, source text is shown with no label, whatever language
            // was asked for.
            if (TranslationUIDisabled)
            {
                this.TranslatedFromString = string.Empty;
                this.Message = this.Translations[this.SourceLanguage];
                this.displayingSource = true;
                return;
            }

            // A missing language also falls back to source text, but leaves TranslatedFromString
            // as it was.
            if (!this.Translations.ContainsKey(language))
            {
                this.Message = this.Translations[this.SourceLanguage];
                this.displayingSource = true;
                return;
            }

            this.Message = this.Translations[language];
            // Asking for the source language labels it as original text and counts as showing
            // source.
            if (language == this.SourceLanguage)
            {
                this.TranslatedFromString = LocalizationService.Current.Get("CHAT_ORIGINAL_TEXT", true);
                this.displayingSource = true;
            }
            else
            {
                this.TranslatedFromString = this.GetTranslatedFromText();
                this.displayingSource = false;
            }
        }

        private string GetTranslatedFromText()
        {
            string language = string.Empty;
            string sourceLanguage = this.SourceLanguage;
            try
            {
                // Plain zh is mapped to zh-Hans before the culture lookup. Any lookup or format
                // failure falls to the catch, which returns the unknown-locale text.
                if (this.SourceLanguage == "zh")
                {
                    sourceLanguage = "zh-Hans";
                }
                sourceLanguage = CultureInfo.GetCultureInfo(sourceLanguage).DisplayName;
                language = string.Format(LocalizationService.Current.Get("CHAT_TRANSLATED_FROM", true), sourceLanguage);
            }
            catch 
            {
                language = LocalizationService.Current.Get("CHAT_MESSAGE_UNKOWN_LOCALE", true);
            }
            return language;
        }

        /// <summary>
        /// Checks if we can show a translation in the player's prefered language.  
        /// </summary>
        private string ChooseDisplayLanguage()
        {
            // Grab the player's current language.
            var language = LocalizationService.Current.CurrentLanguage;
            // Returns the current language only when a translation exists for it; otherwise it
            // returns SourceLanguage.
            if (this.Translations.ContainsKey(language))
            {
                return language;
            }
            return this.SourceLanguage;
        }

        /// <summary>
        /// Some of our bindings don't get updated correctly without a little/major poke.
        /// </summary>
        public void PokeTimestamp()
        {
            this.RaisePropertyChanged("TimeStamp");
        }

        public void AppenedMessage(ChatEvent chatEvent)
        {
            //Append the new translations to the list
            foreach (string language in chatEvent.TranslatedMessages.Keys)
            {
                // Only languages the message already has are extended. For example, en "Hi" plus
                // an event with en "there" gives "Hi\nthere", while a language that is new in the
                // event is dropped.
                if (this.translations.ContainsKey(language))
                {
                    this.translations[language] = this.Translations[language] + "\n" + chatEvent.TranslatedMessages[language];
                }
            }

            //Update the display
            if (this.displayingSource)
            {
                // Re-renders in the same mode, so appended text appears without switching view.
                this.UpdateShownTranslation(this.SourceLanguage);
            }
            else
            {
                this.UpdateShownTranslation(this.preferredLanguage);
            }

        }

    }
}
