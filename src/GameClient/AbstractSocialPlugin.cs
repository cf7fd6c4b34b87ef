/*
 * Base for social-login plugins that link an external account provider to the player's game
 * account and can recover a game account already linked to that provider. Subclasses supply login,
 * logout, the provider and its access info, and this class drives binding and recovery as promise
 * chains whose dialog steps are mostly scheduled on the Unity task scheduler. Binding runs
 * BindAccount, a confirmation dialog, LoginDeferred, CheckAccountAlreadyBound and then
 * BindAccountInternal. Recovery runs from the recover commands through AccountRecoverInternal and
 * SwitchAccountDialog to RecoverConfirm, which switches accounts and loads the pre-bootstrap
 * scene. BoundState is the shared state: setting it refreshes the bind command, CanBindAccount and
 * the status string, and fires OnBindStatusChanged.
 */
using GameShared;
using System;
using System.Threading.Tasks;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.StaticResources;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using ITaskScheduler = Turbine.Threading.Tasks.ITaskScheduler;

namespace GameClient
{
	//*************************************************************************
	public abstract class AbstractSocialPlugin : NotificationObject
	{
		//*********************************************************************
		public delegate void BindStatusChangedDelegate(AbstractSocialPlugin plugin);
		/// <summary>
		/// Invoked from the BoundState setter after the bound properties are refreshed, with this
		/// plugin as argument, on every assignment, including InitializeDeferred's reset to
		/// Unknown.
		/// </summary>
		public BindStatusChangedDelegate OnBindStatusChanged;

		/// <summary>
		/// Data context for the AccountSwitchConfirmation panel built in SwitchAccountDialog. It
		/// adds the target player's name, kingdom text, level and avatar to the confirm-dialog
		/// fields.
		/// </summary>
		public class SwitchAccountDialogModel : ConfirmDialogModel
		{
			private string playerName = string.Empty;
			private string kingdom = string.Empty;
			private string playerLevel = string.Empty;
			private GameShared.Avatar avatarDescription;

			//---------------------------------------------------------------------
			public string PlayerName
			{
				get { return playerName; }
				set { this.SetProperty(ref playerName, value); }
			}

			//---------------------------------------------------------------------
			public string Kingdom
			{
				get { return kingdom; }
				set { this.SetProperty(ref kingdom, value); }
			}

			//---------------------------------------------------------------------
			public string PlayerLevel
			{
				get { return playerLevel; }
				set { this.SetProperty(ref playerLevel, value); }
			}

			//---------------------------------------------------------------------
			public GameShared.Avatar AvatarDescription
			{
				get { return avatarDescription; }
				set { this.SetProperty(ref avatarDescription, value); }
			}
		}
		//*********************************************************************
		public abstract bool IsAuthenticated { get; }

		//*********************************************************************
		public IUnityTaskScheduler TaskScheduler
		{
			// This is resolved from the service provider on each access rather than cached. The
			// continuations that touch panels and dialogs are given this scheduler.
			get { return ServiceProvider.Current.GetService<IUnityTaskScheduler>(); }
		}

		//*********************************************************************
		protected ILogger Log { get; set; }

		//*********************************************************************
		protected AbstractSocialPlugin()
		{
		}

		//*********************************************************************
		// Account

		BindableAccountState boundState;
		/// <summary>
		/// Assigned only within this class: set to Unknown by InitializeDeferred, then to Bound or
		/// Unbound by UpdateState and BindAccountInternal.
		/// </summary>
		public BindableAccountState BoundState
		{
			get { return boundState; }
			private set
			{
				this.SetProperty(ref boundState, value);
				UpdateBoundProperties();
				if (OnBindStatusChanged != null)
				{
					OnBindStatusChanged(this);
				}
			}
		}

		AccountService accountService;
		public AccountService AccountService
		{
			get
			{
				if (accountService == null)
				{
					// The `as` cast yields null if the registered IAccountService is not this
					// concrete AccountService. In that case the field stays null and the lookup
					// repeats on the next access.
					accountService = ServiceProvider.Current.GetService<IAccountService>() as AccountService;
				}
				return accountService;
			}
		}

		public abstract IAccountProvider AccountProvider { get; }

