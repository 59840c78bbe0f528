/*
 * Singleton holding the slash catalog parsed from XML and the currently selected slash.
 * InitWithUserData makes sure the player owns and has selected the default slash. SetSettings has
 * to run before SelectSlash, which looks the id up, clears the old slash's cache, builds fresh
 * SlashData for the new one and records its id in the shared user data.
 */
using System.Xml;
using System.Collections.Generic;

public class SlashManager {
	private static SlashManager _instance = null;
	private static readonly object padlock = new object();

	public static readonly string DEFAULT_SLASH_ID = "slash_default";

	private SlashSettingsData[] _slashSettings;

	public string currentSlashId { get { return _currentSlashId; } }
	private string _currentSlashId;

	public SlashData currentSlashData { get { return _currentSlashData; } }
	private SlashData _currentSlashData;

	public bool isCurrentSlashReady {
		get {
			return _currentSlashData != null && _currentSlashData.gameAssetStatus == GameAssetData.AssetStatus.Ready;
		}
	}

	private SlashManager() { }

	public static SlashManager Instance {
		get {
			lock (padlock) {
				if (_instance == null)
					_instance = new SlashManager();
				return _instance;
			}
		}
	}

	public void InitWithUserData(UserData userData) {

		Dictionary<string, int> vGoods = userData.vGoods;

		bool needToSave = false;

		// A count of zero is treated like a missing entry; both fixes share one Save.
		if (!vGoods.ContainsKey(DEFAULT_SLASH_ID) ||
			vGoods[DEFAULT_SLASH_ID] == 0) {
			needToSave = true;
			userData.SetVGood(DEFAULT_SLASH_ID, 1, false);
		}

		if (string.IsNullOrEmpty(userData.selectedSlashId)) {
			needToSave = true;
			userData.SetSelectedSlashId(DEFAULT_SLASH_ID);
		}

		if (needToSave) {
			userData.Save();
		}
	}

	/// <summary>
	/// A null list is ignored and keeps the previous catalog; otherwise the whole catalog is
	/// replaced.
	/// </summary>
	public void SetSettings(XmlNodeList nodes) {
		if (nodes == null)
			return;

		int count = nodes.Count;
		_slashSettings = new SlashSettingsData[count];
		for (int i = 0; i < count; i++) {
			_slashSettings[i] = new SlashSettingsData(nodes[i]);
		}
	}

	/// <summary>
	/// Returns false whenever the requested id is unknown, even though the default is then selected
	/// instead. If the default is missing too, the previous selection stays.
	/// </summary>
	public bool SelectSlash(string id, bool save = false) {
		if (_slashSettings == null) {
			UnityEngine.Debug.LogError("Slash not setted!");
			return false;
		}

		bool selected = _SelectSlash(id, false);
		if (selected) {
			UnityEngine.Debug.Log(" * Selected Slash: " + id);
		}
		else {
			// Select default if selected is not exists
			_SelectSlash(DEFAULT_SLASH_ID, false);
			UnityEngine.Debug.Log(" * Slash Error");
		}

		if (save)
			SaveUserPreferences();

		return selected;
	}

	/// <summary>
	/// Unknown or empty ids return false before any state changes, so a failed call never drops the
	/// current slash.
	/// </summary>
	private bool _SelectSlash(string id, bool save) {
		if (_slashSettings == null || string.IsNullOrEmpty(id))
			return false;

		SlashSettingsData slashSettings = FindSlashSettings(id);
		if (slashSettings == null)
			return false;

		_currentSlashId = id;
		if (_currentSlashData != null)
			_currentSlashData.ClearCache();

		_currentSlashData = new SlashData(slashSettings);

		DataManager.Instance.userData.SetSelectedSlashId(id, save);

		return true;
	}

	public void SaveUserPreferences() {
		DataManager.Instance.userData.Save();
	}

	private SlashSettingsData FindSlashSettings(string id) {
		foreach (SlashSettingsData slashItem in _slashSettings) {
			if (slashItem.id == id)
				return slashItem;
		}

		return null;
	}

	public void ClearCache() {
		if (_currentSlashData != null)
			_currentSlashData.ClearCache();
	}
}
