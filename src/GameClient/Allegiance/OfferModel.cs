/*
 * Holds the client-side state for allegiance offers: invites from a would-be liege to a would-be
 * vassal, and petitions going the other way. It also provides the commands the UI binds to for
 * searching for players and for sending, accepting and declining offers. GetMyOffersDeferred
 * fetches the player's offers and sorts each one into a sent list or a received list, and it also
 * fills a combined Offers list. It is re-run after every successful create, accept or decline, so
 * the lists follow the server. The invite flow depends on call order: a search command records
 * SelectedOfferType and opens the invite panel, Search fills SearchResults, and
 * InvitePlayerCommand then sends an offer of the recorded type. Service callbacks run on the
 * injected scheduler, and eligibility checks read the current allegiance from AllegianceModel each
 * time they are called.
 */
namespace GameClient.Allegiance
{
    using System;
    using System.Collections.Generic;
    using AllegianceServiceClient;
    using GameShared;
    using GameShared.Player;
    using PlayerInfoServiceClient;
    using ServiceClients.PlayerInfo.Response;
    using Turbine;
    using Turbine.Bindings;
    using Turbine.Collections;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Mgp.Accounts;
    using Turbine.Resources;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using Turbine.Unity.Styling;
    using Turbine.Unity.Styling.Resources;
    using Turbine.WebUtils;

    [Service]
    public class OfferModel : NotificationObject
    {
        /// <summary>
        /// These string values are compared against the type field of offers returned by the
        /// service. INVITE is sent by the liege to the intended vassal; PETITION is sent by the
        /// intended vassal to the liege. InviteVassal and InviteLiege build them this way. Inside
        /// this class, the bare name OfferType means this nested class, not
        /// GameClient.Allegiance.OfferType, whose Vassal/Liege values are written out in full
        /// below.
        /// </summary>
        public static class OfferType
        {
            public const string PETITION = "PETITION";
            public const string INVITE = "INVITE";
        }
            
        /// <summary>
        /// Search asks the service for one result more than this number, so that it can tell
        /// whether more matches exist than it shows.
        /// </summary>
        private const int searchPageSize = 10;
        private NotifyList<Offer> offers = new NotifyList<Offer>();
        private NotifyList<Offer> sentOffers;
        private bool showSentOffers;
        private NotifyList<Offer> receivedOffers;
        private bool showReceivedOffers;
        /// <summary>
        /// Maps each player id to a name for the current search; Search replaces the whole
        /// dictionary, including with an empty one when nothing matched.
        /// </summary>
        private Dictionary<System.Guid, ServiceClients.PlayerInfo.Response.PlayerName> searchResults;
        private string searchResultText;
        private string selectedOfferType;
        /// <summary>
        /// Holds the text of the most recent search so that an identical repeat returns without
        /// calling the service; it is set before the response arrives.
        /// </summary>
        private string lastSearch = string.Empty;

        //Two strings of centralized language markers
        private const string MAX_LIEGE_MESSAGE_NOTIFICATION = "MAX_LIEGE_MESSAGE_NOTIFICATION";
        private const string MAX_LIEGE_TITLE_NOTIFICATION = "MAX_LIEGE_TITLE_NOTIFICATION";

        /// <summary>
        /// Each list is replaced through its property setter, so change notifications are raised
        /// and the Show flags are computed from the new, empty lists.
        /// </summary>
        public OfferModel(IUnityTaskScheduler scheduler, AllegianceService allegianceService)
        {
            this.Logger = LogManager.GetLogger<OfferModel>();

            this.Offers = new NotifyList<Offer>();
            this.SentOffers = new NotifyList<Offer>(); 
            this.ReceivedOffers = new NotifyList<Offer>(); 

            this.AllegianceService = allegianceService;

            this.Scheduler = scheduler;
        }

        /// <summary>
        /// Looks the instance up through the service provider on every access instead of caching
        /// it.
        /// </summary>
        public static OfferModel Current
        {
            get { return ServiceProvider.Current.GetService<OfferModel>(); }
        }

        private ILogger Logger { get; set; }