		protected ICommand bindAccountCommand;
		public ICommand BindAccountCommand
		{
			get
			{
				if (bindAccountCommand == null)
				{
					// Created once on first access. CanBind gates execution, and while BoundState
					// is Unknown that check also starts a state refresh.
					bindAccountCommand = new PromiseCommand(
						arg => BindAccount(),
						arg => CanBind());
				}
				return bindAccountCommand;
			}
		}

		public abstract string PluginName { get; }

		public abstract string PluginIcon { get; }

		string boundStatusString = string.Empty;
		public string BoundStatusString
		{
			get { return boundStatusString; }
			protected set { this.SetProperty(ref boundStatusString, value); }
		}

		bool canBindAccount;
		public bool CanBindAccount
		{
			// While the state is Unknown, the stored flag is bypassed and CanBind is asked, which
			// returns false and starts UpdateState. Once the state is known, the flag set by
			// UpdateBoundProperties is returned, and it is true only for Unbound.
			get
			{
				if (BoundState == BindableAccountState.Unknown)
				{
					return CanBind();
				}
				else
				{
					return canBindAccount;
				}
			}
			protected set { this.SetProperty(ref canBindAccount, value); }
		}

		/// <summary>
		/// Resets the state to Unknown and then queries the associated accounts. The returned
		/// promise is UpdateState's chain, whose failures are logged there.
		/// </summary>
		public IPromise InitializeDeferred()
		{
			BoundState = BindableAccountState.Unknown;
			BoundStatusString = SocialManagerService.GetBoundStatusString(BoundState);
			return UpdateState();
		}

		public abstract IPromise<bool> LoginDeferred();
		public abstract void Logout();

		/// <summary>
		/// The returned promise succeeds once the login attempt finishes, whatever its result, so
		/// the command can re-enable; declining the confirmation completes it as well.
		/// </summary>
		IPromise BindAccount()
		{
			var deferred = new Deferred();

			// Ask user for confirmation if want to bind account
			var bindAccountMessage = LocalizationService.Current.Get("ACCOUNT_BIND_INFO");
			var bindAccountMessage2 = LocalizationService.Current.Get("PIN_INFO");
			DialogUtils.ConfirmDialog(
				bindAccountMessage,
				null,
				null,
				bindAccountMessage2,
				null,
				null,
				null,
				delegate
				{
					// The block screen goes up only after the user confirms. The Always step below
					// lowers it and completes the deferred whether login returned true or false,
					// or threw.
					PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);
					LoginDeferred()
					.Then(TaskScheduler, delegate(bool result)
					{
						if (result)
						{
							// Able to get Access Token
							CheckAccountAlreadyBound();
						}
						else
						{
							// Login Failed
							LoginFailedFeedback();
						}
					})
					.Always(TaskScheduler, delegate
					{
						PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
						deferred.Succeed();
					});
				},
				delegate
				{
					deferred.Succeed();
				},
				PanelType.ConfirmDialog);
			return deferred.Promise;
		}

