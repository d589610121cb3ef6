// Stands in for the Google Play Games plug-in (GooglePlayGames.*) and the Android binding types
// (Com.Google.Android.Gms.*) that the plug-in files in src/GooglePlayGames and src/Com name.
// Activation works; sign-in is not possible here (see UnityEngine.Social beside this file).
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;
        private static BasicApi.PlayGamesClientConfiguration configuration;

        public static bool DebugLogEnabled { get; set; }

        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration config)
        {
            configuration = config;
        }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null)
                instance = new PlayGamesPlatform();
            return instance;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }

    public enum CommonStatusCodes { }

    public enum ResponseStatus { }

    public class PlayerStats { }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation { }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration { }
}

namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }

    public class GoogleApiClient { }

    public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }

    public class Stats_LoadPlayerStatsResultObject { }
}