        /// <summary>
        /// Combined list of every fetched offer, sent or received, with OfferKind left unset;
        /// CanInviteFollower and GetOffer search this list.
        /// </summary>
        public NotifyList<Offer> Offers
        {
            get
            {
                return this.offers;
            }

            set
            {
                this.SetProperty(ref this.offers, value, "Offers");
                this.Logger.Info("Updated Offers");
            }
        }

        public NotifyList<Offer> SentOffers
        {
            get
            {
                return this.sentOffers;
            }

            set
            {
                this.SetProperty(ref this.sentOffers, value, "SentOffers");
                // Runs only when the whole list is replaced; Clear and Add change the list in
                // place and never reach this setter, which is why GetMyOffersDeferred sets the
                // flag itself.
                this.ShowSentOffers = (this.SentOffers.Count > 0) && PlayerModel.Current.SelectedPlayerIsMe;
                this.Logger.Info("Updated SentOffers");
            }
        }

        public bool ShowSentOffers
        {
            get
            {
                return this.showSentOffers;
            }

            set
            {
                this.SetProperty(ref this.showSentOffers, value, "ShowSentOffers");
            }
        }

        public NotifyList<Offer> ReceivedOffers
        {
            get
            {
                return this.receivedOffers;
            }

            set
            {
                this.Logger.Info("Will Update ReceivedOffers");
                this.SetProperty(ref this.receivedOffers, value, "ReceivedOffers");
                // The flag needs both a non-empty list and the selected player being the local
                // player, so viewing someone else's profile hides the section.
                this.ShowReceivedOffers = (this.ReceivedOffers.Count > 0) && PlayerModel.Current.SelectedPlayerIsMe;
                this.Logger.Info("Updated ReceivedOffers");
            }
        }

        public bool ShowReceivedOffers
        {
            get
            {
                return this.showReceivedOffers;
            }

            set
            {
                this.SetProperty(ref this.showReceivedOffers, value, "ShowReceivedOffers");
            }
        }

        public Dictionary<System.Guid, ServiceClients.PlayerInfo.Response.PlayerName> SearchResults
        {
            get
            {
                return this.searchResults;
            }

            set
            {
                this.SetProperty(ref this.searchResults, value, "SearchResults");
            }
        }

        public string SearchResultText
        {
            get
            {
                return this.searchResultText;
            }

            set
            {
                this.SetProperty(ref this.searchResultText, value, "SearchResultText");
            }
        }

        public string SelectedOfferType
        {
            get
            {
                return this.selectedOfferType;
            }

            set
            {
                this.SetProperty(ref this.selectedOfferType, value, "SelectedOfferType");
            }
        }

        /// <summary>
        /// Read through AllegianceModel on every access, so checks made after an allegiance reload
        /// see the new data.
        /// </summary>
        private AllegiancePlayer MyAllegiance
        {
            get { return AllegianceModel.Current.MyAllegiance; }
        }

        private AllegianceService AllegianceService { get; set; }

        private IUnityTaskScheduler Scheduler { get; set; }

        private ICommand searchInviteCommand;

        /// <summary>
        /// Unlike the petition command, this one first goes through TrySetOfferType, which may show
        /// a notification instead of opening the invite panel.
        /// </summary>
        public ICommand SearchInviteCommand
        {
            get
            {
                // Each command is created on first access and cached, so bindings always receive
                // the same instance.
                if (this.searchInviteCommand == null)
                {
                    this.searchInviteCommand = new RelayCommand(
                        arg =>
                        {
                            TrySetOfferType(OfferType.INVITE);
                        });
                }

                return this.searchInviteCommand;
            }
        }
        
        private ICommand searchPetitionCommand;

        public ICommand SearchPetitionCommand
        {
            get
            {
                if (this.searchPetitionCommand == null)
                {
                    this.searchPetitionCommand = new RelayCommand(
                        arg =>
                        {
                            this.SetOfferType(OfferType.PETITION);
                        });
                }

                return this.searchPetitionCommand;
            }
        }

        private ICommand searchCommand;

        public ICommand SearchCommand
        {
            get
            {
                if (this.searchCommand == null)
                {
                    this.searchCommand = new RelayCommand(
                        arg =>
                        {
                            this.Search(arg as string);
                        });
                }

                return this.searchCommand;
            }
        }

