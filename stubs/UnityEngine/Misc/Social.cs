// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the platform's game services
// (Game Center / Play Games) are not rebuilt: the local user is never signed in, reports answer false and the
// leaderboard and achievement screens show nothing.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online = 0,
        OnlineAndAway = 1,
        OnlineAndBusy = 2,
        Offline = 3,
        Playing = 4,
    }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public string userName => "";
            public string id => "";
            public UserState state => UserState.Offline;
            public Texture2D image => null;
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }

        static readonly LocalUser s_LocalUser = new LocalUser();

        public static ILocalUser localUser => s_LocalUser;

        public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);

        public static void ShowLeaderboardUI() { }

        public static void ShowAchievementsUI() { }
    }
}
