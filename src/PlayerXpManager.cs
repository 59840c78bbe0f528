/// <summary>
/// Tracks player XP and level in the shared UserData against the per-level table in
/// PlayerXpSettings, where each entry holds the XP step that reaches that level from the one below.
/// UserData keeps the cumulative XP, the cumulative XP at which the current level began, and the
/// next step. The singleton repairs missing level data when created. PlayerGetScore adds XP and
/// lets UpdatePlayerLevel advance, then saves once and raises a change event.
/// </summary>
public class PlayerXpManager {
	private static PlayerXpManager _instance = null;
	private static readonly object padlock = new object();

	private UserData _userData;
	private PlayerXpSettings _playerLevelSettings;

	private PlayerXpManager () {
		DataManager dm = DataManager.Instance;

		_userData = dm.userData;
		_playerLevelSettings = dm.playerXpSettings;

		UpdateCurrentPlayerStatus(true);
	}

	public static PlayerXpManager Instance {
		get {
			lock (padlock) {
				if (_instance == null) {
					_instance = new PlayerXpManager();
				}
				return _instance;
			}
		}
	}

	public long playerLevel { get { return _userData.playerLevel; } }

	public long xp { get { return _userData.playerXp; } }

	/// <summary>
	/// Progress through the current level as a fraction: a level starting at 100 XP with a 50 step
	/// and 125 XP gives 0.5. A non-positive step gives 0.
	/// </summary>
	public float xpPercentForNextLevel {
		get {
			long nextLevelXp = _userData.xpToEarnToUnlockNextPlayerLevel;
			if (nextLevelXp <= 0)
				return 0;

			long currentLevelXp = _userData.totalXpToUnlockCurrentPlayerLevel;
			return ((float)(_userData.playerXp - currentLevelXp) / nextLevelXp);
		}
	}

	private void UpdateCurrentPlayerStatus(bool saveToUserData) {
		bool dataUpdated = false;
		// A level of zero or less restarts at level 1 with no XP. A bad step is re-read and
		// written only if the table has the next level.
		if (_userData.playerLevel <= 0) {
			_userData.SetPlayerLevel(1, false);
			_userData.SetPlayerXp(0, false);
			_userData.SetTotalXpToUnlockCurrentPlayerLevel(0, false);
			_userData.SetXpToEarnToUnlockNextPlayerLevel(XpToUnlockLevel(2), false);
			dataUpdated = true;
		} else if (_userData.xpToEarnToUnlockNextPlayerLevel <= 0) { // imposible situation
			long newXp = XpToUnlockLevel(_userData.playerLevel + 1);
			if (newXp > 0) {
				_userData.SetXpToEarnToUnlockNextPlayerLevel(newXp, false);
				dataUpdated = true;
			}
		}

		if (saveToUserData && dataUpdated)
			_userData.Save();
	}

	public bool PlayerGetScore(int score, bool saveToUserData, bool silence = false) {
		if (_userData == null)
			return false;

		long currentXp = _userData.playerXp;
		// The cast truncates toward zero, so score 7 times 0.5 adds 3. When nothing is added, the
		// method returns false without saving or raising the event.
		long newXp = currentXp + (long)(score * _playerLevelSettings.scoreMultiplierForPlayerXp);
		if (currentXp != newXp) {
			_userData.SetPlayerXp(newXp, false);
			UpdatePlayerLevel(false);
			if (saveToUserData) {
				_userData.Save();
			}

			if (!silence) {
				EventManager.PlayerXpChanged();
			}

			return true;
		}

		return false;
	}

	private bool UpdatePlayerLevel(bool saveUserData) {
		long playerLevel = _userData.playerLevel;
		long newLevel = playerLevel;

		long currentLevelXp = _userData.playerXp - _userData.totalXpToUnlockCurrentPlayerLevel;
	
		// Spends one step per pass while the remaining XP covers it. Start 0, step 100, 250 XP and
		// steps 120 and 200 for levels 3 and 4 end at level 3, with 30 XP left and a start of 220.
		// A missing entry returns -1 and ends the loop.
		for (; ; ) {
			long xpToEarnToUnlockANewLevel = _userData.xpToEarnToUnlockNextPlayerLevel;
			if (xpToEarnToUnlockANewLevel > 0 && xpToEarnToUnlockANewLevel <= currentLevelXp) {
				newLevel++;
				currentLevelXp -= xpToEarnToUnlockANewLevel;
				_userData.SetTotalXpToUnlockCurrentPlayerLevel(_userData.totalXpToUnlockCurrentPlayerLevel + xpToEarnToUnlockANewLevel, false);
				_userData.SetXpToEarnToUnlockNextPlayerLevel(XpToUnlockLevel(newLevel + 1), false);
			} else
				break;
		}

		if (newLevel != playerLevel) {
			_userData.SetPlayerLevel(newLevel, false);
			if (saveUserData) {
				_userData.Save();
			}

			return true;
		}

		return false;
	}

	private long XpToUnlockLevel(long level) {
		if (_playerLevelSettings.playerXps != null) {
			foreach (PlayerXpSettings.PlayerXp userXp in _playerLevelSettings.playerXps) {
				if (userXp.level == level)
					return userXp.xp;
			}
		}
		return -1;
	}

	public int Reward(long level) {
		if (_playerLevelSettings.playerXps != null) {
			foreach (PlayerXpSettings.PlayerXp userXp in _playerLevelSettings.playerXps) {
				if (userXp.level == level)
					return userXp.reward;
			}
		}
		return -1;
	}

	private void OnGameSettingsChanged() {
		UpdateCurrentPlayerStatus(true);
	}

	private void OnEnable() {
		EventManager.OnGameSettingsChanged += OnGameSettingsChanged;
	}

	private void OnDisable() {
		UnsubscribeEvent();
	}

	private void OnDestroy() {
		UnsubscribeEvent();
	}

	private void UnsubscribeEvent() {
		EventManager.OnGameSettingsChanged -= OnGameSettingsChanged;
	}
}