        private ICommand invitePlayerCommand;

        public ICommand InvitePlayerCommand
        {
            get
            {
                if (this.invitePlayerCommand == null)
                {
                    this.invitePlayerCommand = new RelayCommand(
                        arg =>
                        {
                            // Depends on a search command having already set SelectedOfferType; a
                            // non-Guid argument becomes null through the as cast.
                            this.InvitePlayer(arg as System.Guid?, this.SelectedOfferType);
                        });
                }

                return this.invitePlayerCommand;
            }
        }
        
        private ICommand createLiegeOfferCommand;

        public ICommand CreateLiegeOfferCommand
        {
            get
            {
                if (this.createLiegeOfferCommand == null)
                {
                    // No second delegate is passed here, unlike the vassal and accept commands.
                    this.createLiegeOfferCommand = new PromiseCommand(
                        arg => this.InviteLiege(arg as System.Guid?));
                }

                return this.createLiegeOfferCommand;
            }
        }

        private ICommand createVassalOfferCommand;

        public ICommand CreateVassalOfferCommand
        {
            get
            {
                if (this.createVassalOfferCommand == null)
                {
                    // Created with CanInviteFollower as its second argument, alongside the action
                    // that sends the invite.
                    this.createVassalOfferCommand = new PromiseCommand(
                        arg => this.InviteVassal(arg as System.Guid?),
                        arg => this.CanInviteFollower(arg as System.Guid?));
                }

                return this.createVassalOfferCommand;
            }
        }
        
        private ICommand acceptOfferCommand;

        public ICommand AcceptOfferCommand
        {
            get
            {
                if (this.acceptOfferCommand == null)
                {
                    this.acceptOfferCommand = new PromiseCommand(
                        arg => this.AcceptOffer(arg as System.Guid?),
                        arg => this.CanAcceptOffer(arg as System.Guid?));
                }

                return this.acceptOfferCommand;
            }
        }

        private ICommand declineOfferCommand;

        public ICommand DeclineOfferCommand
        {
            get
            {
                if (this.declineOfferCommand == null)
                {
                    // The second delegate only checks that an argument was supplied.
                    this.declineOfferCommand = new PromiseCommand(
                        arg => this.DeclineOffer(arg as System.Guid?),
                        arg => arg != null);
                }

                return this.declineOfferCommand;
            }
        }

        /// <summary>
        /// Returns false when no id is given or when an INVITE in Offers already names this player
        /// as vassal, which stops duplicate invites. Otherwise the answer depends on free slots:
        /// with Slots 3 and 2 vassals it returns true, and with 3 vassals it returns false. Pending
        /// invites are not counted against the slots.
        /// </summary>
        private bool CanInviteFollower(System.Guid? vassal)
        {
            if (vassal == null)
            {
                return false;
            }

            // Only INVITE offers are checked, so a pending petition from the same player does not
            // block an invite.
            foreach (var offer in this.Offers)
            {
                if (offer.offer.type.Equals(OfferType.INVITE))
                {
                    System.Guid id = offer.offer.VassalId;
                    if (vassal != null && id == vassal.GetValueOrDefault())
                    {
                        return false;
                    }
                }
            }

            return this.MyAllegiance.Bannermen.Vassals.Count < this.MyAllegiance.Slots;
        }

        /// <summary>
        /// Searches only the received offers; an id found only among sent offers returns false.
        /// </summary>
        private bool CanAcceptOffer(System.Guid? offerId)
        {
            if (offerId == null)
            {
                this.Logger.Error("CanAcceptOffer got a null id");
                return false;
            }
            
            Offer offer = null;
            for (int i = 0; i < this.receivedOffers.Count; ++i)
            {
                Offer iOffer = this.receivedOffers[i];
                if (iOffer.offer.OfferId.Equals(offerId.Value))
                {
                    offer = iOffer;
                    break;
                }
            }

            if (offer == null)
            {
                return false;
            }

            // A received PETITION makes this player the liege, so it needs a free vassal slot. A
            // received INVITE makes this player the vassal, so it needs no current liege, which is
            // recorded as an empty Guid.
            return (offer.offer.type == OfferType.PETITION && this.MyAllegiance.Bannermen.HasEmptyVassalSlot)
                || (offer.offer.type == OfferType.INVITE && this.MyAllegiance.LiegeID == System.Guid.Empty);
        }

