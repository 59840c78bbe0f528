/*
 * Lazily created singleton that holds player preferences and the game's XML-driven data. Its
 * constructor reads PlayerPrefs for sound, music, debug output, player id, last-used data versions
 * and prompt flags. It then builds UserData, hands it to SlashManager and ThemeManager, and loads
 * level data and game settings. Data files go through LoadData, which tries an encrypted file
 * first when asked, then an encrypted resource, and parses the text into an XmlDocument.
 * Preference setters write to PlayerPrefs, and most raise an EventManager event, only when the
 * value actually changes. UpdateGameData reloads both data sets and raises change events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices;
using System.Xml;
using iSlash;

public class DataManager
{
	/// <summary>
	/// Binds to a native function linked into the player binary, which is how Unity exposes
	/// statically linked plugins.
	/// </summary>
	[DllImport("__Internal")]
	public static extern string LoadFromITunesDocuments(string filename);	

	private static DataManager _instance = null;
	/// <summary>
	/// Guards the lazy creation in Instance so concurrent first calls build a single DataManager.
	/// </summary>
	private static readonly object padlock = new object();

	private string _currentPlayerId;
	private UserData _userData;

	private bool _firstFrameSettingsInited = false;

	private Dictionary<String, LevelData[]> _levels;
	private BasicGameSettings _basicSettings;
	private ScoreSettings _scoreSettings;
	private PowerUpSettings _powerUpSettings;
	private SaveMeSettings _saveMeSettings;
	private DifficultySettings _difficultySettings;
	private PlayerXpSettings _playerXpSettings;
	private StoreSettings _storeSettings;
	private TutorialData[] _tutorialsData;

	private const string lastUsedLevelDataVerKey = "LastUsedLevelDataVersion";
	private const string lastUsedGameSettingsVerKey = "LastUsedGameSettingsVersion";
	/// <summary>
	/// A value of -1 means no version has been recorded. Any parsed version of 0 or more therefore
	/// counts as new the first time and is logged once.
	/// </summary>
	private int _lastUsedLevelDataVersion = -1;
	private int _lastUsedGameSettingsVersion = -1;

	private const string currentPlayerIdStoreKey = "CurrentPlayerId";
	private int _levelDataVersion;
	private int _settingsVersion;
	private int _priceDataVersion;

	private const string notificationsPermissionAskKey = "NotificationsPermissionAsk";
	private bool _notificationPermissionAsked;

	private bool _isSoundEnabled = true;
	private bool _isMusicEnabled = true;

	private const string storeReviewAskKey = "StoreReviewAsk";
	private bool _storeReviewAsked;

	private bool _isDebugOutputEnabled;

	private DataManager()
	{
		// A missing key counts as enabled. A stored int enables only when it equals 1, so 0 or any
		// other value disables.
		_isSoundEnabled = !PlayerPrefs.HasKey("SoundEnabled") || PlayerPrefs.GetInt("SoundEnabled") == 1;
		_isMusicEnabled = !PlayerPrefs.HasKey("MusicEnabled") || PlayerPrefs.GetInt("MusicEnabled") == 1;
		// Debug output can only be on in InternalTest builds, whatever the stored preference says.
		_isDebugOutputEnabled = Config.BUILD_TYPE == Config.BuildType.InternalTest && 
			(!PlayerPrefs.HasKey("DebugOutputEnabled") || PlayerPrefs.GetInt("DebugOutputEnabled") == 1);

		_currentPlayerId = PlayerPrefs.HasKey(currentPlayerIdStoreKey) ? PlayerPrefs.GetString(currentPlayerIdStoreKey) : UserData.guestPlayerName;

		_lastUsedLevelDataVersion = PlayerPrefs.HasKey(lastUsedLevelDataVerKey) ? PlayerPrefs.GetInt(lastUsedLevelDataVerKey) : -1;
		_lastUsedGameSettingsVersion = PlayerPrefs.HasKey(lastUsedGameSettingsVerKey) ? PlayerPrefs.GetInt(lastUsedGameSettingsVerKey) : -1;

		// GetString returns an empty string for a missing key, so an absent flag reads as false.
		_notificationPermissionAsked = PlayerPrefs.GetString(notificationsPermissionAskKey) == "1";

		_storeReviewAsked = PlayerPrefs.GetString(storeReviewAskKey) == "1";

		_userData = new UserData(_currentPlayerId, this);

		// UserData may settle on a different id than the one requested. This persists that id only
		// when it differs from the id read above.
		ChangeCurrentPlayerId(_userData.playerId);

		// inits settings using user's data
		SlashManager.Instance.InitWithUserData(_userData);
		ThemeManager.Instance.InitWithUserData(_userData);

		LoadAllData();
	}

	public static DataManager Instance
	{
		get
		{
			lock (padlock)
			{
				if (_instance == null)
				{
					_instance = new DataManager();
				}
				return _instance;
			}
		}
	}

	/// <summary>
	/// Repeat calls return immediately, so CheckVersionChanges runs once per DataManager.
	/// </summary>
	public void InitFirstFrameSettings()
	{
		if (_firstFrameSettingsInited)
		{
			return;
		}
		_firstFrameSettingsInited = true;

		CheckVersionChanges();
	}

	/// <summary>
	/// Compares by System.Version. For example, stored "1.2" against current "1.3" gives 1.2 &lt;
	/// 1.3, so "1.3" is written. A stored version that is equal or newer is left untouched.
	/// </summary>
	private void CheckVersionChanges()
	{
		// get the version number stored in player prefs.
		string lastInstalledVersion = PlayerPrefs.GetString("LAST_INSTALLED_VERSION");
		
		// constructs a Version object for current app version
		Version currentVersion = new Version(BundleInfo.version);
		
		// check version mismatch
		if (string.IsNullOrEmpty(lastInstalledVersion) || new Version(lastInstalledVersion) < currentVersion)
		{
			// update the version number in player prefs to current version
			PlayerPrefs.SetString("LAST_INSTALLED_VERSION", BundleInfo.version);
		}
	}
	
	private void LoadAllData()
	{
		LoadMainLevels();
		LoadGameSettings();
	}
	
#region User Data

	public UserData userData
	{
		get { return _userData; }
	}

	public void SaveUserData()
	{
		_userData.Save();
	}

#endregion

#region Current Player

	public string currentPlayerId
	{
		get { return _currentPlayerId; }
	}

	/// <summary>
	/// Writes the id only on a real switch. Save is not called here, so the value reaches disk
	/// whenever PlayerPrefs next flushes.
	/// </summary>
	private void ChangeCurrentPlayerId(string playerId)
	{
		if (_currentPlayerId == playerId)
		{
			return;
		}
		_currentPlayerId = playerId;
		PlayerPrefs.SetString(currentPlayerIdStoreKey, playerId);
	}
#endregion

#region Preferences

	/// <summary>
	/// Setting the same value returns early, with no PlayerPrefs write and no SoundStatusChanged
	/// event. The music and debug setters follow the same pattern.
	/// </summary>
	public bool isSoundEnabled
	{
		get
		{
			return _isSoundEnabled;
		}
		set
		{
			if (_isSoundEnabled == value)
			{
				return;
			}
			_isSoundEnabled = value;

			PlayerPrefs.SetInt("SoundEnabled", value ? 1 : 0);
			PlayerPrefs.Save();

			EventManager.SoundStatusChanged(value);
		}
	}

	public bool isMusicEnabled
	{
		get 
		{ 
			return _isMusicEnabled; 
		}
		set
		{
			if (_isMusicEnabled == value)
			{
				return;
			}
			_isMusicEnabled = value;

			PlayerPrefs.SetInt("MusicEnabled", value ? 1 : 0);
			PlayerPrefs.Save();

			EventManager.MusicStatusChanged(value);
		}
	}

	/// <summary>
	/// The setter does not check the build type. The constructor's InternalTest check is applied
	/// only when the next DataManager is created.
	/// </summary>
	public bool isDebugOutputEnabled
	{
		get { return _isDebugOutputEnabled; }
		set
		{
			if (_isDebugOutputEnabled == value)
			{
				return;
			}
			_isDebugOutputEnabled = value;

			PlayerPrefs.SetInt("DebugOutputEnabled", value ? 1 : 0);
			PlayerPrefs.Save();

			EventManager.DebugOutputStatusChanged(value);
		}
	}
#endregion

#region Tutorials

	public TutorialData[] tutorialsData
	{
		get { return _tutorialsData; }
	}

	/// <summary>
	/// Nodes whose parsed name is null are dropped. An empty node list only logs a warning and
	/// leaves _tutorialsData as it was.
	/// </summary>
	private void SetTutorials(XmlNodeList tutorials)
	{
		int tutorialCount = tutorials.Count;
		if (tutorialCount == 0)
		{
			Debug.LogWarning("Tutorial XML is empty!");
			return;
		}

		var list = new List<TutorialData>();
		for (int i = 0 ; i < tutorialCount ; i++)
		{
			TutorialData data = new TutorialData(tutorials[i]);
			if (data != null && data.name != null)
			{
				list.Add(data);
			}
		}
		_tutorialsData = list.ToArray();
	}

#endregion

#region Load & PreProcess & Utility

	/// <summary>
	/// Both attempts read "Data/" plus the filename with the same second argument. If the first
	/// attempt yields nothing, or yields text that fails to parse, control falls through to the
	/// resource copy. When neither source works, the method logs and returns null.
	/// </summary>
	private XmlDocument LoadData(string filename, bool forceToLoadFromPersistantDir = false)
	{
		XmlDocument xmlDoc = null;

		if (xmlDoc == null && forceToLoadFromPersistantDir)
		{
			string xmlText = Ixtefen.FileUtils.LoadEncryptedFile("Data/" + filename, UserDData.GP22());
			if (xmlText != null)
			{
				xmlDoc = CreateXMLDocument(xmlText);
			}
		}

		if (xmlDoc == null)
		{
			string xmlText = Ixtefen.FileUtils.LoadEncryptedResources("Data/" + filename, UserDData.GP22());
			if (xmlText != null)
			{
				xmlDoc = CreateXMLDocument(xmlText);
			}
		}
		
		if (xmlDoc == null)
		{
			Debug.LogError("File Corrupted: "+filename);
			return null;
		}
		
		return xmlDoc;
	}
	
	private XmlDocument CreateXMLDocument(string xmlText)
	{
		XmlDocument xmldoc = new XmlDocument();
		// Clearing the resolver stops the parser from fetching external resources, such as DTDs,
		// that the text might reference.
		xmldoc.XmlResolver = null;
		try
		{
			xmldoc.LoadXml(xmlText);
		}
		catch (Exception e)
		{
			Debug.LogWarning("XML Parse Error: " + e);
			return null;
		}

		return xmldoc;
	}

	/// <summary>
	/// Matches by substring, checking the level data name first, so a name containing both
	/// configured names reports LevelData.
	/// </summary>
	private string GetDataFileNameForAnalytics(string fileName)
	{
		if (fileName.Contains(Config.levelDataFilename))
		{
			return "LevelData";
		}
		if (fileName.Contains(Config.gameSettingsFilename))
		{
			return "GameSettings";
		}
		return "[None]";
	}
#endregion

#region Update Game Data

	/// <summary>
	/// Reloads from the same sources as startup. LevelDataChanged and GameSettingsChanged are
	/// raised even when a load fails and the old data is kept.
	/// </summary>
	public void UpdateGameData()
	{
		UpdateMainLevels();
		UpdateGameSettings();
	}
#endregion


#region Levels

	/// <summary>
	/// Returns false, keeping any earlier levels, when the file can't be loaded or has no lvl
	/// elements. Otherwise the children of each lvl element become one LevelData, and the new array
	/// replaces the main-level entry in _levels.
	/// </summary>
	private bool LoadMainLevels()
	{
		XmlDocument xmlDoc = LoadData(Config.levelDataFilename);
		if (xmlDoc == null)
		{
			return false;
		}

		XmlNodeList levelNodes = xmlDoc.GetElementsByTagName("lvl");
		if (levelNodes.Count == 0)
		{
			Debug.LogError("[Main Levels] XML is empty!");
			return false;
		}

		XmlNodeList levelVersion = xmlDoc.GetElementsByTagName("version");
		// Without a version element, _levelDataVersion keeps its previous value, which is 0 on a
		// first load.
		if (levelVersion != null && levelVersion.Count > 0)
		{
			_levelDataVersion = int.Parse(levelVersion[0].InnerText);
		}
		// For example, a stored 3 and a file version 4 log "GameData:LevelData:StartedUsing:Ver4"
		// and store 4. A reload that still reads 4 logs nothing.
		if (_lastUsedLevelDataVersion < _levelDataVersion)
		{
			AnalyticsManager.LogEvent("GameData:"+GetDataFileNameForAnalytics(Config.levelDataFilename)+":StartedUsing:Ver"+_levelDataVersion);
			PlayerPrefs.SetInt(lastUsedLevelDataVerKey, _levelDataVersion);
			PlayerPrefs.Save();
			_lastUsedLevelDataVersion = _levelDataVersion;
		}

		int levelCount = levelNodes.Count;
		if (_levels == null)
		{
			_levels = new Dictionary<string, LevelData[]>();
		}
		
		LevelData[] newLevels = new LevelData[levelCount];
		for (int i = 0 ; i < levelCount ; i++)
		{
			newLevels[i] = new LevelData(levelNodes[i].ChildNodes);
		}
		_levels[Level.mainLevelKey] = newLevels;

		// Tutorials come from the same file as the levels, so each level reload also rebuilds
		// them.
		XmlNodeList tutorialNodes = xmlDoc.GetElementsByTagName("tutorialData");
		if (tutorialNodes != null)
		{
			SetTutorials(tutorialNodes);
		}

		return true;
	}

	/// <summary>
	/// Returns null for an unknown level set key.
	/// </summary>
	public LevelData[] GetLevels(String levelSetKey)
	{
		return _levels.ContainsKey(levelSetKey) ? _levels[levelSetKey] : null;
	}
	
	private void UpdateMainLevels()
	{
		LoadMainLevels();
		EventManager.LevelDataChanged();
	}
#endregion


#region Game Settings

	/// <summary>
	/// Only the first gameSettings element is read. Each child is dispatched by element name, and
	/// unknown names are ignored. A section missing from the file leaves its earlier value in
	/// place.
	/// </summary>
	private bool LoadGameSettings()
	{
		XmlDocument xmlDoc = LoadData(Config.gameSettingsFilename);
		if (xmlDoc == null)
		{
			return false;
		}

		XmlNodeList gameSettingsNode = xmlDoc.GetElementsByTagName("gameSettings");

		foreach (XmlNode childNode in gameSettingsNode[0].ChildNodes)
		{
			switch (childNode.Name){
			case "versions":
				SetSettingsVersions(childNode.ChildNodes);
				break;
				
			case "basicSettings":
				SetBasicSettings(childNode.ChildNodes);
				break;
				
			case "scoreSettings":
				SetScoreSettings(childNode.ChildNodes);
				break;
				
			case "saveMeSettings":
				SetSaveMeSettings(childNode.ChildNodes);
				break;

			case "difficultySettings":
				SetDifficultySettings(childNode.ChildNodes);
				break;

			case "playerXpSettings":
				SetPlayerXpSettings(childNode.ChildNodes);
				break;

			case "powerUpSettings":
				_powerUpSettings = new PowerUpSettings(childNode.ChildNodes);
				break;

			case "themeSettings":
				ThemeManager.Instance.SetSettings(childNode.ChildNodes);
				break;

			case "slashSettings":
				SlashManager.Instance.SetSettings(childNode.ChildNodes);
				break;

			case "storeSettings":
				_storeSettings = new StoreSettings(childNode.ChildNodes);
				break;

			// Inside vGoodSettings, only the slashes, themes and coinPacks children are routed to
			// VGoodManager; any others are skipped.
			case "vGoodSettings":
				foreach (XmlNode n in childNode.ChildNodes)
				{
					VGoodManager vgMan = VGoodManager.Instance;
					switch (n.Name)
					{
					case "slashes":
						vgMan.SetVGoods(VGoodManager.SlashesKey, n.ChildNodes);
						break;
					case "themes":
						vgMan.SetVGoods(VGoodManager.ThemesKey, n.ChildNodes);
						break;
					case "coinPacks":
						vgMan.SetCoinPackSettings(n.ChildNodes);
						break;
					}
				}
				break;
			}

		}

		// Runs after the loop, so the versions section can sit anywhere among the children.
		// Logging and persisting work as for level data.
		if (_lastUsedGameSettingsVersion < _settingsVersion)
		{
			AnalyticsManager.LogEvent("GameData:"+GetDataFileNameForAnalytics(Config.gameSettingsFilename)+":StartedUsing:Ver"+_settingsVersion);
			PlayerPrefs.SetInt(lastUsedGameSettingsVerKey, _settingsVersion);
			PlayerPrefs.Save();
			_lastUsedGameSettingsVersion = _settingsVersion;
		}

		return true;
	}

	private void UpdateGameSettings()
	{
		LoadGameSettings();
		EventManager.GameSettingsChanged();
	}

	/// <summary>
	/// Only the settings and price children are read; a version missing from the file keeps its
	/// previous value.
	/// </summary>
	private void SetSettingsVersions(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("Version XML is empty!");
			return;
		}
		
		foreach (XmlNode node in nodeList)
		{
			string nodeName = node.Name;
			switch (nodeName){
			case "settings":
				_settingsVersion = int.Parse(node.InnerText);
				break;
				
			case "price":
				_priceDataVersion = int.Parse(node.InnerText);
				break;
			}
		}
	}

	public int settingsVersion { get{ return _settingsVersion; } }
	public int priceDataVersion { get{ return _priceDataVersion; } }
	public int levelDataVersion { get{ return _levelDataVersion; } }

	/// <summary>
	/// An empty section logs an error and keeps the previous settings object. The score, SaveMe,
	/// difficulty and XP setters below follow the same pattern.
	/// </summary>
	private void SetBasicSettings(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("Basic Settings XML is empty!");
			return;
		}
		
		_basicSettings = new BasicGameSettings(nodeList);
	}
	public BasicGameSettings basicSettings { get{ return _basicSettings; } }

	private void SetScoreSettings(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("Score Settings XML is empty!");
			return;
		}
		
		_scoreSettings = new ScoreSettings(nodeList);
	}
	public ScoreSettings scoreSettings { get{ return _scoreSettings; } }

	private void SetSaveMeSettings(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("SaveMe Settings XML is empty!");
			return;
		}
		
		_saveMeSettings = new SaveMeSettings(nodeList);
	}
	public SaveMeSettings saveMeSettings { get{ return _saveMeSettings; } }

	private void SetDifficultySettings(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("Difficulty Settings XML is empty!");
			return;
		}

		_difficultySettings = new DifficultySettings(nodeList);
	}
	public DifficultySettings difficultySettings { get{ return _difficultySettings; } }


	private void SetPlayerXpSettings(XmlNodeList nodeList)
	{
		int nodeCount = nodeList.Count;
		if (nodeCount == 0)
		{
			Debug.LogError("Player Xp Settings XML is empty!");
			return;
		}
		
		_playerXpSettings = new PlayerXpSettings(nodeList);
	}
	public PlayerXpSettings playerXpSettings { get{ return _playerXpSettings; } }

	public PowerUpSettings powerUpSettings { get{ return _powerUpSettings; } }

	public StoreSettings storeSettings { get{ return _storeSettings; } }

#endregion

#region Fields - Singles

	/// <summary>
	/// Stored as the string "1" or "0" to match how the constructor reads it back, and saved
	/// immediately.
	/// </summary>
	public bool notificationPermissionAsked
	{
		get { return _notificationPermissionAsked; }
		set 
		{
			if (_notificationPermissionAsked == value)
			{
				return;
			}
			_notificationPermissionAsked = value;
			
			PlayerPrefs.SetString(notificationsPermissionAskKey, _notificationPermissionAsked ? "1":"0");
			PlayerPrefs.Save();
		}
	}

	public bool storeReviewAsked 
	{
		get { return _storeReviewAsked; }
		set 
		{
			if (_storeReviewAsked == value)
			{
				return;
			}
			_storeReviewAsked = value;
			
			PlayerPrefs.SetString(storeReviewAskKey, _storeReviewAsked ? "1":"0");
			PlayerPrefs.Save();
		}
	}

#endregion
}
