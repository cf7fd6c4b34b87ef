/*
 * Static helpers for Game Center state, identity verification and account data. The identity
 * request goes through a persistent GameObject that holds a
 * GameCenterAuthenticationNativeDelegate. Here, the request feeds that delegate a locally built
 * result of four empty fields and an "not supported" error, so every callback fires synchronously
 * with that error. The promise-based wrappers feed this into the account service, and the linked
 * flag is only changed by MarkAsLinked and ResetLogin.
 */
using System.Collections;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.Accounts.GameCenter;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class GameCenterManager
    {
        /// <summary>
        /// Name given to the listener GameObject.
        /// </summary>
        protected static readonly string GameCenterAuthenticationNativeDelegate = "GameCenterAuthenticationNativeDelegate";
        
        protected static bool m_enabled = true;
        /// <summary>
        /// Backs LoggedIn. It is set only through MarkAsLinked and cleared by ResetLogin.
        /// </summary>
        protected static bool m_gameCenterLinked = false;

        /// <summary>
        /// Created on first use and kept across scene loads, so later requests reuse the same
        /// delegate component.
        /// </summary>
        protected static GameObject NativeListener = null;

        public static bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public static void MarkAsLinked()
        {
            m_gameCenterLinked = true;
        }

        public static bool LoggedIn
        {
            get
            {
                return m_gameCenterLinked;
            }
        }

        public static void ResetLogin()
        {
            m_gameCenterLinked = false;
        }

        public static string GameCenterId()
        {
            // Always returns an empty string, so any player id or analytics id built from it is
            // empty.
            return string.Empty;
        }

        public static void generateIdentityVerificationSignatureWithCompletionHandler(GameCenterAuthCallback callback)
        {
            if (null == NativeListener)
            {
                NativeListener = new GameObject(GameCenterAuthenticationNativeDelegate);
                Object.DontDestroyOnLoad(NativeListener);
                GameCenterAuthenticationNativeDelegate GCDelegate = NativeListener.AddComponent<GameCenterAuthenticationNativeDelegate>();
                // Adding to the callback field combines with any delegate already there. The
                // delegate clears the field after it fires, so normally only this callback is
                // attached.
                GCDelegate.Callback += callback;
            }
            else
            {
                GameCenterAuthenticationNativeDelegate GCDelegate = NativeListener.GetComponent<GameCenterAuthenticationNativeDelegate>();
                GCDelegate.Callback += callback;
            }
            // Builds one length-prefixed field. For example, "" gives "0:" and "abc" gives
            // "3:abc".
            System.Func<string, string> FormatString = (string source) =>
            {
                return string.Format("{0}:{1}", source.Length, source);
            };    
            // The message built here is "0:0:0:0:40:GameCenter authentication not supported!",
            // which parses into four empty fields and the error. It runs before this method
            // returns, so the callback has already fired.
            NativeListener.GetComponent<GameCenterAuthenticationNativeDelegate>().AuthenticationResult(FormatString(string.Empty) + FormatString(string.Empty) + FormatString(string.Empty) + FormatString(string.Empty) + FormatString("GameCenter authentication not supported!") );
        }

        /// <summary>
        /// Coroutine form: it copies the callback values into the caller's result object. Because
        /// the callback fires synchronously above, the wait loop normally ends without yielding.
        /// </summary>
        public static IEnumerator generateIdentityVerificationSignatureWithCompletionHandler_Async(GameCenterData result)
        {
            bool waitingForResult = true;
            generateIdentityVerificationSignatureWithCompletionHandler(new GameCenterAuthCallback((publicKeyUrl, signature, salt, timestamp, error) =>
            {
                result.publicKeyUrl = publicKeyUrl;
                result.signature = signature;
                result.salt = salt;
                result.timestamp = timestamp;
                result.error = error;
                waitingForResult = false;
            }));

            while(waitingForResult)
            {
                // Waits one frame per iteration until the callback has set the flag.
                yield return null;
            }
        }

        /// <summary>
        /// The promise resolves even when an error is reported. The error travels in the data for
        /// callers to check.
        /// </summary>
        public static IPromise<GameCenterData> GenerateIdentityVerificationSigantureDeferred()
        {
            var deferred = new Deferred<GameCenterData>();
            generateIdentityVerificationSignatureWithCompletionHandler(new GameCenterAuthCallback((publicKeyUrl, signature, salt, timestamp, error) =>
            {
                GameCenterData data = new GameCenterData();
                data.publicKeyUrl = publicKeyUrl;
                data.signature = signature;
                data.salt = salt;
                data.timestamp = timestamp;
                data.error = error;
                deferred.Succeed(data);
            }));
            return deferred.Promise;
        }

        public static IPromise<AccountAccessInfo> GetGameCenterAccountAccessInfoDeferred()
        {
            IAccountService service = ServiceProvider.Current.GetService<IAccountService>();
            GameCenterAccountProvider accountProvider = GetAccountProvider();
            // The recovery options object is created up front and filled in only after both
            // asynchronous steps finish.
            GameCenterAccountAccessInfo accountAccessInfo = accountProvider.CreateRecoveryOptions();

			// Waits for a session token before requesting the signature. The session value itself
			// is not used.
			return service.GetSessionTokenDeferred().ThenWaitFor(session => {
				return GenerateIdentityVerificationSigantureDeferred().Then(data => {
					if (!string.IsNullOrEmpty(data.error))
						throw new System.Exception(data.error);
					accountAccessInfo.PlayerId = GameCenterId();
					accountAccessInfo.PublicKeyUrl = data.publicKeyUrl;
					accountAccessInfo.Salt = data.salt;
					accountAccessInfo.Signature = data.signature;
					// long.Parse throws on an empty or non-numeric timestamp.
					accountAccessInfo.Timestamp = long.Parse(data.timestamp);
					accountAccessInfo.BundleId = AppInfo.Version.BundleIdentifier;
					return (AccountAccessInfo)accountAccessInfo;
				});
			});
        }

        /// <summary>
        /// Returns the first Game Center provider registered with the account service, or null if
        /// there is none.
        /// </summary>
        public static GameCenterAccountProvider GetAccountProvider()
        {
            AccountService service = ServiceProvider.Current.GetService<IAccountService>() as AccountService;
            foreach (var provider in service.AccountProviders)
            {
                if (provider is GameCenterAccountProvider)
                    return provider as GameCenterAccountProvider; ;
            }
            return null;
        }

        /// <summary>
        /// Resolves with the first associated account whose provider name equals the Game Center
        /// provider's name, or with null if none matches.
        /// </summary>
        public static IPromise<AccountInfo> GetAccountInfoDeferred()
        {
            AccountService accountService = ServiceProvider.Current.GetService<IAccountService>() as AccountService;
            GameCenterAccountProvider accountProvider = GetAccountProvider();
            return accountService.GetAssociatedAccountsDeferred().Then(accountList =>
            {
                AccountInfo matchedAccountInfo = null;
                for (int i = 0; i < accountList.Count; i++)
                {
                    if (accountList[i].AccountProvider.Name.Equals(accountProvider.Name))
                    {
                        matchedAccountInfo = accountList[i];
                        break;
                    }
                }
                return matchedAccountInfo;
            });
        }

        /// <summary>
        /// Argument order matches the field order parsed by GameCenterAuthenticationNativeDelegate.
        /// </summary>
        public delegate void GameCenterAuthCallback(string publicKeyUrl, string signature, string salt, string timestamp, string error);
        public class GameCenterData
        {
            public string publicKeyUrl;
            public string signature;
            public string salt;
            public string timestamp;
            public string error;
        }
    }
}