        /// <summary>
        /// With a leader present, returns true only while the leader's Height is below the model's
        /// maximum: height 4 against a maximum of 5 is true, and 5 against 5 is false. A player
        /// with no leader is always allowed.
        /// </summary>
        private bool CanInviteNewLiege()
        {
            // is leader 
            if (this.MyAllegiance.Bannermen.AllegianceLeader != null)
            {
                return this.MyAllegiance.Bannermen.AllegianceLeader.Height < AllegianceModel.Current.MaxHierarchyHeight.Value;
            }

            // is solo
            return true;
        }

        /// <summary>
        /// The player id comes from the account service, and Value is read without a null check.
        /// Every list is rebuilt from scratch in the scheduler callback, so a refresh fully
        /// replaces the previous state instead of merging with it.
        /// </summary>
        public IPromise GetMyOffersDeferred()
        {
            Guid playerId = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.Value;
            return this.AllegianceService.GetOffersDeferred(playerId, string.Empty, true).Then(this.Scheduler, offers =>
            {
                this.SentOffers.Clear();
                this.ReceivedOffers.Clear();

                // The sent and received lists are cleared in place, which keeps the existing list
                // instances that bindings hold.
                this.Offers.Clear();
                foreach (var incomingOfferObject in offers.offers)
                {
                    PlayerMetadata metadata;

                    // sent invites from leader
                    if (incomingOfferObject.type == OfferType.INVITE && incomingOfferObject.LiegeId == playerId)
                    {
                        // When the id is missing from the owners map, TryGetValue leaves metadata
                        // at its default and the offer is still added after the warning. For an
                        // invite this player sent, the metadata belongs to the invited vassal.
                        if (!offers.metadata.Owners.TryGetValue(incomingOfferObject.VassalId, out metadata))
                        {
                            this.Logger.Warn("Unable to get metadata for player");
                        }

                        this.SentOffers.Add(
                            new Offer()
                            {
                                offer = incomingOfferObject,
                                Metadata = metadata,
                                OfferKind = GameClient.Allegiance.OfferType.Vassal
                            });
                    }
                    else if (incomingOfferObject.type == OfferType.PETITION && incomingOfferObject.VassalId == playerId)
                    {
                        // A petition this player sent as vassal goes to the sent list, tagged
                        // Liege and described by the target liege's metadata.
                        if (!offers.metadata.Owners.TryGetValue(incomingOfferObject.LiegeId, out metadata))
                        {
                            this.Logger.Warn("Unable to get metadata for player");
                        }

                        this.SentOffers.Add(
                            new Offer()
                            {
                                offer = incomingOfferObject,
                                Metadata = metadata,
                                OfferKind = GameClient.Allegiance.OfferType.Liege
                            });
                    }
                    // received offers
                    else if (incomingOfferObject.type == OfferType.INVITE)
                    {
                        // An invite sent by someone else to this player goes to the received list,
                        // tagged Liege with the inviting liege's metadata.
                        if (!offers.metadata.Owners.TryGetValue(incomingOfferObject.LiegeId, out metadata))
                        {
                            this.Logger.Warn("Unable to get metadata for player");
                        }

                        this.ReceivedOffers.Add(
                            new Offer()
                            {
                                offer = incomingOfferObject,
                                Metadata = metadata,
                                OfferKind = GameClient.Allegiance.OfferType.Liege
                            });
                    }
                    else
                    {
                        // Any remaining offer, normally a petition from another player to this
                        // one, goes to the received list, tagged Vassal with the petitioner's
                        // metadata.
                        if (!offers.metadata.Owners.TryGetValue(incomingOfferObject.VassalId, out metadata))
                        {
                            this.Logger.Warn("Unable to get metadata for player");
                        }

                        this.ReceivedOffers.Add(
                            new Offer()
                            {
                                offer = incomingOfferObject,
                                Metadata = metadata,
                                OfferKind = GameClient.Allegiance.OfferType.Vassal
                            });
                    }

                    // Each offer is added to the combined list as well, reusing the metadata
                    // looked up by whichever branch ran.
                    this.Offers.Add(
                        new Offer()
                        {
                            Metadata = metadata,
                            offer = incomingOfferObject
                        });
                }

                // These flags are recomputed here from the counts alone, because the in-place
                // edits above bypass the list setters.
                this.ShowReceivedOffers = (this.ReceivedOffers.Count > 0);
                this.ShowSentOffers = (this.SentOffers.Count > 0);
            });
        }

