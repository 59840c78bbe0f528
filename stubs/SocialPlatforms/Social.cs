// Stand-in for the Unity engine's social API: UnityEngine.Social and UnityEngine.SocialPlatforms
// (ISocialPlatform, ILocalUser and the engine's own platform, Local). No game service is reached.
// The player is signed out: Authenticate answers false unless a test's own call to
// Local.AcceptSignIn(true) lets it sign in. ReportScore answers false while signed out; signed in, it
// records the score (Local.ReportedScores) and answers true. ShowLeaderboardUI shows nothing.
// Social.Active is the Local platform until something (a plug-in's Activate) sets another; a plug-in
// stand-in may derive from Local to share these hooks. FrameLoop.Reset signs out, forgets the reported
// scores and the test's AcceptSignIn, and makes Local the active platform again.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;

        static Social()
        {
            FrameLoop.AfterReset += () => s_Active = null;
        }

        public static ISocialPlatform Active
        {
            get
            {
                if (s_Active == null) s_Active = new Local();
                return s_Active;
            }
            set { s_Active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
    }

    public class Local : ISocialPlatform
    {
        static bool s_AcceptSignIn;
        static bool s_SignedIn; // one player, whichever platform asks
        static readonly List<KeyValuePair<string, long>> s_Reported = new List<KeyValuePair<string, long>>();

        readonly LocalUser m_User = new LocalUser();

        static Local()
        {
            FrameLoop.AfterReset += () =>
            {
                s_AcceptSignIn = false;
                s_SignedIn = false;
                s_Reported.Clear();
            };
        }

        // Test hook: whether a later Authenticate signs the player in (false until a test says so).
        public static void AcceptSignIn(bool accept)
        {
            s_AcceptSignIn = accept;
        }

        // Test hook: the scores reported while signed in, as (leaderboard id, score), oldest first.
        public static IList<KeyValuePair<string, long>> ReportedScores
        {
            get { return s_Reported.AsReadOnly(); }
        }

        public virtual ILocalUser localUser { get { return m_User; } }

        public virtual void ReportScore(long score, string board, Action<bool> callback)
        {
            bool sent = localUser.authenticated;
            if (sent) s_Reported.Add(new KeyValuePair<string, long>(board, score));
            if (callback != null) callback(sent);
        }

        public virtual void ShowLeaderboardUI() { }

        class LocalUser : ILocalUser
        {
            public bool authenticated { get { return s_SignedIn; } }

            public void Authenticate(Action<bool> callback)
            {
                s_SignedIn = s_AcceptSignIn;
                if (callback != null) callback(s_SignedIn);
            }
        }
    }
}
