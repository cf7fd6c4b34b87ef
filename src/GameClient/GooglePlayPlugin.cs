/*
 * Google Play Games social plugin built on the shared base. Login calls Unity's Social.Active
 * local user and races a one-shot timer. Whichever finishes first resolves the attempt's promise:
 * the authenticate callback with its success flag, or the timer with false. The account provider
 * is found lazily by name. Access info carries the server auth code from PlayGamesPlatform, and in
 * the editor login succeeds without contacting the service. A remote ripcord flag can report
 * whether the feature is enabled for the current environment.
 */
using GameShared;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System;
using System.Timers;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GooglePlay;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GameClient
{
    public class GooglePlayPlugin : AbstractSocialPlugin
    {
        /// <summary>
        /// Key used to look up this plugin's ripcord switch in RipcordModel.
        /// </summary>
        public static readonly string RipcordName = "ripcord_GooglePlayGameServices";

        private Timer authTimeout;
        private Deferred<bool> deferred;
        private IAccountProvider accountProvider;

        public GooglePlayPlugin()
            : base()
        {
        }

        public static bool IsEnabledByRipcord()
        {
            return RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(GooglePlayPlugin.RipcordName);
        }

        public override bool IsAuthenticated
        {
            get
            {
                // Reads authentication from whichever social platform is active, which
                // GooglePlayInit sets to Play Games.
                return Social.Active.localUser.authenticated;
            }
        }

        public override IAccountProvider AccountProvider
        {
            get
            {
                // This lookup is retried until a provider is found. With no break, the last
                // provider whose name contains "GooglePlay" wins.
                if (accountProvider == null && AccountService != null)
                {
                    foreach (var provider in AccountService.AccountProviders)
                    {
                        if (provider.Name.Contains("GooglePlay"))
                        {
                            accountProvider = provider;
                        }
                    }
                }
                return accountProvider;
            }
        }

        public override string PluginName
        {
            get
            {
                return "Google Play";
            }
        }

        public override string PluginIcon
        {
            get
            {
                return "socialBindingLogo_googlePlay.png";
            }
        }

        public override IPromise<bool> LoginDeferred()
        {
            if (UnityEngine.Application.isEditor)
            {
                return Promise<bool>.FromValue(true);
            }

            // The new deferred is stored in a field so both the authenticate callback and
            // OnAuthTimeout resolve the same attempt.
            deferred = new Deferred<bool>();

            if (authTimeout == null)
            {
                authTimeout = new Timer();
                // The timeout comes from the game constant table, in milliseconds. The timer is
                // one-shot and restarted by the Stop/Start below.
                int delayMilliseconds = (int)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GooglePlayLoginTimeout).Value;
                authTimeout.Interval = delayMilliseconds;
                authTimeout.AutoReset = false;
                authTimeout.Elapsed += OnAuthTimeout;
            }
            authTimeout.Stop();
            authTimeout.Start();
            Social.Active.localUser.Authenticate((success, error) =>
            {
                // The error is only logged, and the promise still resolves with the reported
                // success flag rather than failing.
                if (error != null)
                {
                    LogManager.GetLogger<GooglePlayPlugin>().Error("Error: Google Play login failed: {0}", error);
                }

                deferred.Succeed(success);
            });
            return deferred.Promise;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer elapses. It resolves false only if the
        /// authenticate callback has not already completed the promise.
        /// </summary>
        private void OnAuthTimeout(System.Object source, ElapsedEventArgs args)
        {
            if (deferred.Promise.IsCompleted)
                return;

            LogManager.GetLogger<GooglePlayPlugin>().Error("Error: Google Play login attempt timed out.");
            deferred.Succeed(false);
        }

        public override void Logout()
        {
            // Signs out only while Play Games reports an authenticated user.
            if (PlayGamesPlatform.Instance.IsAuthenticated())
            {
                PlayGamesPlatform.Instance.SignOut();
            }
        }

        protected override void OnAccountBoundSuccess()
        {
            base.OnAccountBoundSuccess();
        }

        protected override IPromise<AccountAccessInfo> GetAccountAccessInfoDeffered()
        {
            // Relies on the provider returning a GooglePlayAccountAccessInfo. Any other type makes
            // the cast null and the next line throws.
            GooglePlayAccountAccessInfo accountAccessInfo = AccountProvider.CreateAccountAccessInfo() as GooglePlayAccountAccessInfo;
            accountAccessInfo.Token = PlayGamesPlatform.Instance.GetServerAuthCode();
            return Promise.FromValue((AccountAccessInfo)accountAccessInfo);
        }

        protected override void LoginFailedFeedback()
        {
            String bodyText = LocalizationService.Current.Get("GOOGLE_PLAY_LOGIN_FAILED_BODY", true);
            String headerText = LocalizationService.Current.Get("GOOGLE_PLAY_LOGIN_FAILED_HEADER", true);
            // Shows the localized failure text in a plain info dialog.
            DialogUtils.InfoDialog(bodyText, null, null, null, headerText);
        }
    }
}