        /// <summary>
        /// If CanInviteNewLiege fails, the invite panel is not opened and SelectedOfferType is left
        /// unchanged; a notification built from the two MAX_LIEGE keys is queued instead.
        /// </summary>
        private void TrySetOfferType(string offerType)
        {
            if (this.CanInviteNewLiege())
            {
                this.SetOfferType(offerType);
            }
            else
            {
                NotificationModel model = new NotificationModel()
                {
                    TitleText = LocalizationService.Current.Get(MAX_LIEGE_TITLE_NOTIFICATION),
                    DescText = LocalizationService.Current.Get(MAX_LIEGE_MESSAGE_NOTIFICATION)
                };

                PanelOptions po = new PanelOptions()
                {
                    panelType = PanelType.Notification,
                    ModelInitArg = model
                };

                ServiceProvider.Current.GetRequiredService<PanelViewService>().NotificationQueue.EnqueuePanel(po);
            }
        }

        /// <summary>
        /// The type is stored before the AllegianceInvite panel is pushed, so the panel's invite
        /// command sends the chosen kind of offer.
        /// </summary>
        private void SetOfferType(string type)
        {
            PanelViewStack viewStack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;

            this.SelectedOfferType = type;

            viewStack.PushPanelDeferred(new PanelOptions
            {
                panelType = PanelType.AllegianceInvite
            });
        }

        /// <summary>
        /// Searches the combined Offers list and throws when the id is absent rather than returning
        /// null.
        /// </summary>
        private Offer GetOffer(Guid offerId)
        {
            foreach (var offer in this.Offers)
            {
                if (offer.offer.OfferId == offerId)
                {
                    return offer;
                }
            }

            throw new System.Exception("Searching for offer failed - offer does not exist");
        }

        /// <summary>
        /// The guard on name runs before the Equals call on name. The service call passes the typed
        /// name with a percent sign appended and asks for one result more than the page size.
        /// </summary>
        private void Search(string name = "")
        {
            PlayerInfoService playerInfoService = ServiceProvider.Current.GetService<PlayerInfoService>();
            Guard.Argument.IsNotNull(name, "name");
            if (name.Equals(this.lastSearch))
            {
                return;
            }

            this.lastSearch = name;
            // Example: the service returns 11 names and none of them is this player, so 11 is
            // greater than 10, the last key is removed and a dialog is shown. If this player is
            // among the 11, removing them leaves 10 and no dialog is shown.
            playerInfoService.Search(name + "%", searchPageSize + 1).Then(this.Scheduler, results =>
            {
                // remove yourself from the search
                results.Remove(this.MyAllegiance.PlayerID);

                // if there are no results let the user know
                if (results.Count == 0)
                {
                    // The empty dictionary is still assigned so that results from an earlier
                    // search are cleared.
                    this.SearchResultText = string.Format(LocalizationService.Current.Get("PLAYER_SEARCH_BODY_1"), name);
                    this.SearchResults = results;
                    return;
                }

                // clear result text since we got some results
                this.SearchResultText = string.Empty;

                if (results.Count > searchPageSize)
                {
                    // we remove this result so its not returned but we can see if there are more results
                    results.Remove(results.Keys.ToReadOnlyList()[results.Count - 1]);
                    DialogUtils.InfoDialog(string.Format(LocalizationService.Current.Get("PLAYER_SEARCH_BODY"), name), null);
                }

                this.SearchResults = results;
            });
        }

