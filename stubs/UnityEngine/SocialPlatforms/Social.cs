// Stand-in for the Unity engine (UnityEngine.Social, UnityEngine.SocialPlatforms): sign-in that never succeeds.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IScore
    {
        string userID { get; }
        int rank { get; }
        long value { get; }
    }

    public interface ILeaderboard
    {
        string id { get; set; }
        IScore[] scores { get; }
        void LoadScores(Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    // The user is never signed in: sign-in and score reports fail, and no scores or users are loaded.
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public string userName => string.Empty;
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social: sign-in requested; not signed in");
                callback?.Invoke(false);
            }
        }

        class Leaderboard : ILeaderboard
        {
            public string id { get; set; }
            public IScore[] scores { get; } = new IScore[0];
            public void LoadScores(Action<bool> callback)
            {
                Debug.Log("Social: scores of " + id + " requested; none loaded");
                callback?.Invoke(false);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social: score " + score + " for " + board + " not reported (not signed in)");
            callback?.Invoke(false);
        }

        public static ILeaderboard CreateLeaderboard() => new Leaderboard();

        public static void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            callback?.Invoke(new IUserProfile[0]);
        }
    }
}
