/*
 * Configures the Google Play Games platform without requesting a server auth code, then makes it
 * the active social platform.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace GameClient
{
    public class GooglePlayInit
    {
        public static void Initialize()
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
        }
    }
}