        /// <summary>
        /// Returns null instead of a promise when no id is given; otherwise this player is the
        /// liege and the other player the vassal in an INVITE.
        /// </summary>
        public IPromise InviteVassal(System.Guid? vassalId)
        {
            if (vassalId == null)
            {
                return null;
            }
            
            return this.CreateOffer(this.MyAllegiance.PlayerID, vassalId.Value, OfferType.INVITE);
        }

        public IPromise InviteLiege(System.Guid? liegeId)
        {
            if (liegeId == null)
            {
                return null;
            }

            // Reverse of InviteVassal: the other player becomes the liege and this player the
            // vassal, in a PETITION.
            return this.CreateOffer(liegeId.Value, this.MyAllegiance.PlayerID, OfferType.PETITION);
        }

        /// <summary>
        /// The type is normally the SelectedOfferType recorded by SetOfferType. The result of
        /// CreateOffer is not returned, so callers cannot wait on it.
        /// </summary>
        public void InvitePlayer(Guid? otherPlayerId, string type) 
        {
            if (string.IsNullOrEmpty(type))
            {
                Logger.Error("No offer type given to invite player with!");
                return;
            }
            
            switch(type)
            {
                case OfferType.PETITION:
                    this.CreateOffer(otherPlayerId.Value, this.MyAllegiance.PlayerID, type);
                    break;
                case OfferType.INVITE:
                    this.CreateOffer(this.MyAllegiance.PlayerID, otherPlayerId.Value, type);
                    break;
                default:
                    Logger.Error("No offer valid type given to invite player with! Was it set up?");
                    return;
            }
        }

        /// <summary>
        /// The service method takes the vassal first and the liege second, the opposite of this
        /// method's parameter order.
        /// </summary>
        private IPromise CreateOffer(Guid liege, Guid vassal, string type)
        {
            return this.AllegianceService.CreateOfferDeferred(vassal, liege, type)
                       .ThenWaitFor(this.Scheduler, response => {
                           AnalyticEventUtils.AllegianceOfferCreate(vassal, liege, type, response, ReceivedOffers);
                           switch(response)
                           {
                            // Accepted means the pledge took effect at once, so the allegiance is
                            // reloaded as well as the offers. Created only shows the sent message.
                            // Other statuses show nothing but still refresh.
                            case AllegianceService.CreateOfferStatus.Accepted:
                                this.CreateSuccessCookie("INVITE_ACCEPTED");
                                ServiceProvider.Current.GetRequiredService<AllegianceModel>().GetMyAllegianceDeferred();
                                break;
                            case AllegianceService.CreateOfferStatus.Created:
                                this.CreateSuccessCookie("INVITE_SENT");
                                break;
                           }

                           // Returning the refresh promise from ThenWaitFor makes the chain finish
                           // only after the offer lists have been reloaded.
                           return this.GetMyOffersDeferred();
                       })
                       .Catch(this.Scheduler, ex => 
                       {
                           this.HandleCreateOfferError(ex, liege, vassal);
                       });
        }

        private bool PlayerIsLiege(Guid liege)
        {
            return PlayerModel.Current.MyPlayer.PlayerId == liege;
        }

