/*
 * Client for the "game-player-info" REST service. Each public call first gets a session token from
 * the account service, then sends a PUT or GET under v1/player/{id}/ and passes the token's raw
 * string with the request. The setters always use the token's own PlayerId and send their failures
 * through CatchCommonErrorsDefault. The two info reads catch every exception, log it and resolve
 * to an empty GamePlayerInfoResponse. The request classes below are the JSON bodies, with opt-in
 * snake_case names, and most of them stamp a new transaction GUID when built.
 */
using System;
using System.Collections.Generic;
using Turbine;
using static Turbine.Guard;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using Newtonsoft.Json;
using ServiceClients;
using GameShared;
using ErrorHandler = GameShared.ErrorHandler;

namespace GamePlayerInfoServiceClient
{
    public class GamePlayerInfoService
    {
        /// <summary>
        /// Passed as the first argument to every RestClient call to pick which service the request
        /// goes to.
        /// </summary>
        public const string ServiceId = "game-player-info";
            
        protected ILogger Log {get; private set; }
        protected IAccountService AccountService {get; private set; }
        protected IRestClient RestClient {get; private set; }
        
        public GamePlayerInfoService(
            ILogManager logManager,
            IAccountService accountService,
            IRestClient restClient
        )
        {
            Log = logManager.GetLogger<GamePlayerInfoService>();

            AccountService = accountService;
            RestClient = restClient;
        }

        /// <summary>
        /// The only place that fetches the token; each public call chains its request onto this
        /// promise, so no request goes out until a token is ready.
        /// </summary>
        protected IPromise<ISessionToken> GetSessionTokenDeferred()
        {
            return AccountService.GetSessionTokenDeferred ();
        }

