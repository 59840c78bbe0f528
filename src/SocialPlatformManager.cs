/*
 * MonoBehaviour that signs the local user into Google Play Games through Unity's Social API,
 * reports scores to one leaderboard and opens the leaderboard UI. The first instance to run Start
 * becomes the static Instance and activates the platform; later instances do neither. Instance
 * stays null until that first Start runs.
 */
using UnityEngine;

public class SocialPlatformManager : MonoBehaviour {
	public delegate void GameServiceAuthStatusChange();
	public static event GameServiceAuthStatusChange OnGameServiceAuthStatusChange;

	[Header("Settings")]
	public bool showDebugLogs = false;

	private string _leaderboardID = GPGSIds.leaderboard_best_ninjas;

	private static SocialPlatformManager _instance;
	public static SocialPlatformManager Instance {
		get {
			return _instance;
		}
	}

	private bool _isAuthenticating = false;

	void Start() {
		if (_instance == null) {
			_instance =  this;
			Init();
		}
	}

	private void Init() {
		// Activate the Google Play Games platform
		GooglePlayGames.PlayGamesPlatform.Activate();
	}

	public void Authenticate() {
		// The flag blocks a second request while one is pending; the callback clears it whatever
		// the outcome.
		if (IsAuthenticated() || _isAuthenticating) {
			return;
		}

		_isAuthenticating = true;
		Social.localUser.Authenticate(ProcessAuthentication);
	}

	public bool IsAuthenticated() {
		return Social.Active.localUser.authenticated;
	}

	public void GameInittedToHomeScreen() {
		// Authenticate auto
		Authenticate();
	}

	private void ProcessAuthentication(bool success) {
		_isAuthenticating = false;
		if (success) {
			if (showDebugLogs) {
				Debug.Log("SocialPlatformManager: Authenticated!");
			}
		} else {
			if (showDebugLogs) {
				Debug.LogError("SocialPlatformManager: Failed to authenticate!");
			}
		}

		// Listeners are told of both success and failure and need IsAuthenticated to tell them
		// apart.
		if (OnGameServiceAuthStatusChange != null) {
			OnGameServiceAuthStatusChange.Invoke();
		}
	}

	public void ReportScore(long score) {
		Social.ReportScore(score, _leaderboardID, (bool successful) => {
			if (successful) {
				if (showDebugLogs) {
					Debug.Log("SocialPlatformManager: Reported score successfully");
				}
			} else {
				if (showDebugLogs) {
					Debug.Log("SocialPlatformManager: Failed to report score!");
				}
			}
		});
	}

	public void ShowLeaderboard() {
		Social.ShowLeaderboardUI();
	}
}
