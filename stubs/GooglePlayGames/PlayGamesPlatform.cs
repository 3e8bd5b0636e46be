// Stand-in for Google Play Games sign-in: signs in as the account named by PELRELIN_ACCOUNT (default "player1").
using System;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public bool requestIdToken;

        public class Builder
        {
            readonly PlayGamesClientConfiguration config = new PlayGamesClientConfiguration();

            /// <summary>
            /// Ignores forceRefresh and records nothing, unlike the Play Games builder, which marks
            /// the configuration to ask for a server auth code.
            /// </summary>
            public Builder RequestServerAuthCode(bool forceRefresh) => this;

            public Builder RequestIdToken()
            {
                config.requestIdToken = true;
                return this;
            }

            public PlayGamesClientConfiguration Build() => config;
        }
    }
}

namespace GooglePlayGames.BasicApi.Nearby
{
    public class NearbyPlaceholder { }
}

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;
        static PlayGamesPlatform instance;
        PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration();
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform { configuration = configuration };
        }

        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        // The token is the account name itself; the game server stand-in keeps one account per token.
        public string GetIdToken() => user.authenticated && configuration.requestIdToken ? user.id : null;

        class PlayGamesLocalUser : ILocalUser
        {
            public string userName { get; private set; } = string.Empty;
            public string id { get; private set; } = string.Empty;
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                var account = Environment.GetEnvironmentVariable("PELRELIN_ACCOUNT");
                userName = id = string.IsNullOrEmpty(account) ? "player1" : account;
                authenticated = true;
                if (DebugLogEnabled) UnityEngine.Debug.Log("PlayGamesPlatform: signed in as " + userName);
                // Always reports success, whereas a real Play Games sign-in can call back with
                // false.
                callback?.Invoke(true);
            }
        }
    }
}
