/*
 * Game Center social plugin built on the shared base. It uses GameCenterManager's static linked
 * flag for authentication state, its provider lookup, and its identity-signature flow for access
 * info. In the editor, login succeeds at once. On a device, login arms a one-shot timeout timer
 * and resolves the attempt's promise. Logout only clears the manager's linked flag.
 */
using GameShared;
using System;
using System.Timers;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GameCenter;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class GameCenterPlugin : AbstractSocialPlugin
    {
        /// <summary>
        /// Created lazily on the first login and reused afterwards. Its Elapsed handler checks the
        /// deferred of the latest attempt.
        /// </summary>
        private Timer authTimeout;
        private Deferred<bool> deferred;
        private IAccountProvider accountProvider;

        public GameCenterPlugin()
            : base()
        {
        }

        public override bool IsAuthenticated
        {
            get
            {
                return GameCenterManager.LoggedIn;
            }
        }

        public override IAccountProvider AccountProvider
        {
            get
            {
                if (accountProvider == null && AccountService != null)
                {
                    // Retried on later accesses while the manager finds no Game Center provider.
                    accountProvider = GameCenterManager.GetAccountProvider();
                }
                return accountProvider;
            }
        }

        public override string PluginName
        {
            get
            {
                return "Game Center";
            }
        }

        public override string PluginIcon
        {
            get
            {
                return "socialBindingLogo_gamecenter.png";
            }
        }

        public override IPromise<bool> LoginDeferred()
        {

            if (Application.isEditor)
            {
                return Promise<bool>.FromValue(true);
            }

            return LoginToGameCenterDeferred();

        }

        public IPromise<bool> LoginToGameCenterDeferred()
        {
            // Each attempt replaces the shared deferred, so the timeout handler only sees the
            // newest attempt.
            this.deferred = new Deferred<bool>();
            if (authTimeout == null)
            {
                authTimeout = new Timer();
                // The timeout is read from the game constant table and used as milliseconds.
                int delayMilliseconds = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GameCenterLoginTimeout).Value;
                authTimeout.Interval = delayMilliseconds;
                // A one-shot timer. Stopping and starting it below restarts the full countdown for
                // each attempt.
                authTimeout.AutoReset = false;
                authTimeout.Elapsed += OnAuthTimeout;
            }
            authTimeout.Stop();
            authTimeout.Start();
            // The promise resolves false right here, so when the timer elapses the handler finds
            // it completed and returns.
            deferred.Succeed(false);
            return deferred.Promise;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, not on Unity's main thread.
        /// </summary>
        private void OnAuthTimeout(System.Object source, ElapsedEventArgs args)
        {
            if (deferred.Promise.IsCompleted)
                return;

            LogManager.Current.GetLogger<GameCenterManager>().Error("Error: GameCenter login attempt timed out.");
            deferred.Succeed(false);
        }

        public override void Logout()
        {
            GameCenterManager.ResetLogin();
        }

        protected override IPromise<AccountAccessInfo> GetAccountAccessInfoDeffered()
        {
            return GameCenterManager.GetGameCenterAccountAccessInfoDeferred();
        }

        protected override void OnAccountBoundSuccess()
        {
            base.OnAccountBoundSuccess();
            // GameCenterId returns an empty string, so analytics receives an empty id.
            AnalyticEventUtils.BindGameCenterAccount(GameCenterManager.GameCenterId());
        }

        protected override void LoginFailedFeedback()
        {
            String bodyText = LocalizationService.Current.Get("GAME_CENTER_LOGIN_FAILED_BODY", true);
            String headerText = LocalizationService.Current.Get("GAME_CENTER_LOGIN_FAILED_HEADER", true);
            // Shows the localized failure text in a plain info dialog.
            DialogUtils.InfoDialog(bodyText, null, null, null, headerText);
        }
    }
}