        /// <summary>
        /// PUTs a SetNameRequest to v1/player/{own id}/name and reads the reply as an
        /// InventoryResponse; useToken and useGold are passed on as flags for the server.
        /// </summary>
        public IPromise<InventoryResponse> SetNameDeferred(string name, bool useToken, bool useGold)
        {
            return GetSessionTokenDeferred()
            .ThenWaitFor (sessionToken => {
                // Rejects a null token here, before sessionToken.PlayerId or RawToken are read
                // below.
                Argument.IsNotNull (sessionToken, "sessionToken");

                SetNameRequest content = new SetNameRequest(name, useToken, useGold);
                return RestClient.PutDeferred<InventoryResponse> (ServiceId, string.Format("v1/player/{0}/name", sessionToken.PlayerId), content, null, sessionToken.RawToken);
            }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// Same endpoint as SetBannerDeferredDEPRECATED, but its body also carries use_gold and a
        /// transaction id, and the reply is read as an InventoryResponse.
        /// </summary>
        public IPromise<InventoryResponse> SetBannerDeferred(BannerDesc desc, bool useGold)
        {
            return GetSessionTokenDeferred()
            .ThenWaitFor (sessionToken => {
                Argument.IsNotNull (sessionToken, "sessionToken");

                SetBannerRequest content = new SetBannerRequest(desc, useGold);
                return RestClient.PutDeferred<InventoryResponse> (ServiceId, string.Format("v1/player/{0}/banner", sessionToken.PlayerId), content, null, sessionToken.RawToken);
            }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// The avatar's DataID goes out as an Int64 number in SetAvatarRequest.
        /// </summary>
        public IPromise<InventoryResponse> SetAvatarDeferred(DataID avatar, bool useGold)
        {
            return GetSessionTokenDeferred()
            .ThenWaitFor (sessionToken => {
                Argument.IsNotNull (sessionToken, "sessionToken");

                SetAvatarRequest content = new SetAvatarRequest(avatar, useGold);
                return RestClient.PutDeferred<InventoryResponse> (ServiceId, string.Format("v1/player/{0}/avatar", sessionToken.PlayerId), content, null, sessionToken.RawToken);
            }).CatchCommonErrorsDefault();
        }

				/// <summary>
				/// Sends the tag to v1/player/{own id}/tag with the same token and gold flags as
				/// the name change.
				/// </summary>
				public IPromise<InventoryResponse> SetAllegianceTagDeferred(string tag, bool useToken, bool useGold)
				{
					return GetSessionTokenDeferred()
					.ThenWaitFor (sessionToken => {
						Argument.IsNotNull (sessionToken, "sessionToken");

						SetAllegianceTagRequest content = new SetAllegianceTagRequest(tag, useToken, useGold);
						return RestClient.PutDeferred<InventoryResponse> (ServiceId, string.Format("v1/player/{0}/tag", sessionToken.PlayerId), content, null, sessionToken.RawToken);
					}).CatchCommonErrorsDefault();
				}

				/// <summary>
				/// Uses the untyped PutDeferred, so callers get the raw IRestResponse and must read
				/// any body themselves.
				/// </summary>
				public IPromise<IRestResponse> SetLanguageDeferred(string locale)
				{
					return GetSessionTokenDeferred()
					.ThenWaitFor (sessionToken => {
						Argument.IsNotNull (sessionToken, "sessionToken");

						SetLanguageRequest content = new SetLanguageRequest(locale);
						return RestClient.PutDeferred(ServiceId, string.Format("v1/player/{0}/language", sessionToken.PlayerId), content, null, sessionToken.RawToken);
					}).CatchCommonErrorsDefault();
				}

        /// <summary>
        /// Body has only the five banner fields, with no use_gold or transaction id, and callers
        /// get the raw response.
        /// </summary>
        public IPromise<IRestResponse> SetBannerDeferredDEPRECATED(BannerDesc desc)
        {
            return GetSessionTokenDeferred()
                .ThenWaitFor (sessionToken => {
                    Argument.IsNotNull (sessionToken, "sessionToken");

                    SetBannerRequestDeprecated content = new SetBannerRequestDeprecated(desc);
                    return RestClient.PutDeferred(ServiceId, string.Format("v1/player/{0}/banner", sessionToken.PlayerId), content, null, sessionToken.RawToken);
                }).CatchCommonErrorsDefault();
        }

        /// <summary>
        /// The player in the path comes from the argument, but the token still belongs to the
        /// caller, so one player's token can look up another player.
        /// </summary>
        public IPromise<GamePlayerInfoResponse> GetPlayerInfoDeferred(Guid playerID)
        {
            return GetSessionTokenDeferred()
                .ThenWaitFor (sessionToken => {
                    Argument.IsNotNull (sessionToken, "sessionToken");

                    return RestClient.GetDeferred<GamePlayerInfoResponse>(ServiceId, string.Format("v1/player/{0}/info", playerID), null, sessionToken.RawToken);
                }).Catch( (Exception exc) => {
                    ErrorHandler.GameServerError(Log, exc, "request player info");
                    return new GamePlayerInfoResponse();
                });
        }

        /// <summary>
        /// Same as GetPlayerInfoDeferred, but the path uses the token's own PlayerId.
        /// </summary>
        public IPromise<GamePlayerInfoResponse> GetMyPlayerInfoDeferred()
        {
            return GetSessionTokenDeferred ()
                .ThenWaitFor (sessionToken => {
                    Argument.IsNotNull (sessionToken, "sessionToken");

                    return RestClient.GetDeferred<GamePlayerInfoResponse>(ServiceId, string.Format("v1/player/{0}/info", sessionToken.PlayerId), null, sessionToken.RawToken);
                }).Catch( (Exception exc) => {
                    ErrorHandler.GameServerError(Log, exc, "request player info");
                    return new GamePlayerInfoResponse();
                });
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SetAllegianceTagRequest
    {
			[JsonProperty("allegiance_tag")]
			public string AllegianceTag { get; set; }

			[JsonProperty("use_token")]
			public bool UseToken { get; set; }

			[JsonProperty("use_gold")]
			public bool UseGold      { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

          public SetAllegianceTagRequest(string tag, bool useToken, bool useGold)
          {
            AllegianceTag= tag;
            UseToken     = useToken;
            UseGold      = useGold;
            // Each new instance gets a new GUID, and the protected setter stops outside code from
            // changing it, so sending the same instance again repeats its id.
            TransactionID = Guid.NewGuid();
          }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SetAvatarRequest
    {
        [JsonProperty("avatar")]
        public Int64 Avatar { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        [JsonProperty("use_gold")]
        public bool UseGold      { get; set; }

        public SetAvatarRequest(DataID avatar, bool useGold)
        {
            // Casts avatar.ID to Int64 for the "avatar" field.
            Avatar  = (Int64)avatar.ID;
            UseGold = useGold;
            TransactionID = Guid.NewGuid();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SetBannerRequest
    {
        [JsonProperty("background")]
        public Int64 Background { get; set; }

        [JsonProperty("sigil")]
        public Int64 Sigil { get; set; }

        [JsonProperty("color_primary")]
        public Int64 ColorPrimary { get; set; }

        [JsonProperty("color_secondary")]
        public Int64 ColorSecondary { get; set; }

        [JsonProperty("color_sigil")]
        public Int64 ColorSigil { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

        [JsonProperty("use_gold")]
        public bool UseGold { get; set; }

        public SetBannerRequest(BannerDesc desc, bool useGold)
        {
            Background = (Int64)desc.Background;
            Sigil = (Int64)desc.Sigil;
            ColorPrimary = (Int64)desc.ColorPrimary;
            ColorSecondary = (Int64)desc.ColorSecondary;
            ColorSigil = (Int64)desc.ColorSigil;
            UseGold      = useGold;
            TransactionID = Guid.NewGuid();
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class SetBannerRequestDeprecated
    {
        [JsonProperty("background")]
        public Int64 Background { get; set; }


        [JsonProperty("sigil")]
        public Int64 Sigil { get; set; }


        [JsonProperty("color_primary")]
        public Int64 ColorPrimary { get; set; }


        [JsonProperty("color_secondary")]
        public Int64 ColorSecondary { get; set; }


        [JsonProperty("color_sigil")]
        public Int64 ColorSigil { get; set; }


        public SetBannerRequestDeprecated(BannerDesc desc)
        {
            Background = (Int64)desc.Background;
            Sigil = (Int64)desc.Sigil;
            ColorPrimary = (Int64)desc.ColorPrimary;
            ColorSecondary = (Int64)desc.ColorSecondary;
            ColorSigil = (Int64)desc.ColorSigil;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SetLanguageRequest
    {
			[JsonProperty("lang")]
			public string Language { get;set; }

			public SetLanguageRequest(string language)
			{
				Language = language;
			}
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class SetNameRequest
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("use_token")]
        public bool UseToken { get; set; }

        [JsonProperty("use_gold")]
        public bool UseGold      { get; set; }

        [JsonProperty("transaction_id")]
        public Guid TransactionID { get; protected set; }

          public SetNameRequest(string name, bool useToken, bool useGold)
          {
            Name         = name;
            UseToken     = useToken;
            UseGold      = useGold;
            TransactionID = Guid.NewGuid();
          }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class XPInfo : NotificationObject
    {
        int    _level;
        long   _xp;
        long   _xp_to_level;

        [JsonProperty]
        public int level
        {
            get{ return _level; }
            set{ SetProperty(ref _level, value); }
        }

        [JsonProperty]
        public long xp
        {
            get{ return _xp; }
            set{ SetProperty(ref _xp, value); }
        }

        [JsonProperty]
        public long xp_to_level
        {
            get{ return _xp_to_level; }
            set{ SetProperty(ref _xp_to_level, value); }
        }


    }

    [JsonObject(MemberSerialization.OptIn)]
    public class GamePlayerInfoResponse : NotificationObject
    {

        string _name;
        /// <summary>
        /// Keyed by a long taken from the JSON object's property names, with one XPInfo per key.
        /// </summary>
        Dictionary<long,XPInfo> _levels;

        string              _pending_name;
        int                 _rename_tokens;
        string              _banner;
        string              _avatar;
        string              _portrait;
        string              _lang;
        double              _power;
        protected NotifyList<InventoryItem> equippedItems;
        string allegianceTag;

        [JsonProperty]
        public string name
        {
            get{ return _name; }
            set{ SetProperty(ref _name, value); }
        }

        [JsonProperty]
        public Dictionary<long,XPInfo> levels
        {
            get{ return _levels; }
            set{ SetProperty(ref _levels, value); }
        }

        [JsonProperty]
        public string  pending_name
        {
            get{ return _pending_name; }
            set{ SetProperty(ref _pending_name, value); }
        }
        

        [JsonProperty]
        public int rename_tokens
        {
            get{ return _rename_tokens; }
            set{ SetProperty(ref _rename_tokens, value); }
        }
        
        [JsonProperty]
        public string banner
        {
            get { return _banner; }

            set { SetProperty(ref _banner, value); }
        }

        [JsonProperty]
        public string avatar
        {
            get { return _avatar; }

            set { SetProperty(ref _avatar, value); }
        }

        [JsonProperty]
        public string portrait
        {
            get { return _portrait; }

            set { SetProperty(ref _portrait, value); }
        }

        [JsonProperty]
        public string lang
        {
            get { return _lang; }
            set { SetProperty(ref _lang, value); }
        }

        [JsonProperty]
        public double power
        {
            get { return _power; }

            set { SetProperty(ref _power, value); }
        }

        /// <summary>
        /// Filled from the JSON key "paperdoll_bag"; the property is virtual, so subclasses can
        /// replace it.
        /// </summary>
        [JsonProperty("paperdoll_bag")]
        public virtual NotifyList<InventoryItem> EquippedItems
        {
            get { return this.equippedItems; }

            set { SetProperty(ref equippedItems, value); }
        }

				/// <summary>
				/// Filled from the JSON key "allegiance_tag", the same name SetAllegianceTagRequest
				/// sends.
				/// </summary>
				[JsonProperty("allegiance_tag")]
				public string AllegianceTag
				{
					get { return this.allegianceTag; }

					set { SetProperty(ref allegianceTag, value); }
				}
        /// <summary>
        /// Indented JSON dump that leaves out members still at null or zero, so the empty response
        /// returned after a failed read prints very little.
        /// </summary>
        public override string ToString() {
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings{
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.Indented
            });
        }

    }
}
