// Stands in for the Facebook SDK for Unity (namespace Facebook.Unity): FB, AccessToken, ILoginResult, FacebookDelegate.
// There is no Facebook app here: nobody is ever logged in, and a login attempt answers "cancelled".
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = permissions;
        }

        /// <summary>The token of the logged-in user; null while nobody is logged in (always, here).</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    internal sealed class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>True once a login succeeded; a login never succeeds here.</summary>
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        /// <summary>No Facebook app to ask: the login answers "cancelled" and nobody is logged in.</summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            AccessToken.CurrentAccessToken = null;
            if (callback != null)
            {
                callback(new LoginResult { Cancelled = true, RawResult = "{\"cancelled\":true}" });
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }
    }
}
