// Stands in for UnityEngine.Social (the social platform that GooglePlayGames activates): nobody is signed in here,
// so sign-in fails, score and achievement reports call back false and the platform screens are only logged.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI: not signed in"); }

        public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI: not signed in"); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string id { get; }
        string userName { get; }
        void Authenticate(Action<bool> callback);
    }

    internal class LocalUser : ILocalUser
    {
        public bool authenticated { get { return false; } }
        public string id { get { return string.Empty; } }
        public string userName { get { return string.Empty; } }

        /// <summary>Sign-in always fails here.</summary>
        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("Social.localUser.Authenticate: sign-in not available");
            if (callback != null)
                callback(false);
        }
    }
}