        /// <summary>
        /// Only exceptions carrying a CreateOfferStatus are reported. Any other exception, and any
        /// status not listed below, returns without a dialog.
        /// </summary>
        private void HandleCreateOfferError(Exception ex, Guid liege, Guid vassal) {
            var gameException = ex as GameException<AllegianceService.CreateOfferStatus>;
            if (gameException == null)
            {
                return;
            }

            switch (gameException.status)
            {
                case AllegianceService.CreateOfferStatus.CooldownError:
                    this.CreateErrorDialog("ERROR_OFFER_TOO_MANY");
                    break;
                case AllegianceService.CreateOfferStatus.PlayerOnOtherMap:
                    this.CreateErrorDialog("ERROR_OFFER_DIFFERENT_SERVER");
                    break;
                case AllegianceService.CreateOfferStatus.VassalAlreadyPledged:
                    // If this player was the liege, the intended vassal already belongs to
                    // someone. Otherwise this player petitioned while already pledged, so a
                    // confirm dialog offers to break the current pledge and petition the new
                    // liege.
                    if (this.PlayerIsLiege(liege))
                    {
                        this.CreateErrorDialog("ERROR_OFFER_ALREADY_HAS_BANNERMEN");
                    }
                    else
                    {
                        // Reads the current leader's name and the allegiance tag from
                        // AllegianceModel to fill the localized message.
                        string message = LocalizationService.Current.Get("CONFIRM_LEAVE_ALLEGIANCE_BODY", true,
                            AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerName,
                            AllegianceModel.Current.MyAllegiance.AllegianceTag);

                        string confirmText = LocalizationService.Current.Get("CHANGE_LIEGE");
                        string cancelText = LocalizationService.Current.Get("LEAVE_LIEGE_INVITE_NEW");

                        DialogUtils.ConfirmDialog(message, null, null, confirmText,
                            cancelText, null, null,
                            () =>
                            {
                                this.LeaveCurrentLiegeAndInviteNew(liege);
                            }, null, PanelType.ConfirmDialog);
                    }
                    break;
                case AllegianceService.CreateOfferStatus.NotEnoughSlots:
                    this.CreateErrorDialog("ERROR_OFFER_NO_FOLLOWER_SLOTS_OTHERS");
                    break;
                case AllegianceService.CreateOfferStatus.MaxHeightExceeded:
                    this.ShowBannermenWarning();
                    break;
                case AllegianceService.CreateOfferStatus.Unhandled:
                    this.Logger.Error("Failed to send offer: {0}", ex);
                    this.CreateErrorDialog("ERROR_OFFER_SEND");
                    break;
            }    
        }

        /// <summary>
        /// The petition is sent only after the break-pledge promise resolves; failures of the
        /// petition itself are handled inside CreateOffer.
        /// </summary>
        private void LeaveCurrentLiegeAndInviteNew(Guid liegeGuid)
        {
            AllegianceModel.Current.BreakPledgeDeferred(AllegianceModel.Current.MyAllegiance.LiegeID).Then(() => 
            {
                Current.InviteLiege(liegeGuid);
            });
        }

        private IPromise AcceptOffer(Guid? offerId)
        {
            if (offerId == null)
            {
                return null;
            }

            // GetOffer throws when the id is not in Offers; CanAcceptOffer normally confirms
            // beforehand that the id is among the received offers.
            Offer offer = this.GetOffer(offerId.Value);
            if (offer == null)
            {
                return null;
            }
            
            // The call passes the vassal and liege ids stored on the offer, not the offer id.
            return this.AllegianceService.AcceptOfferDeferred(offer.offer.VassalId, offer.offer.LiegeId)
                       .Then(this.Scheduler, () =>
                       {
                           AnalyticEventUtils.AllegianceOfferAccept(offer.offer);
                           this.CreateSuccessCookie("OFFER_ACCEPTED");
                           // Both refreshes are started but not returned, so the accept promise
                           // can resolve before the lists and allegiance are reloaded.
                           this.GetMyOffersDeferred();
                           AllegianceModel.Current.GetMyAllegianceDeferred();
                       })
                       .Catch(this.Scheduler, ex =>
                       {
                           var gameException = ex as GameException<AllegianceService.AcceptOfferStatus>;
                           // Exceptions without an AcceptOfferStatus are treated as Unhandled, so
                           // every failure ends in a dialog.
                           switch (gameException != null ? gameException.status : AllegianceService.AcceptOfferStatus.Unhandled)
                           {
                               case AllegianceService.AcceptOfferStatus.NotEnoughSlots:
                                   this.CreateErrorDialog("ERROR_OFFER_FULL_SLOTS");
                                   break;
                               case AllegianceService.AcceptOfferStatus.WillNotFit:
                                   this.CreateErrorDialog("ERROR_OFFER_NO_FOLLOWER_SLOTS_YOU");
                                   break;
                               case AllegianceService.AcceptOfferStatus.VassalAlreadyPledged:
                                   this.CreateErrorDialog("ERROR_OFFER_PLAYER_HAS_LEIGE");
                                   break;
                               case AllegianceService.AcceptOfferStatus.Unhandled:
                               default:
                                   this.CreateErrorDialog("ERROR_OFFER_ACCEPT");
                                   this.Logger.Error("Failed to accept offer: \n{0}", ex);
                                   break;
                           }
                       });
        }
        
