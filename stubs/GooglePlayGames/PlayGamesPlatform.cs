// Stand-in for the Google Play Games plug-in's platform (GooglePlayGames.PlayGamesPlatform). Plain:
// Activate makes it the active social platform (UnityEngine.Social.Active). It is the engine
// stand-in's Local platform under another name, so the player stays signed out unless a test's own
// call (Local.AcceptSignIn(true)) lets Authenticate sign in, and scores reported while signed in are
// recorded in Local.ReportedScores. It shows no leaderboard; it counts the calls to show one.
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static PlayGamesPlatform _instance;

        static PlayGamesPlatform()
        {
            FrameLoop.AfterReset += () => leaderboardUIShownCount = 0;
        }

        // Test hook: how many times the leaderboard was asked to show.
        public static int leaderboardUIShownCount { get; private set; }

        public static void Activate()
        {
            if (_instance == null)
                _instance = new PlayGamesPlatform();
            Social.Active = _instance;
        }

        public override void ShowLeaderboardUI()
        {
            leaderboardUIShownCount++;
        }
    }
}
