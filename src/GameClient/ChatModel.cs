/*
 * Keeps the client's chat state: four capped message lists (kingdom plus lower, upper and full
 * allegiance), the text being composed, and one translation flag for kingdom and one for
 * allegiance. Initialize hooks ChatFeed channel listeners. Each incoming ChatEvent becomes a
 * ChatMessage through BuildChatMessage, and TryCombineMessage either merges it into the newest
 * entry from the same sender or the handler appends it and drops the oldest past 100.
 * SendMessageCommand takes Message, sends it to the chat service endpoint chosen by ActiveChannel,
 * records analytics on success or failure, and routes errors to HandleChatErrors. A coroutine
 * refreshes entry timestamps every minute. Resync asks the feed for previous messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ChatServiceClient;
using FeedServiceClient;
using GameClient.Allegiance;
using GameShared;
using GameShared.Error;
using GameShared.Player;
using ServiceClients;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient
{
    /// <summary>
    /// Registered as a service; Current looks it up through ServiceProvider.Current.
    /// </summary>
    [Service]
    public class ChatModel : NotificationObject, IResyncable, IInitializeService
    {
        /// <summary>
        /// PlayerPrefs keys read by GetTranslationSettingsFromPrefs. A stored value replaces the
        /// game-constant default that Initialize applies first.
        /// </summary>
        public static readonly string KingdomChatTranslationPref = "KINGDOM_CHAT_TRANSLATION_ON";
        public static readonly string AllegianceChatTranslationPref = "ALLEGIANCE_CHAT_TRANSLATION_ON";

        /// <summary>
        /// Per-list cap. After each Add in the four receive handlers, a count of 101 removes index
        /// 0, the oldest entry, so a list filled by the handlers holds at most 100.
        /// </summary>
        private const int MaxChatEntries = 100;

        private ChatService chatService;
        private ChatFeed chatFeed;
        private IUnityTaskScheduler unityTaskScheduler;
        private ChatMessage lastChatEntry;
        private string message;
        /// <summary>
        /// Read by CanSendMessage to disable the command while a send is marked as running.
        /// </summary>
        private bool sendingMessage;
        private ICommand sendMessageCommand;

        public ChatModel(ChatService chatService, ChatFeed chatFeed, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
        {
            this.chatService = chatService;
            this.chatFeed = chatFeed;
            this.unityTaskScheduler = unityTaskScheduler;
            this.Log = logManager.GetLogger<ChatModel>();
        }

        private Turbine.Logging.ILogger Log { get; set; }

        public static ChatModel Current
        {
            get { return ServiceProvider.Current.GetService<ChatModel>(); }
        }

        /// <summary>
        /// Chooses where SendMessageDeferred posts the composed text and which channel's incoming
        /// messages set LastChatEntry. Starts on Kingdom.
        /// </summary>
        private ChatFeed.Channel activeChannel = ChatFeed.Channel.Kingdom;
        public ChatFeed.Channel ActiveChannel
        {
            get { return activeChannel; }
            set { SetProperty(ref activeChannel, value, "ActiveChannel"); }
        }

        /// <summary>
        /// Set only by InitializeDeferred: true once the feed has initialized, false after a
        /// failure.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// The newest entries are at the end of the list. TryCombineMessage looks only at the last
        /// one.
        /// </summary>
        private NotifyList<ChatMessage> kingdomChatEntries = new NotifyList<ChatMessage>();
        public NotifyList<ChatMessage> KingdomChatEntries
        {
            get { return kingdomChatEntries; }
            set { SetProperty(ref kingdomChatEntries, value, "KingdomChatEntries"); }
        }

        /// <summary>
        /// Each allegiance list is filled by its own channel listener, trimmed to MaxChatEntries,
        /// and cleared by that channel's reset without touching the others.
        /// </summary>
        private NotifyList<ChatMessage> allegianceChatLowerEntries = new NotifyList<ChatMessage>();
        public NotifyList<ChatMessage> AllegianceChatLowerEntries
        {
            get { return allegianceChatLowerEntries; }
            set { SetProperty(ref allegianceChatLowerEntries, value, "AllegianceChatLowerEntries"); }
        }

        private NotifyList<ChatMessage> allegianceChatUpperEntries = new NotifyList<ChatMessage>();
        public NotifyList<ChatMessage> AllegianceChatUpperEntries
        {
            get { return allegianceChatUpperEntries; }
            set { SetProperty(ref allegianceChatUpperEntries, value, "AllegianceChatUpperEntries"); }
        }

        private NotifyList<ChatMessage> fullAllegianceChatEntries = new NotifyList<ChatMessage>();
        public NotifyList<ChatMessage> FullAllegianceChatEntries
        {
            get { return fullAllegianceChatEntries; }
            set { SetProperty(ref fullAllegianceChatEntries, value, "FullAllegianceChatEntries"); }
        }

        /// <summary>
        /// Both translation flags start true and are overwritten in Initialize, first by the game
        /// constant and then by any stored prefs.
        /// </summary>
        private bool kingdomChatTranslationEnabled = true;
        public bool KingdomChatTranslationEnabled
        {
            get { return kingdomChatTranslationEnabled; }
            set 
            { 
                // Entries already in the list are switched to the new setting, and new entries
                // pick it up in BuildChatMessage. The loop runs after SetProperty on every
                // assignment, even when the value is unchanged.
                SetProperty(ref kingdomChatTranslationEnabled, value, "KingdomChatTranslationEnabled");
                foreach (var c in KingdomChatEntries)
                {
                    c.ChangeShownLanguage(kingdomChatTranslationEnabled);
                }
            }
        }

        private bool allegianceChatTranslationEnabled = true;
        public bool AllegianceChatTranslationEnabled
        {
            get { return allegianceChatTranslationEnabled; }
            set
            { 
                // One flag governs all three allegiance lists. This matches BuildChatMessage,
                // which builds every allegiance entry with isAllegiance set.
                SetProperty(ref allegianceChatTranslationEnabled, value, "AllegianceChatTranslationEnabled");
                foreach (var messages in FullAllegianceChatEntries)
                {
                    messages.ChangeShownLanguage(allegianceChatTranslationEnabled);
                }
                foreach (var messages in AllegianceChatLowerEntries)
                {
                    messages.ChangeShownLanguage(allegianceChatTranslationEnabled);
                }
                foreach (var messages in AllegianceChatUpperEntries)
                {
                    messages.ChangeShownLanguage(allegianceChatTranslationEnabled);
                }
            }
        }

        /// <summary>
        /// The latest entry received on ActiveChannel. It is the freshly built entry even when the
        /// event was merged into the previous list entry. It is null when BuildChatMessage found no
        /// sender metadata.
        /// </summary>
        public ChatMessage LastChatEntry
        {
            get { return lastChatEntry; }
            set { SetProperty(ref lastChatEntry, value, "LastChatEntry"); }
        }

        public string Message
        {
            get { return message; }
            set
            {
                SetProperty(ref message, value, "Message");
                // Re-evaluates CanSendMessage, so the send command turns off when the text becomes
                // empty and back on when text is typed.
                SendMessageCommand.SafeUpdate();
            }
        }

        public bool SendingMessage
        {
            get { return sendingMessage; }
            set { SetProperty(ref sendingMessage, value, "SendingMessage"); }
        }

        public ICommand SendMessageCommand
        {
            get
            {
                // Built once on first access. Both delegates ignore the command argument and work
                // on Message and sendingMessage.
                if (sendMessageCommand == null)
                {
                    sendMessageCommand = new RelayCommand(
                        arg => SendMessage(),
                        arg => CanSendMessage()
                    );
                }
                return sendMessageCommand;
            }
        }

        public ResyncImportanceType ResyncImportance
        {
            get { return ResyncImportanceType.NonCritical; }
        }

        public IPromise Resync(ResyncReason reason)
        {
            // The resync reason is ignored. Every resync asks the feed for previous messages, and
            // the returned promise follows that request.
            return chatFeed.GetPreviousMessagesDeferred();
        }

        /// <summary>
        /// The steps run in this order: the kingdom list is replaced, the listeners are hooked, the
        /// timestamp coroutine starts, and the game-constant default is applied to both flags. Only
        /// then does the prefs coroutine start, so stored prefs override the default.
        /// </summary>
        public void Initialize()
        {
            //Clear First
            kingdomChatEntries = new NotifyList<ChatMessage>();
            //Hook Events
            ChatFeed.Current.ChannelReset += Current_ChannelReset;
            // One listener per channel, each writing only to its own list. All four take the same
            // ChatEvent payload.
            ChatFeed.Current.TryAddListener<ChatEvent>(ChatFeed.Channel.Kingdom, ChatFeed_KingdomChatMessageReceived);
            ChatFeed.Current.TryAddListener<ChatEvent>(ChatFeed.Channel.LowerAllegiance, ChatFeed_LowerAllegianceChatMessageReceived);
            ChatFeed.Current.TryAddListener<ChatEvent>(ChatFeed.Channel.UpperAllegiance, ChatFeed_UpperAllegianceChatMessageReceived);
            ChatFeed.Current.TryAddListener<ChatEvent>(ChatFeed.Channel.FullAllegiance, ChatFeed_FullAllegianceChatMessageReceived);
            //Start the Coroutine to update timestamps
            unityTaskScheduler.StartCoroutine(UpdateChatTimestamps);
            // bool.Parse accepts only a boolean literal such as "true" or "False". Any other
            // string in the constant throws here, and the rest of Initialize does not run.
            var didEnable = bool.Parse(StaticDataProvider.Get <GameConstantTable>().Get((long)ReservedDataID.GameConstantTranslationDefaultOn).StringValue);
            KingdomChatTranslationEnabled = didEnable;
            AllegianceChatTranslationEnabled = didEnable;
            UnityTaskScheduler.StartCoroutine(GetTranslationSettingsFromPrefs);
        }

        public IPromise InitializeDeferred()
        {
            // Initialized becomes true only after the feed's own initialization succeeds. On
            // failure it is set false and the exception is logged.
            return ChatFeed.Current.InitializeDeferred()
                .Then(() => { Initialized = true; })
                .Catch(ex =>
                {
                    Initialized = false;
                    Log.Error("Failed to initialized chat feeds: {0}", ex);
                });
        }

        private void Current_ChannelReset(object sender, ChatFeed.ChannelResetEventArgs e)
        {
            Log.Debug("Current_ChannelReset {0}", e.Channel);

            // Only the list matching the reset channel is emptied; the other lists keep their
            // entries. An unknown channel is logged and otherwise ignored.
            switch (e.Channel)
            {
                case ChatFeed.Channel.Kingdom:
                    KingdomChatEntries.Clear();
                    break;
                case ChatFeed.Channel.LowerAllegiance:
                    AllegianceChatLowerEntries.Clear();
                    break;
                case ChatFeed.Channel.UpperAllegiance:
                    AllegianceChatUpperEntries.Clear();
                    break;
                case ChatFeed.Channel.FullAllegiance:
                    FullAllegianceChatEntries.Clear();
                    break;
                default:
                    Log.Error("Received channel reset for invalid chat channel");
                    break;
            }
        }

        /// <summary>
        /// An endless coroutine: every 60 seconds it calls PokeTimestamp on each entry of all four
        /// lists. It has no exit, so it runs until its scheduler stops it.
        /// </summary>
        public IEnumerator UpdateChatTimestamps()
        {
            while (true)
            {
                yield return new UnityEngine.WaitForSeconds(60f);
                foreach (var entry in KingdomChatEntries)
                {
                    entry.PokeTimestamp();
                }
                foreach (var entry in AllegianceChatLowerEntries)
                {
                    entry.PokeTimestamp();
                }
                foreach (var entry in AllegianceChatUpperEntries)
                {
                    entry.PokeTimestamp();
                }
                foreach (var entry in FullAllegianceChatEntries)
                {
                    entry.PokeTimestamp();
                }
            }
        }
        
        /// <summary>
        /// Finishes in one step with yield break and is an IEnumerator only so it can be started as
        /// a coroutine. Each flag changes only when its key is stored, so a missing key leaves the
        /// game-constant default in place.
        /// </summary>
        public IEnumerator GetTranslationSettingsFromPrefs()
        {
            if (PlayerPrefs.HasKey(KingdomChatTranslationPref))
            {
                KingdomChatTranslationEnabled = PlayerPrefsExtensions.GetBool(KingdomChatTranslationPref, false);
            }
            if (PlayerPrefs.HasKey(AllegianceChatTranslationPref))
            {
                AllegianceChatTranslationEnabled = PlayerPrefsExtensions.GetBool(AllegianceChatTranslationPref, false);
            }

            yield break;
        }

        /// <summary>
        /// Merges an event into the newest entry instead of adding a new one. All three tests must
        /// pass: the same sender, less than 10 minutes after the last entry's TimeStamp, and the
        /// same language. Example: with the last entry stamped at t, an event at t+9.5 min merges,
        /// while one at t+10 min gets its own entry. An earlier Created gives a negative gap and
        /// also merges. An empty list, or any exception, returns false, so the caller adds a new
        /// entry.
        /// </summary>
        private bool TryCombineMessage(NotifyList<ChatMessage> messages, ChatEvent data)
        {
            if (messages.Count <= 0)
            {
                return false;
            }
            try
            {
                ChatMessage last = messages[messages.Count - 1];
                if (last.Sender.Equals(data.Sender))
                {
                    if ((data.Created - last.TimeStamp).TotalMinutes < 10 && last.SourceLanguage == data.Language)
                    {
                        last.AppenedMessage(data);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void ChatFeed_KingdomChatMessageReceived(object sender, ChatEvent data)
        {
            var chatEntry = BuildChatMessage(data);

            if (this.ActiveChannel == ChatFeed.Channel.Kingdom)
            {
                LastChatEntry = chatEntry;
            }

            // Merging is tried before the null check, so an event from a sender without metadata
            // can still be appended to the previous entry. Otherwise a null entry is dropped here.
            if (TryCombineMessage(KingdomChatEntries, data) || chatEntry == null)
            {
                return;
            }
            // Append, then trim: at 101 entries the oldest, at index 0, is removed, leaving 100.
            KingdomChatEntries.Add(chatEntry);
            if (KingdomChatEntries.Count > MaxChatEntries)
            {
                KingdomChatEntries.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same flow as the kingdom handler, but the entry is built as an allegiance message. It
        /// therefore follows AllegianceChatTranslationEnabled and always uses the sender's player
        /// banner.
        /// </summary>
        public void ChatFeed_LowerAllegianceChatMessageReceived(object sender, ChatEvent data)
        {
            var chatEntry = BuildChatMessage(data, true);

            if (this.ActiveChannel == ChatFeed.Channel.LowerAllegiance)
            {
                LastChatEntry = chatEntry;
            }

            if (TryCombineMessage(AllegianceChatLowerEntries, data) || chatEntry == null)
            {
                return;
            }
            AllegianceChatLowerEntries.Add(chatEntry);
            if (AllegianceChatLowerEntries.Count > MaxChatEntries)
            {
                AllegianceChatLowerEntries.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same flow for the upper allegiance channel and its list.
        /// </summary>
        public void ChatFeed_UpperAllegianceChatMessageReceived(object sender, ChatEvent data)
        {
            var chatEntry = BuildChatMessage(data, true);

            if (this.ActiveChannel == ChatFeed.Channel.UpperAllegiance)
            {
                LastChatEntry = chatEntry;
            }

            if (TryCombineMessage(AllegianceChatUpperEntries, data) || chatEntry == null)
            {
                return;
            }
            AllegianceChatUpperEntries.Add(chatEntry);
            if (AllegianceChatUpperEntries.Count > MaxChatEntries)
            {
                AllegianceChatUpperEntries.RemoveAt(0);
            }
        }

        /// <summary>
        /// Same flow for the full allegiance channel and its list.
        /// </summary>
        public void ChatFeed_FullAllegianceChatMessageReceived(object sender, ChatEvent data)
        {
            var chatEntry = BuildChatMessage(data, true);

            if (this.ActiveChannel == ChatFeed.Channel.FullAllegiance)
            {
                LastChatEntry = chatEntry;
            }

            if (TryCombineMessage(FullAllegianceChatEntries, data) || chatEntry == null)
            {
                return;
            }
            FullAllegianceChatEntries.Add(chatEntry);
            if (FullAllegianceChatEntries.Count > MaxChatEntries)
            {
                FullAllegianceChatEntries.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns a new entry carrying the event's language, translations, sender, creation time
        /// and the sender's metadata. The shown language and the banner are chosen by isAllegiance.
        /// The PlayerMetadata created first is replaced by the out value of TryGetValue.
        /// </summary>
        ChatMessage BuildChatMessage(ChatEvent data, bool isAllegiance = false)
        {
            PlayerMetadata metadata = new PlayerMetadata();

            // Only senders listed in the event metadata produce an entry. Any other message is
            // logged and this returns null, which callers do not add to the list.
            if (data.Metadata != null && data.Metadata.Owners.TryGetValue(data.Sender, out metadata))
            {
                var chatEntry = new ChatMessage
                {
                    IsAllegiance = isAllegiance,
                    SourceLanguage = data.Language,
                    Translations = data.TranslatedMessages,
                    Sender = data.Sender,
                    TimeStamp = data.Created,
                    Metadata = metadata
                };
                // The translation setting is taken from the scope's flag at build time. Later flag
                // changes reach this entry through the flag setters.
                if (isAllegiance)
                {
                    chatEntry.ChangeShownLanguage(AllegianceChatTranslationEnabled);
                }
                else
                {
                    chatEntry.ChangeShownLanguage(KingdomChatTranslationEnabled);
                }

                if (isAllegiance || !metadata.Allegiance.LeaderID.HasValue)
                {
                    // if the message is an AllegianceChat, don't worry about the player's leader, just use the banner
                    // Or if the player is not part of an allegiance. This should be the true case for allegiance, but just in case, we use it.
                    chatEntry.Banner = new BannerDesc(metadata.Player.banner);
                }
                else
                {
                    // else this is kingdom chat, check whether the player is leader of their current allegiance and use the allegiance's banner if they are.
                    chatEntry.Banner = new BannerDesc(metadata.Allegiance.Banner);
                }
                
                return chatEntry;
            }
            else
            {
                // The logged text is the translation stored under the event's own language.
                Log.Error("Message received without metadata from sender {0} - {1}", data.Sender, data.TranslatedMessages[data.Language]);
                return null;
            }
        }

        /// <summary>
        /// Takes the text and clears Message before posting, so the input empties at once and
        /// CanSendMessage turns false. The send promise is not awaited here: SendingMessage returns
        /// to false and the command is refreshed as soon as the request has started. A failure is
        /// logged through the attached Catch.
        /// </summary>
        void SendMessage()
        {
            SendingMessage = true;

            string msg = this.Message;
            this.Message = string.Empty;

            IPromise sendChat = SendMessageDeferred(msg);

            sendChat.Catch(ex =>
            {
                Log.Error("Failed to send chat message: {0}", ex.Message);
            });

            SendingMessage = false;
            SendMessageCommand.SafeUpdate();
        }

        bool CanSendMessage()
        {
            // Only null or empty text, or a send marked as running, disables the command.
            // Whitespace-only text passes.
            if (sendingMessage || string.IsNullOrEmpty(message))
            {
                return false;
            }

            return true;
        }

        IPromise SendMessageDeferred(string msg)
        {
            // Upper allegiance posts to the liege of the player's allegiance. Lower allegiance
            // posts with the player's own ID as the target. Full allegiance posts without a
            // target. Any other channel yields a failed promise instead of throwing.
            switch (ActiveChannel)
            {
                case ChatFeed.Channel.Kingdom:
                    return SendKingdomChatDeferred(msg);
                case ChatFeed.Channel.UpperAllegiance:
                    return SendLiegeChatDeferred(AllegianceModel.Current.MyAllegiance.LiegeID, msg, this.ActiveChannel);
                case ChatFeed.Channel.LowerAllegiance:
                    return SendLiegeChatDeferred(PlayerModel.Current.MyPlayer.PlayerId, msg, this.ActiveChannel);
                case ChatFeed.Channel.FullAllegiance:
                    return SendAllegianceChatDeferred(msg, this.ActiveChannel);
                default:
                    return Promise.FromException(new Exception("Attempted to send a chat message on a channel not configured in SendMessageDeferred"));
            }
        }

        IPromise SendKingdomChatDeferred(string msg)
        {
            // On success, the analytics event is raised on the Unity scheduler with an empty error
            // code. On failure, it is raised with the HTTP problem's error code only for an
            // HttpProblemException, and then HandleChatErrors shows and logs the error.
            return chatService.PostKingdomChatMessageDeferred(msg)
                .Then(unityTaskScheduler, () => AnalyticEventUtils.KingdomChat(msg, string.Empty))
                .Catch(exception =>
                {
                    var httpProblemException = exception as Turbine.WebUtils.HttpProblemException;
                    if (httpProblemException != null)
                    {
                        AnalyticEventUtils.KingdomChat(msg, httpProblemException.HttpProblem.ErrorCode);
                    }
                    HandleChatErrors(exception);
                });
        }

        /// <summary>
        /// target is the Guid passed by SendMessageDeferred: the liege ID for upper allegiance and
        /// the player's own ID for lower. channel is only forwarded to analytics.
        /// </summary>
        IPromise SendLiegeChatDeferred(System.Guid target, string msg, ChatFeed.Channel channel)
        {
            return chatService.PostLiegeChatMessageDeferred(target, msg)
                .Then(unityTaskScheduler, () => AnalyticEventUtils.AllegianceChat(msg, string.Empty, channel))
                .Catch(exception =>
                {
                    var httpProblemException = exception as Turbine.WebUtils.HttpProblemException;
                    if (httpProblemException != null)
                    {
                        AnalyticEventUtils.AllegianceChat(msg, httpProblemException.HttpProblem.ErrorCode, channel);
                    }
                    HandleChatErrors(exception);
                });
        }

        /// <summary>
        /// Same success and failure handling as the liege variant, but posts to the whole
        /// allegiance.
        /// </summary>
        IPromise SendAllegianceChatDeferred(string msg, ChatFeed.Channel channel)
        {
            return chatService.PostAllegianceChatMessageDeferred(msg)
                .Then(unityTaskScheduler, () => AnalyticEventUtils.AllegianceChat(msg, string.Empty, channel))
                .Catch(exception =>
                {
                    var httpProblemException = exception as Turbine.WebUtils.HttpProblemException;
                    if (httpProblemException != null)
                    {
                        AnalyticEventUtils.AllegianceChat(msg, httpProblemException.HttpProblem.ErrorCode, channel);
                    }
                    HandleChatErrors(exception);
                });
        }

        /// <summary>
        /// A GameException&lt;CommonError&gt; handles itself; any other exception opens the generic
        /// unknown-error dialog. In both cases the exception is logged.
        /// </summary>
        void HandleChatErrors(Exception exception)
        {
            var gameException = exception as GameException<CommonError>;
            if (gameException != null)
            {
                gameException.Handle();
            }
            else
            {
                DialogUtils.UnkownErrorDialog();
            }
            Log.Error("{0}", exception);
        }

        /// <summary>
        /// Empties the existing list objects in place instead of replacing them, so anything
        /// holding these lists sees the removals.
        /// </summary>
        public void ClearChatEntries()
        {
            kingdomChatEntries.Clear();
            AllegianceChatUpperEntries.Clear();
            AllegianceChatLowerEntries.Clear();
            FullAllegianceChatEntries.Clear();
        }
    }
}
