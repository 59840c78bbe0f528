/*
 * Keeps one player's saved profile as an XML document. It loads the profile by player id and
 * mirrors each known element into a typed field. Load walks the root's children and passes each
 * known section to a parser, which fills the fields and keeps a reference to that section's
 * element. Most setters then skip unchanged values, update the field, and update or create the
 * matching child element through ChangeNodeValue. They can also call Save, which writes the whole
 * document to a file named from the current player id. When no readable file exists, the
 * constructor builds a fresh document with a guest identity and empty sections.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Duello;

public class UserData
{
	private DataManager _dataManager;
	
	private string _userName;
	private string _password;
	private string _playerId;
	private string _displayName;
	private string _facebookId;
	
	private string _playerGender;
		
	private string _lastPlayedGameVersion;
	
	private long _playerBestScore;
	private long _playerLevel;
	private long _playerXp;
	private long _xpToEarnToUnlockNextPlayerLevel;
	private long _totalXpToUnlockCurrentPlayerLevel;
	private float _maxReachedMeters;
	
	private string _selectedThemeId;
	private string _selectedSlashId;

	private bool _didRegisterUserName;	
	private bool _isTestUser;

	private int _hardCoin;
	private int _softCoin;
	private bool _didSpendMoney;
	private bool _didSeeHowToPlay;
	private int _bonusMissCountForReminder;
	private int _coinMissCountForReminder;
	private int _gameOverCount;
	
	/// <summary>
	/// Bonus counts reach the XML only when SetStatisticsData(bool) runs; BonusUsed changes this
	/// dictionary in memory only.
	/// </summary>
	private Dictionary<BonusType, int> _bonusUseCounts = new Dictionary<BonusType, int>();
	/// <summary>
	/// Virtual good counts keyed by id. Each id is also the element name under VGoods, so ids must
	/// be valid XML element names.
	/// </summary>
	private Dictionary<string, int> _vGoods = new Dictionary<string, int>();
	/// <summary>
	/// Seen ids are stored as empty elements under SeenVGoods, named by the id.
	/// </summary>
	private List<string> _seenVGoods = new List<string>();
	
	/// <summary>
	/// -1 means no news seen yet; an empty LastSeenNewsId element also loads as -1.
	/// </summary>
	private int _lastSeenNewsId = -1;
	
	/// <summary>
	/// Created in the constructor rather than here, so it stays null when the constructor returns
	/// early on an empty player id.
	/// </summary>
	private List<string> _completedTutorials;

	private bool _isDisposed;
	
	/// <summary>
	/// The live document that Save serializes. The node fields below point at its section elements,
	/// so setters can write without searching the root. A new profile has no seenVGoodsNode,
	/// statisticsNode or bonusUseCountNode; these are created when first needed.
	/// </summary>
	private XmlDocument xmlDoc;
	private XmlNode rootNode;
	private XmlNode playerNode;
	private XmlNode playerStatusNode;
	private XmlNode playerSettingsNode;
	private XmlNode playerInfoNode;
	private XmlNode resourcesNode;
	private XmlNode vGoodsNode;
	private XmlNode seenVGoodsNode;
	private XmlNode completedTutorialNode;
	private XmlNode statisticsNode;
	private XmlNode bonusUseCountNode;
	
	public static readonly string guestPlayerName = "guest";
	
	public UserData (string playerId, DataManager aDataManager)
	{
		// A null or empty id returns with the document still null, so later Save calls do nothing.
		if (string.IsNullOrEmpty(playerId))
		{
			return;
		}
		
		_dataManager = aDataManager;
		_completedTutorials = new List<string>();
		
		// Load fills the fields and section nodes from the file. It returns false when the file
		// has no content or does not parse.
		bool success = Load(playerId);
		if (!success)
		{
			xmlDoc = new XmlDocument();
			rootNode = xmlDoc.CreateNode (XmlNodeType.Element, "UserData", string.Empty);
			xmlDoc.AppendChild (rootNode);
			
			// The Player element must exist before the setters below, because ChangeNodeValue
			// writes their values into playerNode.
			playerNode = xmlDoc.CreateNode (XmlNodeType.Element, "Player", string.Empty);
			rootNode.AppendChild (playerNode);
			
			// The new profile records its id as guestPlayerName rather than the playerId argument,
			// so Save writes to GetFilename("guest"). The false flags defer writing until the
			// single Save at the end.
			SetPlayerId(guestPlayerName, false);
			SetDisplayName(guestPlayerName, false);
			SetUserName(Utils.RandomUserName(), false);
			SetPassword(Utils.RandomPassword(), false);
			
			playerStatusNode = xmlDoc.CreateNode (XmlNodeType.Element, "PlayerStatus", string.Empty);
			rootNode.AppendChild (playerStatusNode);
			
			playerSettingsNode = xmlDoc.CreateNode (XmlNodeType.Element, "PlayerSettings", string.Empty);
			rootNode.AppendChild (playerSettingsNode);
			
			playerInfoNode = xmlDoc.CreateNode (XmlNodeType.Element, "PlayerInfo", string.Empty);
			rootNode.AppendChild (playerInfoNode);
			
			resourcesNode = xmlDoc.CreateNode (XmlNodeType.Element, "Resources", string.Empty);
			rootNode.AppendChild (resourcesNode);
			
			vGoodsNode = xmlDoc.CreateNode (XmlNodeType.Element, "VGoods", string.Empty);
			rootNode.AppendChild (vGoodsNode);
			
			completedTutorialNode = xmlDoc.CreateNode (XmlNodeType.Element, "CompletedTutorials", string.Empty);
			rootNode.AppendChild (completedTutorialNode);
			
			Save();
		}
		
		// Runs on both the loaded and the new path. A profile last saved by an older build has its
		// LastPlayedVersion raised and saved.
		CheckVersionChanges();
	}
	
	/// <summary>
	/// Dispose only sets a flag; no file or document is released here.
	/// </summary>
	~UserData()
	{
		Dispose();
	}
	
	public void Dispose()
	{
		// A second call returns at this guard.
		if (_isDisposed)
		{
			return;
		}
		
		_isDisposed = true;
	}
	
	private void CheckVersionChanges()
	{
		// System.Version compares each component numerically, so "1.9" is less than "1.10". The
		// Version constructor throws on text it cannot parse, such as an empty LastPlayedVersion
		// element.
		if (_lastPlayedGameVersion == null || new Version(_lastPlayedGameVersion) < new Version(BundleInfo.version))
		{
			SetLastPlayedVersion(BundleInfo.version, true);
		}
	}
	
	public string playerId
	{
		get
		{
			return _playerId;
		}
	}
	
	/// <summary>
	/// Setters share one pattern. An equal value returns without touching the XML or saving.
	/// Otherwise they update the field, then the element, then the file when save is true. Callers
	/// that batch several changes pass false and call Save once.
	/// </summary>
	private void SetPlayerId(string playerId, bool save = true)
	{
		if (_playerId == playerId)
		{
			return;
		}
		
		_playerId = playerId;
		ChangeNodeValue(playerNode, "PlayerId", playerId);
		
		if (save)
		{
			Save();
		}
	}
	
	public string displayName
	{
		get
		{
			return _displayName;
		}
	}
	
	private void SetDisplayName(string displayName, bool save = true)
	{
		if (_displayName == displayName)
		{
			return;
		}
		
		_displayName = displayName;
		ChangeNodeValue(playerNode, "DisplayName", displayName);
		
		if (save)
		{
			Save();
		}
	}
	
	public string userName
	{
		get
		{
			return _userName;
		}
	}
	
	private void SetUserName(string userName, bool save = true)
	{
		if (_userName == userName)
		{
			return;
		}
		
		_userName = userName;
		ChangeNodeValue(playerNode, "UserName", userName);
		
		if (save)
		{
			Save();
		}
	}
	
	public string password
	{
		get
		{
			return _password;
		}
	}
	
	private void SetPassword(string password, bool save = true)
	{
		if (_password == password)
		{
			return;
		}
		
		_password = password;
		ChangeNodeValue(playerNode, "Password", password);
		
		if (save)
		{
			Save();
		}
	}
	
	public string facebookId
	{
		get
		{
			return _facebookId;
		}
	}
	
	private void SetFacebookId(string facebookId, bool save = true)
	{
		if (_facebookId == facebookId)
		{
			return;
		}
		
		_facebookId = facebookId;
		ChangeNodeValue(playerNode, "FacebookId", facebookId);
		
		if (save)
		{
			Save();
		}
	}
	
	public bool HasLinkedFBAccount()
	{
		// An empty FacebookId element loads as an empty string and counts as not linked.
		return !string.IsNullOrEmpty(_facebookId);
	}
	
	public bool didRegisterUserName
	{
		get
		{
			return _didRegisterUserName;
		}
		set
		{
			// This property setter always saves when the value changes.
			if (_didRegisterUserName != value)
			{
				_didRegisterUserName = value;
				ChangeNodeValue(playerNode, "DidRegisterUserName", value);
				Save();
			}
		}
	}
	
	public bool isTestUser
	{
		get
		{
			return _isTestUser;
		}
	}
	
	private void SetTestUser(bool enabled, bool save = true)
	{
		if (_isTestUser == enabled)
		{
			return;
		}
		
		_isTestUser = enabled;
		ChangeNodeValue(playerNode, "TestUser", enabled);
		
		if (save)
		{
			Save();
		}
	}
	
	public string playerGender
	{
		get
		{
			return _playerGender;
		}
	}
	
	public void SetPlayerGender(string gender, bool save = true)
	{
		if (_playerGender == gender)
		{
			return;
		}
		
		_playerGender = gender;
		ChangeNodeValue(playerNode, "PlayerGender", gender);
		
		if (save)
		{
			Save();
		}
	}

	public string lastPlayedGameVersion
	{
		get
		{
			return _lastPlayedGameVersion;
		}
	}
	
	private void SetLastPlayedVersion(string version, bool save = true)
	{
		if (_lastPlayedGameVersion == version)
		{
			return;
		}
		
		_lastPlayedGameVersion = version;
		ChangeNodeValue(playerNode, "LastPlayedVersion", _lastPlayedGameVersion);
		
		if (save)
		{
			Save();
		}
	}
	
	private void SetPlayer(XmlNode node)
	{	
		// Unknown children are ignored, and missing ones leave the field at its default. Only the
		// exact text "1" reads as true, which matches the "1"/"0" that the bool ChangeNodeValue
		// writes.
		playerNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "PlayerId":
				_playerId = child.InnerText;
				break;
			case "DisplayName":
				_displayName = child.InnerText;
				break;
			case "UserName":
				_userName = child.InnerText;
				break;	
			case "Password":
				_password = child.InnerText;
				break;
			case "FacebookId":
				_facebookId = child.InnerText;
				break;
			case "DidRegisterUserName":
				_didRegisterUserName = child.InnerText == "1" ? true : false;
				break;
			case "TestUser":
				_isTestUser = child.InnerText == "1" ? true : false;
				break;				
			case "PlayerGender":
				_playerGender = child.InnerText;
				break;
			case "LastPlayedVersion":
				_lastPlayedGameVersion = child.InnerText;
				break;
			}
		}
	}
	
	private void SetPlayerStatus(XmlNode node)
	{	
		playerStatusNode = node;
		
		// long.Parse and float.Parse throw on malformed text. They run outside the try block in
		// Load, so such a file makes the constructor throw rather than fall back to a new profile.
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "BestScore":
				_playerBestScore = long.Parse(child.InnerText);
				break;
			case "Level":
				_playerLevel = long.Parse(child.InnerText);
				break;
			case "Xp":
				_playerXp = long.Parse(child.InnerText);
				break;
			case "XpCurLevel":
				_totalXpToUnlockCurrentPlayerLevel = long.Parse(child.InnerText);
				break;
			case "XpNextLevel":
				_xpToEarnToUnlockNextPlayerLevel = long.Parse(child.InnerText);
				break;
			case "MaxReachedMeters":
				_maxReachedMeters = float.Parse(child.InnerText);
				break;
			}
		}
	}
	
	public long playerBestScore
	{
		get
		{
			return _playerBestScore;
		}
	}
	
	/// <summary>
	/// Unlike most setters, this raises BestScoreChanged after the optional save, whether or not
	/// save is true. It does not compare the new score with the old one beyond equality.
	/// </summary>
	public void SetPlayerBestScore(long bestScore, bool save = true)
	{
		if (_playerBestScore == bestScore)
		{
			return;
		}
		
		_playerBestScore = bestScore;		
		ChangeNodeValue(playerStatusNode, "BestScore", bestScore);
		
		if (save)
		{
			Save();
		}
		
		EventManager.BestScoreChanged(bestScore);
	}
	
	public long playerLevel
	{
		get
		{
			return _playerLevel;
		}
	}
	
	public void SetPlayerLevel(long level, bool save = true)
	{
		if (_playerLevel == level)
		{
			return;
		}
		
		_playerLevel = level;
		ChangeNodeValue(playerStatusNode, "Level", level);
		
		if (save)
		{
			Save();
		}
	}
	
	public long playerXp
	{
		get
		{
			return _playerXp;
		}
	}
	
	public void SetPlayerXp(long xp, bool save = true)
	{
		if (_playerXp == xp)
		{
			return;
		}
		
		_playerXp = xp;
		ChangeNodeValue(playerStatusNode, "Xp", xp);
		
		if (save)
		{
			Save();
		}
	}
	
	public long totalXpToUnlockCurrentPlayerLevel
	{
		get
		{
			return _totalXpToUnlockCurrentPlayerLevel;
		}
	}
	
	public void SetTotalXpToUnlockCurrentPlayerLevel(long xp, bool save = true)
	{
		if (_totalXpToUnlockCurrentPlayerLevel == xp)
		{
			return;
		}
		
		_totalXpToUnlockCurrentPlayerLevel = xp;
		ChangeNodeValue(playerStatusNode, "XpCurLevel", xp);
		
		if (save)
		{
			Save();
		}
	}
	
	public long xpToEarnToUnlockNextPlayerLevel
	{
		get
		{
			return _xpToEarnToUnlockNextPlayerLevel;
		}
	}
	
	public void SetXpToEarnToUnlockNextPlayerLevel(long xp, bool save = true)
	{
		if (_xpToEarnToUnlockNextPlayerLevel == xp)
		{
			return;
		}
		
		_xpToEarnToUnlockNextPlayerLevel = xp;
		ChangeNodeValue(playerStatusNode, "XpNextLevel", xp);
		
		if (save)
		{
			Save();
		}
	}
	
	public float maxReachedMeters
	{
		get
		{
			return _maxReachedMeters;
		}
	}
	
	/// <summary>
	/// Float equality decides the early return. The value is written with float.ToString and read
	/// back with float.Parse.
	/// </summary>
	public void SetMaxReachedMeters(float maxMeters, bool save = true)
	{
		if (_maxReachedMeters == maxMeters)
		{
			return;
		}
		
		_maxReachedMeters = maxMeters;
		ChangeNodeValue(playerStatusNode, "MaxReachedMeters", maxMeters.ToString());
		
		if (save)
		{
			Save();
		}
	}
	
	private void SetPlayerSettings(XmlNode node)
	{	
		playerSettingsNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "SelectedThemeId":
				_selectedThemeId = child.InnerText;
				break;
			case "SelectedSlashId":
				_selectedSlashId = child.InnerText;
				break;
			}
		}
	}
	
	public string selectedThemeId
	{
		get
		{
			return _selectedThemeId;
		}
	}
	
	public void SetSelectedThemeId(string id, bool save = true)
	{
		if (_selectedThemeId == id)
		{
			return;
		}
		
		_selectedThemeId = id;
		ChangeNodeValue(playerSettingsNode, "SelectedThemeId", id);
		
		if (save)
		{
			Save();
		}
	}
	
	public string selectedSlashId
	{
		get
		{
			return _selectedSlashId;
		}
	}
	
	public void SetSelectedSlashId(string id, bool save = true)
	{
		if (_selectedSlashId == id)
		{
			return;
		}

		_selectedSlashId = id;
		ChangeNodeValue(playerSettingsNode, "SelectedSlashId", id);
		
		if (save)
		{
			Save();
		}
	}
	
	private void SetPlayerInfo(XmlNode node)
	{
		// LastSeenNewsId accepts empty text as -1; the other numeric entries need parsable
		// integers.
		playerInfoNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "DidSpendMoney":
				_didSpendMoney = (child.InnerText == "1");
				break;
			case "DidSeeHowToPlay":
				_didSeeHowToPlay = (child.InnerText == "1");
				break;
			case "BonusMissCountForReminder":
				_bonusMissCountForReminder = int.Parse(child.InnerText);
				break;
			case "CoinMissCountForReminder":
				_coinMissCountForReminder = int.Parse(child.InnerText);
				break;
			case "LastSeenNewsId":
				_lastSeenNewsId = string.IsNullOrEmpty(child.InnerText) ? -1 : int.Parse(child.InnerText);
				break;
			case "GameOverCount":
				_gameOverCount = int.Parse(child.InnerText);
				break;
			}
		}
	}
	
	public bool didSpendMoney
	{
		get
		{
			return _didSpendMoney;
		}
		set
		{
			// The public bool and int properties in this section always save, since they pass true
			// to their setters.
			SetDidSpendMoney(value, true);
		}
	}
	
	private void SetDidSpendMoney(bool spend, bool save = true)
	{
		if (_didSpendMoney == spend)
		{
			return;
		}
		
		_didSpendMoney = spend;
		ChangeNodeValue(playerInfoNode, "DidSpendMoney", spend);
		
		if (save)
		{
			Save();
		}
	}
	
	public bool didSeeHowToPlay
	{
		get
		{
			return _didSeeHowToPlay;
		}
		set
		{
			SetDidSeeHowToPlay(value, true);
		}
	}
	
	private void SetDidSeeHowToPlay(bool see, bool save = true)
	{
		if (_didSeeHowToPlay == see)
		{
			return;
		}
		
		_didSeeHowToPlay = see;
		ChangeNodeValue(playerInfoNode, "DidSeeHowToPlay", see);
		
		if (save)
		{
			Save();
		}
	}
	
	public int bonusMissCountForReminder
	{
		get
		{
			return _bonusMissCountForReminder;
		}
		set
		{
			SetBonusMissCountForReminder(value, true);
		}
	}
	
	public void SetBonusMissCountForReminder(int count, bool save = true)
	{
		if (_bonusMissCountForReminder == count)
		{
			return;
		}
		
		_bonusMissCountForReminder = count;
		ChangeNodeValue(playerInfoNode, "BonusMissCountForReminder", count);
		
		if (save)
		{
			Save();
		}
	}
	
	public int coinMissCountForReminder
	{
		get
		{
			return _coinMissCountForReminder;
		}
		set
		{
			SetCoinMissCountForReminder(value, true);
		}
	}
	
	public void SetCoinMissCountForReminder(int count, bool save = true)
	{
		if (_coinMissCountForReminder == count)
		{
			return;
		}
		
		_coinMissCountForReminder = count;
		ChangeNodeValue(playerInfoNode, "CoinMissCountForReminder", count);
		
		if (save)
		{
			Save();
		}
	}
	
	public int lastSeenNewsId
	{
		get
		{
			return _lastSeenNewsId;
		}
		set
		{
			SetLastSeenNewsId(value, true);
		}
	}
	
	public void SetLastSeenNewsId(int newsId, bool save = true)
	{
		if (_lastSeenNewsId == newsId)
		{
			return;
		}
		
		_lastSeenNewsId = newsId;
		ChangeNodeValue(playerInfoNode, "LastSeenNewsId", newsId);
		
		if (save)
		{
			Save();
		}
	}
	
	public int gameOverCount
	{
		get
		{
			return _gameOverCount;
		}
		set
		{
			SetGameOverCount(value, true);
		}
	}
	
	public void SetGameOverCount(int count, bool save = true)
	{
		if (_gameOverCount == count)
		{
			return;
		}
		
		_gameOverCount = count;
		ChangeNodeValue(playerInfoNode, "GameOverCount", count);
		
		if (save)
		{
			Save();
		}
	}

	public int hardCoin
	{
		get
		{
			return _hardCoin;
		}
		set
		{
			SetHardCoin(value, true);
		}
	}
	
	/// <summary>
	/// silence suppresses HardCoinCountChanged. The event fires before Save, so listeners see the
	/// new count whether or not the write succeeds.
	/// </summary>
	public void SetHardCoin(int count, bool save = true, bool silence = false)
	{
		if (_hardCoin == count)
		{
			return;
		}
		
		_hardCoin = count;
		ChangeNodeValue(resourcesNode, "HardCoin", count);
		
		if (!silence)
		{
			EventManager.HardCoinCountChanged();
		}
		
		if (save)
		{
			Save();
		}
	}
	
	public int softCoin
	{
		get
		{
			return _softCoin;
		}
		set
		{
			SetSoftCoin(value, true);
		}
	}
	
	/// <summary>
	/// Raises no event, unlike SetHardCoin.
	/// </summary>
	public void SetSoftCoin(int count, bool save = true)
	{
		if (_softCoin == count)
		{
			return;
		}
		
		_softCoin = count;
		ChangeNodeValue(resourcesNode, "SoftCoin", count);
		
		if (save)
		{
			Save();
		}
	}
	
	private void SetResources(XmlNode node)
	{	
		resourcesNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "HardCoin":
				_hardCoin = int.Parse(child.InnerText);
				break;
			case "SoftCoin":
				_softCoin = int.Parse(child.InnerText);
				break;
			}
		}
	}
	
	private void SetVGoods(XmlNode node)
	{	
		// Each child's element name is a good id and its text is the count. A repeated name keeps
		// the last count read.
		vGoodsNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			if (!string.IsNullOrEmpty(nodeName))
			{
				_vGoods[nodeName] = int.Parse(child.InnerText);
			}
		}
	}
	
	/// <summary>
	/// Returns false and writes nothing for an empty id or an unchanged count. Example:
	/// SetVGood("shield", 3, true) with no existing entry stores 3, appends
	/// &lt;shield&gt;3&lt;/shield&gt; under VGoods, saves, and returns true.
	/// </summary>
	public bool SetVGood(string id, int count, bool save)
	{	
		if (string.IsNullOrEmpty(id) || _vGoods.ContainsKey(id) && _vGoods[id] == count)
		{
			return false;
		}
		
		_vGoods[id] = count;
		
		XmlNode targetNode = FindNode(vGoodsNode, id);
		if (targetNode != null)
		{
			targetNode.InnerText = count.ToString();
		}
		else
		{
			AppendValueToParent(vGoodsNode, id, count);
		}
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public int GetVGoodCount(string id)
	{
		// Unknown ids count as 0, so a missing entry and a stored zero look the same.
		return (_vGoods.ContainsKey(id)) ? _vGoods[id] : 0;
	}
	
	public Dictionary<string, int> vGoods
	{
		get
		{
			return _vGoods;
		}
	}
	
	private void SetSeenVGoods(XmlNode node)
	{	
		seenVGoodsNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			if (!string.IsNullOrEmpty(nodeName))
			{
				// A name repeated in the file is added twice; Contains checks still behave the
				// same.
				_seenVGoods.Add(nodeName);
			}
		}
	}
	
	/// <summary>
	/// Returns true only when the id is newly recorded. A null or already seen id returns false
	/// without saving.
	/// </summary>
	public bool VGoodSeen(string id, bool save = true)
	{
		if (id == null)
		{
			return false;
		}
		
		if (_seenVGoods.Contains(id))
		{
			return false;
		}
		
		_seenVGoods.Add(id);
		
		// A new profile has no SeenVGoods section, so it is created here on first use.
		if (seenVGoodsNode == null)
		{
			CreateSeenVGoodsNode();
		}
		
		var node = xmlDoc.CreateNode(XmlNodeType.Element, id, string.Empty);
		seenVGoodsNode.AppendChild(node);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool VGoodSeenWhenHasEnoughMoney(string id, bool save = true)
	{
		// Tracks a second flag per good by adding a suffix, e.g. "sword" becomes
		// "sword_HAS_MONEY", kept in the same seen list.
		return VGoodSeen(id + "_HAS_MONEY", save);
	}
	
	private void CreateSeenVGoodsNode()
	{
		if (seenVGoodsNode != null)
		{
			return;
		}
		
		seenVGoodsNode = xmlDoc.CreateNode (XmlNodeType.Element, "SeenVGoods", string.Empty);
		rootNode.AppendChild (seenVGoodsNode);
	}
	
	public bool IsVGoodSeen(string id)
	{
		return _seenVGoods.Contains(id);
	}
	
	public bool IsVGoodSeenWhenHasEnoughMoney(string id)
	{
		return _seenVGoods.Contains(id + "_HAS_MONEY");
	}
	
	private void SetTutorials(XmlNode node)
	{
		completedTutorialNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			if (!string.IsNullOrEmpty(nodeName))
			{
				_completedTutorials.Add(nodeName);
			}
		}
	}

	/// <summary>
	/// Same contract as VGoodSeen: it returns true only on a first completion. Unlike VGoodSeen, it
	/// does not create its section and appends straight to completedTutorialNode.
	/// </summary>
	public bool TutorialCompleted(string tutorialName, bool save = true)
	{
		if (tutorialName == null)
		{
			return false;
		}

		if (_completedTutorials.Contains(tutorialName))
		{
			return false;
		}

		_completedTutorials.Add(tutorialName);
		
		var node = xmlDoc.CreateNode(XmlNodeType.Element, tutorialName, string.Empty);
		completedTutorialNode.AppendChild(node);
		
		if (save)
		{
			Save();
		}
		
		return true;
	}
	
	public bool IsTutorialCompleted(string tutorialName)
	{
		return _completedTutorials.Contains(tutorialName);
	}
	
	public bool ResetTutorial(string tutorialName, bool save = true)
	{
		if (tutorialName == null)
		{
			return false;
		}
		
		if (!_completedTutorials.Contains(tutorialName))
		{
			return false;
		}
		
		// Removes the name from the list and the first element with that name. The break also
		// stops enumerating ChildNodes after RemoveChild has changed it.
		_completedTutorials.Remove(tutorialName);
		
		foreach (XmlNode child in completedTutorialNode.ChildNodes)
		{
			var nodeName = child.Name;
			if (nodeName == tutorialName)
			{
				completedTutorialNode.RemoveChild(child);
				break;
			}
		}

		if (save)
		{
			Save();
		}
		
		return true;
	}

	private void SetStatisticsData(XmlNode node)
	{
		// Only the BonusUseCounts child is read; Bonus.GetType maps each of its element names to a
		// BonusType.
		statisticsNode = node;
		
		foreach (XmlNode child in node.ChildNodes)
		{
			var nodeName = child.Name;
			switch (nodeName)
			{
			case "BonusUseCounts":
				bonusUseCountNode = child;
				foreach (XmlNode bonusCountNode in child.ChildNodes)
				{
					BonusType bonusType = Bonus.GetType (bonusCountNode.Name);
					if (bonusType != BonusType.None)
					{
						// Add throws if the same bonus element appears twice in the file. Names
						// that map to None are skipped.
						_bonusUseCounts.Add (bonusType, int.Parse (bonusCountNode.InnerText));
					}
				}
				break;
				
			}
		}
	}
	
	public int BonusUseCount(BonusType bonusType)
	{
		return _bonusUseCounts.ContainsKey(bonusType) ? _bonusUseCounts[bonusType] : 0;
	}
	
	/// <summary>
	/// Changes only the in-memory count. Nothing reaches the XML or the file until
	/// SetStatisticsData(bool) runs.
	/// </summary>
	public void BonusUsed(BonusType bonusType)
	{
		if (_bonusUseCounts.ContainsKey(bonusType))
		{
			_bonusUseCounts[bonusType]++;
		}
		else
		{
			_bonusUseCounts[bonusType] = 1;
		}
	}

	/// <summary>
	/// Creates the Statistics and BonusUseCounts elements if they are absent. It then writes each
	/// in-memory count under its enum name, which Bonus.GetType must accept for the count to load
	/// again.
	/// </summary>
	public void SetStatisticsData(bool save = true)
	{
		if (statisticsNode == null)
		{
			statisticsNode = xmlDoc.CreateNode (XmlNodeType.Element, "Statistics", string.Empty);
			rootNode.AppendChild (statisticsNode);
		}
		
		if (bonusUseCountNode == null)
		{
			bonusUseCountNode = xmlDoc.CreateNode (XmlNodeType.Element, "BonusUseCounts", string.Empty);
			statisticsNode.AppendChild (bonusUseCountNode);
		}
		
		foreach (KeyValuePair<BonusType, int> pair in _bonusUseCounts)
		{
			ChangeNodeValue (bonusUseCountNode, pair.Key.ToString (), pair.Value);
		}
		
		if(save)
		{
			Save();
		}
	}

#region XML HELPERS
	/// <summary>
	/// The four overloads differ only in how the value becomes text: strings as they are, numbers
	/// through ToString, and bools as "1" or "0".
	/// </summary>
	private XmlNode AppendValueToParent(XmlNode parentNode, string nodeName, string value)
	{
		var node = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		node.InnerText = value;
		parentNode.AppendChild(node);
		return node;
	}
	
	private XmlNode AppendValueToParent(XmlNode parentNode, string nodeName, int value)
	{
		var node = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		node.InnerText = value.ToString();
		parentNode.AppendChild(node);
		return node;
	}
	
	private XmlNode AppendValueToParent(XmlNode parentNode, string nodeName, long value)
	{
		var node = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		node.InnerText = value.ToString();
		parentNode.AppendChild(node);
		return node;
	}
	
	private XmlNode AppendValueToParent(XmlNode parentNode, string nodeName, bool value)
	{
		var node = xmlDoc.CreateNode(XmlNodeType.Element, nodeName, string.Empty);
		node.InnerText = value ? "1" : "0";
		parentNode.AppendChild(node);
		return node;
	}
	
	/// <summary>
	/// Searches direct children only and returns the first match, or null.
	/// </summary>
	private XmlNode FindNode(XmlNode parentNode, string nodeName)
	{
		foreach (XmlNode node in parentNode)
		{
			if (node.Name == nodeName)
			{
				return node;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Updates the first child with this name, or appends one when none exists. Repeated writes
	/// therefore do not add duplicate elements.
	/// </summary>
	private void ChangeNodeValue(XmlNode parentNode, string nodeName, string value)
	{
		XmlNode node = FindNode(parentNode, nodeName);
		if (node != null)
		{
			node.InnerText = value;
		}
		else
		{
			AppendValueToParent(parentNode, nodeName, value);
		}
	}
	
	private void ChangeNodeValue(XmlNode parentNode, string nodeName, int value)
	{
		XmlNode node = FindNode(parentNode, nodeName);
		if (node != null)
		{
			node.InnerText = value.ToString();
		}
		else
		{
			AppendValueToParent(parentNode, nodeName, value);
		}
	}

	private void ChangeNodeValue(XmlNode parentNode, string nodeName, long value)
	{
		XmlNode node = FindNode(parentNode, nodeName);
		if (node != null)
		{
			node.InnerText = value.ToString();
		}
		else
		{
			AppendValueToParent(parentNode, nodeName, value);
		}
	}

	private void ChangeNodeValue(XmlNode parentNode, string nodeName, bool value)
	{
		XmlNode node = FindNode(parentNode, nodeName);
		if (node != null)
		{
			node.InnerText = value ? "1" : "0";
		}
		else
		{
			AppendValueToParent(parentNode, nodeName, value);
		}
	}
#endregion

#region IO
	private bool Load(string playerId)
	{
		// A missing or empty file returns false, and so does a parse error after it is logged.
		// Sections may come in any order and unknown ones are skipped.
		string rawData = UserDataIO.LoadFile(GetFilename(playerId));
		if (string.IsNullOrEmpty(rawData))
		{
			return false;
		}

		xmlDoc = new XmlDocument();
		
		try
		{
			xmlDoc.LoadXml(rawData);
		}
		catch (Exception e)
		{
			Debug.Log("User Data XML Parse Error: " + e);
			return false;
		}
		
		rootNode = xmlDoc.DocumentElement;
		
		foreach (XmlNode node in rootNode.ChildNodes)
		{
			var nodeName = node.Name;
			switch (nodeName)
			{
			case "Player":
				SetPlayer(node);
				break;
			case "Resources":
				SetResources(node);
				break;
			case "PlayerStatus":
				SetPlayerStatus(node);
				break;
			case "PlayerSettings":
				SetPlayerSettings(node);
				break;
			case "PlayerInfo":
				SetPlayerInfo(node);
				break;
			case "VGoods":
				SetVGoods(node);
				break;
			case "SeenVGoods":
				SetSeenVGoods(node);
				break;
			case "CompletedTutorials":
				SetTutorials(node);
				break;
			case "Statistics":
				SetStatisticsData(node);
				break;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Serializes the whole document on each call. A null document, left by the early return in the
	/// constructor, makes this do nothing. Success and failure are reported only through
	/// EventManager events.
	/// </summary>
	public void Save()
	{
		if (xmlDoc == null)
		{
			return;
		}
		
		// The filename comes from the current _playerId, not the id passed to the constructor.
		bool success = UserDataIO.SaveFile(xmlDoc.OuterXml, GetFilename(_playerId), false);
		
		if (success)
		{
			EventManager.UserDataSaved();
		}
		else
		{
			EventManager.UserDataSaveFailed();
		}
	}
	
	/// <summary>
	/// Deletes the file for the current _playerId. The fields and the document in memory stay as
	/// they are, so a later Save writes the file again.
	/// </summary>
	public void DeleteFile()
	{
		File.Delete(FileUtils.GetFullPath(GetFilename(_playerId)));
	}

	private string GetFilename(string playerId)
	{
		// For example, playerId "guest" gives "UserData_guest".
		return "UserData_" + playerId;
	}
#endregion
}