        /// <summary>
        /// The same delete call serves both for cancelling an offer this player sent and for
        /// declining one they received.
        /// </summary>
        private IPromise DeclineOffer(Guid? offerId)
        {
            if (offerId == null)
            {
                return null;
            }

            Offer offer = this.GetOffer(offerId.Value);
            if (offer == null)
            {
                return null;
            }

            return this.AllegianceService.DeleteOfferDeferred(offer.offer.VassalId, offer.offer.LiegeId)
                       .Then(this.Scheduler, () =>
                       {
                           AnalyticEventUtils.AllegianceOfferDelete(offer.offer);
                           // Membership in SentOffers, checked before the refresh rebuilds the
                           // lists, decides whether the message says cancelled or declined.
                           foreach (var sentOffer in this.SentOffers)
                           {
                               if (sentOffer.offer.OfferId == offer.offer.OfferId)
                               {
                                    this.CreateSuccessCookie("OFFER_CANCELED");
                                    this.GetMyOffersDeferred();
                                    return;
                               }
                           }

                            this.CreateSuccessCookie("OFFER_DECLINED");
                            this.GetMyOffersDeferred();
                       })
                       .Catch(this.Scheduler, ex =>
                       {
                           var gameException = ex as GameException<AllegianceService.DeleteOfferStatus>;
                           // There is only one case, so every failure shows the generic decline
                           // error and is logged.
                           switch (gameException != null ? gameException.status : AllegianceService.DeleteOfferStatus.Unhandled)
                           {
                               case AllegianceService.DeleteOfferStatus.Unhandled:
                               default:
                                   this.CreateErrorDialog("ERROR_OFFER_DECLINE");
                                   this.Logger.Error("Failed to decline offer: \n{0}", ex);
                                   break;
                           }
                       });
        }

        /// <summary>
        /// Takes a localization key rather than display text and shows the localized string.
        /// </summary>
        private void CreateErrorDialog(string message)
        {
            message = LocalizationService.Current.Get(message);
            DialogUtils.InfoDialog(message, null);
        }

        /// <summary>
        /// Shown for the MaxHeightExceeded status. The lambda passed to the confirm dialog opens
        /// the player profile and then switches to its allegiance-tree tab.
        /// </summary>
        private void ShowBannermenWarning()
        {
            string message = LocalizationService.Current.Get("ALLEGIANCE_TIER_TOO_LARGE");
            string confirmText = LocalizationService.Current.Get("ALLEGIANCE_TIER_TOO_LARGE_HEADER");
            string cancelText = LocalizationService.Current.Get("VIEW_BANNERMEN");

            DialogUtils.ConfirmDialog(message, null, null, confirmText,
                cancelText, null, null,
                () =>
                {
                    PanelOptions po = new PanelOptions
                    {
                        panelType = PanelType.PlayerProfile
                    };

                    PanelOptions poTab = new PanelOptions
                    {
                        panelType = PanelType.PlayerProfileAllegianceTree
                    };

                    PanelViewService.Current.PanelViewStack.PushPanelDeferred(po)
                        .ThenWaitFor(panelView =>
                        {
                            // The pushed panel is cast to the tabbed type before it is asked to
                            // show the tree tab.
                            var tabbedPanel = panelView as PanelViewTabbed;
                            return tabbedPanel.ShowTab(poTab);
                        }).Catch(ex =>
                        {
                            this.Logger.Error("Error pushing panel! {0}", ex);
                            this.CreateErrorDialog("ERROR_OFFER_SEND");
                        });
                }, null, PanelType.ConfirmDialog);
        }

        private const string NotificationIconName = "icon_allegiance_orders.png";
        /// <summary>
        /// Takes a localization key and shows it as a slow cookie under the allegiance category,
        /// using the allegiance icon.
        /// </summary>
        private void CreateSuccessCookie(string message)
        {
            message = LocalizationService.Current.Get(message);
            DialogUtils.CreateCookie(
                LocalizationService.Current.Get("CATEGORY_ALLEGIANCE"),
                message,
                DialogUtils.CookieType.SLOW, NotificationIconName);
        }
    }
}
