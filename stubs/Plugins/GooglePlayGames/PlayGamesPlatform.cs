// Stands in for the Google Play Games plugin for Unity (namespaces GooglePlayGames, GooglePlayGames.BasicApi).
// There are no Google Play services here: the local user is never signed in, an authentication answers "not
// signed in", and there is no server auth code.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        readonly bool mRequestServerAuthCode;
        readonly bool mForceRefresh;

        PlayGamesClientConfiguration(Builder builder)
        {
            mRequestServerAuthCode = builder.HasRequestServerAuthCode();
            mForceRefresh = builder.IsForcingRefresh();
        }

        public bool IsRequestingAuthCode { get { return mRequestServerAuthCode; } }
        public bool IsForcingRefresh { get { return mForceRefresh; } }

        public class Builder
        {
            bool mRequestAuthCode = false;
            bool mForceRefresh = false;

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                mRequestAuthCode = true;
                mForceRefresh = forceRefresh;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
            }

            internal bool HasRequestServerAuthCode() { return mRequestAuthCode; }
            internal bool IsForcingRefresh() { return mForceRefresh; }
        }
    }
}

namespace GooglePlayGames
{
    /// <summary>The Play Games social platform; Activate() makes it Social.Active.</summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
            public void Authenticate(Action<bool, string> callback) { if (callback != null) callback(false, "Google Play Games services are not available"); }
            public bool authenticated { get { return false; } }
            public bool underage { get { return false; } }
            public IUserProfile[] friends { get { return new IUserProfile[0]; } }
            public string userName { get { return string.Empty; } }
            public string id { get { return string.Empty; } }
            public bool isFriend { get { return false; } }
            public UserState state { get { return UserState.Offline; } }
            public Texture2D image { get { return null; } }
        }

        static volatile PlayGamesPlatform sInstance;
        static PlayGamesClientConfiguration sConfiguration = PlayGamesClientConfiguration.DefaultConfiguration;

        readonly ILocalUser mLocalUser = new LocalUser();
        readonly PlayGamesClientConfiguration mConfiguration;

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            mConfiguration = configuration;
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (sInstance != null)
            {
                Debug.LogWarning("PlayGamesPlatform already initialized. Ignoring this call.");
                return;
            }
            sConfiguration = configuration;
            sInstance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (sInstance == null)
                {
                    InitializeInstance(sConfiguration);
                }
                return sInstance;
            }
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return mLocalUser; } }

        public bool IsAuthenticated() { return mLocalUser.authenticated; }

        /// <summary>
        /// SignOut does nothing in this stub, where the plugin signs the user out of Play Games.
        /// </summary>
        public void SignOut() { }

        /// <summary>Only a signed-in user has a server auth code; nobody signs in here.</summary>
        public string GetServerAuthCode()
        {
            return null;
        }

        public void Authenticate(ILocalUser user, Action<bool> callback) { user.Authenticate(callback); }
        public void Authenticate(ILocalUser user, Action<bool, string> callback) { user.Authenticate(callback); }
        /// <summary>
        /// ShowAchievementsUI and ShowLeaderboardUI show nothing in this stub, where the plugin
        /// opens the Play Games achievements or leaderboard screen.
        /// </summary>
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        /// <summary>
        /// Reporting achievement progress or a score sends nothing here and always answers false,
        /// where the plugin submits it to Play Games and reports whether that worked.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
    }
}