		/// <summary>
		/// Looks up which game player, if any, the provider account already maps to. The session's
		/// own player means it is already bound here; another non-empty ID offers recovery of that
		/// player instead; null or Guid.Empty proceeds to bind. An AccountException from the lookup
		/// is also treated as not linked and binds.
		/// </summary>
		void CheckAccountAlreadyBound()
		{
			PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);
			// The nested GetPlayerId chain is not returned from this Then. The Always below
			// therefore waits only for the access-info step and can lower the block screen before
			// the lookup finishes.
			GetAccountAccessInfoDeffered()
			.Then(delegate(AccountAccessInfo accountAccessInfo)
			{
				AccountService
				.GetPlayerId(accountAccessInfo)
				.Then(TaskScheduler, (Guid? playerId) =>
				{
					// A null SessionToken skips this branch, so any non-empty ID then leads to the
					// recovery offer.
					if (playerId != null && AccountService.SessionToken != null && (playerId == AccountService.SessionToken.PlayerId))
					{
						DialogUtils.InfoDialog(
							string.Format(LocalizationService.Current.Get("ACCOUNT_BIND_ERROR"), AccountProvider.Name));
					}
					else if (playerId != null && !playerId.Equals(Guid.Empty))
					{
						// The confirm button names AccountRecoverWithoutLoginCommand with this
						// plugin as parameter, turning the bind attempt into recovery of the
						// player that is already linked.
						var bindAccountMessage = string.Format(LocalizationService.Current.Get("ACCOUNT_BIND_CONFIRM"), AccountProvider.Name);
						var recoveryMessage = LocalizationService.Current.Get("ACCOUNT_RECOVERY");
						// Generic confirmation dialog
						DialogUtils.ConfirmDialog(
							bindAccountMessage,
							"SocialManagerService", // serviceId
							"AccountRecoverWithoutLoginCommand", // confirmCommandId
							recoveryMessage, // confirmButtonTitle
							null, // iconPath
							null, // backgroundImagePath
							this,
							null, // Automatically close the dialog window after execute confirmCommand
							null, // cancelCommand
							PanelType.ConfirmDialog);
					}
					else
					{
						BindAccountInternal(accessInfo: accountAccessInfo);
					}
				})
				.Catch((Exception exception) =>
				{
					if (exception is AccountException)
					{
						BindAccountInternal(accessInfo: accountAccessInfo);
					}
					else
					{
						DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_ERROR"));
						Log.Error("{0}", exception);
						Logout();
					}
				});
			})
			.Always(TaskScheduler, delegate
			{
				PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
			});
		}

		protected abstract void LoginFailedFeedback();

		/// <summary>
		/// Access info is fetched again and handed to AssociateAccountDeferred, and ThenWaitFor
		/// makes the following steps wait on that association. Success marks the plugin Bound and
		/// saves the bind tutorial sequence. Failure marks it Unbound and logs out.
		/// </summary>
		void BindAccountInternal(AccountAccessInfo accessInfo)
		{
			PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);

			GetAccountAccessInfoDeffered()
				.ThenWaitFor((accountInfo) =>
									{
										var service = ServiceProvider.Current.GetService<IAccountService>();
										return service.AssociateAccountDeferred(accountInfo);
									})
					.Then(TaskScheduler, () =>
					{
						BoundState = BindableAccountState.Bound;
						OnAccountBoundSuccess();
						GameClient.Tutorial.TutorialService_V1.Current.SaveTutorialSequence("TutorialBindAccount");
						DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_BIND_COMPLETE"));
					})
					.Catch((Exception exception) =>
					{
						BoundState = BindableAccountState.Unbound;
						DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_BIND_FAILED"));
						Logout();
						Log.Error("{0}", exception);
					})
					.Always(TaskScheduler, (ex) =>
					{
						PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
					});
		}

		protected virtual void OnAccountBoundSuccess()
		{
		}

		/// <summary>
		/// A matching associated account means Bound, and none means Unbound. On failure,
		/// BoundState keeps its value, which is Unknown after InitializeDeferred, so CanBind keeps
		/// issuing this query.
		/// </summary>
		IPromise UpdateState()
		{
			return GetAccountInfoDeferred()
							.Then(TaskScheduler, delegate(AccountInfo accountInfo)
							{
								if (accountInfo == null)
								{
									BoundState = BindableAccountState.Unbound;
								}
								else
								{
									BoundState = BindableAccountState.Bound;
								}
							})
							.Catch(TaskScheduler, delegate(Exception exception)
							{
								Log.Error("GetAccountInfoDeferred Failed\n{0}", exception);
							});
		}

		/// <summary>
		/// Called by the command's can-execute check and by CanBindAccount. While the state is
		/// Unknown, it reports false and starts another UpdateState, so each check in that state
		/// issues a request. Once the state is known, binding is allowed unless the state is Bound.
		/// </summary>
		bool CanBind()
		{
			if (BoundState == BindableAccountState.Unknown)
			{
				UpdateState();
				return false;
			}
			else
			{
				return BindableAccountState.Bound != BoundState;
			}
		}

		/// <summary>
		/// Called on every BoundState assignment, so the command, the CanBindAccount flag and the
		/// status text follow the new state.
		/// </summary>
		void UpdateBoundProperties()
		{
			bindAccountCommand.SafeUpdate();
			CanBindAccount = BindableAccountState.Unbound == BoundState;
			BoundStatusString = SocialManagerService.GetBoundStatusString(BoundState);
		}

		protected ICommand accountRecoverCommand;
		public ICommand AccountRecoverCommand
		{
			get
			{
				if (accountRecoverCommand == null)
				{
					accountRecoverCommand = new RelayCommand(arg =>
					{
						AccountRecover();
					});
				}

				return accountRecoverCommand;
			}
		}

		protected ICommand accountRecoverWithoutLoginCommand;
		public ICommand AccountRecoverWithoutLoginCommand
		{
			get
			{
				if (accountRecoverWithoutLoginCommand == null)
				{
					// Used as the confirm command from CheckAccountAlreadyBound's dialog. An
					// already-authenticated provider skips login and goes straight to the player
					// lookup.
					accountRecoverWithoutLoginCommand = new RelayCommand(arg =>
					{
						if (IsAuthenticated)
						{
							AccountRecoverInternal();
						}
						else
						{
							AccountRecoverWithLogin();
						}
					});
				}

				return accountRecoverWithoutLoginCommand;
			}
		}

		/// <summary>
		/// Signs out first if a provider session exists, so the login here is a fresh one. A false
		/// login result ends the flow with no message. A thrown error shows a login-failed text
		/// filled with the localized name of the concrete plugin type.
		/// </summary>
		void AccountRecoverWithLogin()
		{
			if (IsAuthenticated)
			{
				Logout();
			}

			LoginDeferred()
				.Then(TaskScheduler, delegate(bool result)
				{
					if (result)
					{
						AccountRecoverInternal();
					}
				})
				.Catch(TaskScheduler, delegate (Exception exception)
				{
					DialogUtils.InfoDialog(string.Format(LocalizationService.Current.Get("ACCOUNT_LOGIN_FAILED"), LocalizationService.Current.Get(GetType().Name)));
					Log.Error("{0}", exception);
				});
		}

		protected ICommand accountRecoverConfirmCommand;
		public ICommand AccountRecoverConfirmCommand
		{
			get
			{
				if (accountRecoverConfirmCommand == null)
				{
					accountRecoverConfirmCommand = new RelayCommand(arg => { RecoverConfirm(); });
				}
				return accountRecoverConfirmCommand;
			}
		}

		void AccountRecover()
		{
			// In the editor the login step is skipped, and SwitchAccountDialog is given
			// PlayerModel's own player ID.
			if (Application.isEditor)
			{
				AccountRecoverInternal(); //Account Test
			}
			else
			{
				AccountRecoverWithLogin();
			}
		}

		/// <summary>
		/// Applies the same three-way playerId check as CheckAccountAlreadyBound, but here the
		/// session's own player is an error, another non-empty player opens the switch dialog, and
		/// null or empty shows an error and logs out. A failure at either async step lowers the
		/// block screen and shows its own error. Only the GetPlayerId failure also logs out.
		/// </summary>
		void AccountRecoverInternal()
		{
			if (Application.isEditor)
			{
				SwitchAccountDialog(PlayerModel.Current.MyPlayer.PlayerId, "SocialManagerService", "AccountRecoverConfirmCommand"); //Account Test
			}
			else
			{
				PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);

				GetAccountAccessInfoDeffered()
				.Then(delegate (AccountAccessInfo accountAccessInfo)
				{
					AccountService
					.GetPlayerId(accountAccessInfo)
					.Then(TaskScheduler, delegate (Guid? playerId)
					{
						// Lowered before branching because SwitchAccountDialog raises its own
						// block screen.
						PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);

						if (playerId != null && AccountService.SessionToken != null && (playerId == AccountService.SessionToken.PlayerId))
						{
							DialogUtils.InfoDialog(
								string.Format(LocalizationService.Current.Get("ACCOUNT_RECOVERY_ERROR"), AccountProvider.Name));
						}
						else if (playerId != null && !playerId.Equals(Guid.Empty))
						{
							SwitchAccountDialog(playerId.Value, "SocialManagerService", "AccountRecoverConfirmCommand");
						}
						else
						{
							DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_RECOVERY_ERROR_1"));
							Logout();
						}
					})
					.Catch(TaskScheduler, delegate (Exception exception)
					{
						Log.Error("{0}", exception);
						PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
						DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_RECOVERY_ERROR_2"));
						Logout();
					});
				})
				.Catch(delegate (Exception exception)
				{
					Log.Error("{0}", exception);
					PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
					DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_RECOVERY_ERROR_3"));
				});
			}
		}

		/// <summary>
		/// Switches to the provider's linked account and, on success, loads the pre-bootstrap
		/// scene. In the editor it only shows a test message whose dialog names BootstrapCommand on
		/// GameModeManager.
		/// </summary>
		void RecoverConfirm()
		{
			if (Application.isEditor)
			{
				DialogUtils.InfoDialog("Account Recover (TEST) Complete. The game will now restart.", null, "GameModeManager", "BootstrapCommand"); //Account Test
				return;
			}
			PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);

			GetAccountAccessInfoDeffered()
			.Then(delegate (AccountAccessInfo accountAccessInfo)
			{
				AccountService
				.SwitchAccountDeferred(accountAccessInfo)
				.Then(TaskScheduler, delegate ()
				{
					PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
					GameModeManager.LoadPreBootstrapScene();
				})
				.Catch(TaskScheduler, delegate (Exception exception)
				{
					Log.Error("{0}", exception);
					DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_RECOVERY_FAILED"));
					PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
					Logout();
				});
			})
			.Always(delegate (Exception exception)
			{
				if (exception != null)
				{
					Log.Error("{0}", exception);
					DialogUtils.InfoDialog(LocalizationService.Current.Get("ACCOUNT_RECOVERY_FAILED"));
				}
				PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
			});
		}

		/// <summary>
		/// Loads the target player with SelectPlayerDeferred, then queues an
		/// AccountSwitchConfirmation panel with that player's name, avatar and level. If
		/// SelectPlayerDeferred fails, no panel is queued and no message is shown; only the block
		/// screen is lowered.
		/// </summary>
		void SwitchAccountDialog(Guid playerId, string serviceId = null, string confirmCommandId = null)
		{
			PanelViewService.Current.PanelViewStack.ShowBlockScreen(true, true);

			PlayerModel.Current.SelectPlayerDeferred(playerId)
			.Then(delegate ()
			{
				var dialogModel = new SwitchAccountDialogModel();

				dialogModel.PlayerName = PlayerModel.Current.SelectedPlayer.name;
				dialogModel.PlayerLevel = "1";
				dialogModel.BodyText = string.Empty; //HACK for confirmation dialog has body text
				dialogModel.AvatarDescription = PlayerModel.Current.SelectedPlayer.AvatarDescription;
				dialogModel.Kingdom = LocalizationService.Current.Get("ACCOUNT_NOT_AVAILABLE");

				dialogModel.HeaderText = LocalizationService.Current.Get("ACCOUNT_RECOVERY");
				dialogModel.ConfirmText = LocalizationService.Current.Get("ACCEPT_TEXT");
				dialogModel.CancelText = LocalizationService.Current.Get("CANCEL_TEXT");

				GamePlayerInfoServiceClient.XPInfo xpInfo;
				// Uses the level of the entry keyed by ReservedDataID.CurrencyLordEXP; without
				// that entry, the placeholder "1" set above stays.
				if (PlayerModel.Current.SelectedPlayer.levels.TryGetValue((long)ReservedDataID.CurrencyLordEXP, out xpInfo))
				{
					dialogModel.PlayerLevel = xpInfo.level.ToString();
				}

				// Custom Confirm Command and handling
				if (serviceId != null)
				{
					dialogModel.ServiceId = serviceId;
				}
				if (confirmCommandId != null)
				{
					// The confirm command, when one is named, receives this plugin as its
					// parameter.
					dialogModel.ComfirmCommandId = confirmCommandId;
					dialogModel.ConfirmCommandParameter = this;
				}

				PanelOptions panelOptions = new PanelOptions();
				panelOptions.panelType = PanelType.AccountSwitchConfirmation;
				panelOptions.DataContext = dialogModel;

				ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
			})
			.Always(delegate (Exception ex)
			{
				PanelViewService.Current.PanelViewStack.ShowBlockScreen(false, false);
			});
		}

		protected abstract IPromise<AccountAccessInfo> GetAccountAccessInfoDeffered();

		/// <summary>
		/// Returns the first associated account whose provider name equals this plugin's provider
		/// name, or null if none match. For example, a list holding only a different provider
		/// yields null, which UpdateState reads as Unbound. The Catch rethrows the error from its
		/// handler instead of swallowing it.
		/// </summary>
		public IPromise<AccountInfo> GetAccountInfoDeferred()
		{
			return AccountService.GetAssociatedAccountsDeferred()
					.Then(TaskScheduler, accountList =>
					{
							AccountInfo accountInfo = null;
							for (int i = 0; i < accountList.Count; i++)
							{
								// Match Account Type
								if (accountList[i].AccountProvider.Name.Equals(AccountProvider.Name))
								{
									accountInfo = accountList[i];
									break;
								}
							}

							return accountInfo;
					})
					.Catch(TaskScheduler, (Exception exception) =>
					{
						throw exception;
					});
		}
		//*********************************************************************
	}
}
