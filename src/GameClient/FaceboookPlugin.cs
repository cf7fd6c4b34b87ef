/*
 * Logs in through the Facebook SDK and supplies Facebook account data to the shared social plugin
 * base. In the editor, login succeeds at once and fixed placeholder credentials are used instead
 * of the SDK. The account provider is found lazily by name in the account service. After a
 * successful bind, the Facebook user id is sent to analytics.
 */
using Facebook.Unity;
using GameShared;
using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.Facebook;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class FaceboookPlugin : AbstractSocialPlugin
    {
        private IAccountProvider accountProvider;

        public FaceboookPlugin()
            : base()
        {
        }

        public override bool IsAuthenticated
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }

        public override IAccountProvider AccountProvider
        {
            get
            {
                // This lookup is retried on every access until both the service and a provider
                // exist. The loop does not break, so if several provider names contain "Facebook",
                // the last one wins.
                if (accountProvider == null && AccountService != null)
                {
                    foreach (var provider in AccountService.AccountProviders)
                    {
                        if (provider.Name.Contains("Facebook"))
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
                return "Facebook";
            }
        }

        public override string PluginIcon
        {
            get
            {
                return "socialBindingLogo_facebook.png";
            }
        }

        public override IPromise<bool> LoginDeferred()
        {
            if (Application.isEditor)
            {
                // Skips the SDK in the editor and reports a successful login.
                return Turbine.Threading.Deferrable.Promise<bool>.FromValue(true);
            }

            var deferred = new Deferred<bool>();
            try
            {
                FB.LogInWithReadPermissions(new List<string>(){ "public_profile", "email", "user_friends" }, delegate(ILoginResult result)
                {
                    // A cancelled login resolves the promise with false instead of failing it.
                    // Only a non-empty error without cancellation rejects the promise.
                    if(string.IsNullOrEmpty(result.Error) || result.Cancelled)
                        deferred.Succeed(!result.Cancelled);
                    else
                        deferred.Fail(new Exception(string.Format("Facebook Login Failed with error {0}", result.Error)));
                });
            } catch(NullReferenceException e)
            {
                LogManager.GetLogger<FaceboookPlugin>().Error("Failed to log into Facebook due to initialization issues: " + e.Message);
                return Promise.FromValue(false);
            }
            return deferred.Promise;
        }

        public override void Logout()
        {
            if(FB.IsLoggedIn)
                FB.LogOut();
        }
        
        protected override void OnAccountBoundSuccess()
        {
            base.OnAccountBoundSuccess();
            // Reads the user id from the current SDK access token, which is set only after a
            // login.
            AnalyticEventUtils.BindFacebookAccount(AccessToken.CurrentAccessToken.UserId);
        }

        protected override IPromise<AccountAccessInfo> GetAccountAccessInfoDeffered()
        {
            // Relies on the provider returning a FacebookAccountAccessInfo. Any other type makes
            // the cast null and the assignments below throw.
            FacebookAccountAccessInfo accessInfo = AccountProvider.CreateAccountAccessInfo() as FacebookAccountAccessInfo;
            if(Application.isEditor)
            {
                accessInfo.UserId = "EDITOR_FACEBOOK_USER_ID";
                accessInfo.AccessToken = "EDITOR_FACEBOOK_ACCESS_TOKEN";
            }
            else
            {
                // Outside the editor, the values come straight from the SDK's current access
                // token.
                accessInfo.UserId = AccessToken.CurrentAccessToken.UserId;
                accessInfo.AccessToken = AccessToken.CurrentAccessToken.TokenString;
            }
            return Promise.FromValue((AccountAccessInfo)accessInfo);
        }

        protected override void LoginFailedFeedback()
        {
            // Shows a medium-sized cookie dialog with the localized Facebook failure text.
            DialogUtils.CreateCookie(LocalizationService.Current.Get("FACEBOOK_LOGIN_FAILED_HEADER", true),
                                    LocalizationService.Current.Get("FACEBOOK_LOGIN_FAILED_BODY", true),
                                    DialogUtils.CookieType.MED,
                                    string.Empty);
        }
    }
}
