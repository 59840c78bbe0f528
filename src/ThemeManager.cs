using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Lazily created singleton that holds the parsed theme settings and the data of the currently
/// selected theme.
/// </summary>
public class ThemeManager {
	// singleton implementation from:
	// http://msdn.microsoft.com/en-us/library/ff650316.aspx
	private static ThemeManager _instance = null;
	private static readonly object padlock = new object();
	
	// xml data
	private ThemeSettingsData[] _themeSettings;

	// current theme data
	private string _currentThemeId;
	private ThemeData _currentThemeData;

	// constants
	public static readonly string DEFAULT_THEME_ID = "theme_default";
	public const string RandomThemeId = "Random";
	
	private ThemeManager() {

	}

	public static ThemeManager Instance {
		get {
			// The lock makes sure only one instance is created even if several threads read
			// Instance at the same time.
			lock (padlock) {
				if (_instance == null) {
					_instance = new ThemeManager();
				}
				
				return _instance;
			}
		}
	}

	/// <summary>
	/// Current theme id of the game. (the user selected theme)
	/// </summary>
	public string currentThemeId { get { return _currentThemeId; } }

	/// <summary>
	/// Current theme data according to the _currentThemeId.
	/// </summary>
	public ThemeData currentThemeData { get { return _currentThemeData; } }

	/// <summary>
	/// Gets a value indicating whether the unity asset objects of the current theme are ready.
	/// </summary>
	public bool isCurrentThemeReady
	{
		get {
			return _currentThemeData != null && _currentThemeData.gameAssetStatus == GameAssetData.AssetStatus.Ready;
		}
	}

	/// <summary>
	/// Inits the with user data. should be called before everything
	/// if the user is new or somehow the _currentThemeId is not setted,
	/// then we should set it manually.
	/// </summary>
	public void InitWithUserData(UserData userData) {
		// Makes sure every user owns the default theme and has a theme selected. Both changes are
		// made without saving and then written together, only if something changed.
		var vGoods = userData.vGoods;

		bool needToSaveChanges = false;

		// A count of zero is treated the same as a missing entry.
		if (!vGoods.ContainsKey(DEFAULT_THEME_ID) || vGoods[DEFAULT_THEME_ID] == 0 ) {
			needToSaveChanges = true;
			userData.SetVGood(DEFAULT_THEME_ID, 1, false);
		}

		if (string.IsNullOrEmpty(userData.selectedThemeId)) {
			needToSaveChanges = true;
			userData.SetSelectedThemeId(DEFAULT_THEME_ID, false);
		}

		if (needToSaveChanges) {
			userData.Save();
		}
	}

	/// <summary>
	/// Sets the settings.
	/// </summary>
	/// <param name="nodes">Nodes.</param>
	public void SetSettings(XmlNodeList nodes) {
		if (nodes == null) {
			return;
		}

		int count = nodes.Count;
		// A non-null list replaces all earlier settings. A null list leaves them as they were.
		_themeSettings = new ThemeSettingsData[count];

		for (int i = 0; i < count; i++) {
			_themeSettings[i] = new ThemeSettingsData(nodes[i]);
		}
	}

	/// <summary>
	/// Selects the theme.
	/// </summary>
	/// <returns><c>true</c>, if theme was selected, <c>false</c> otherwise.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="save">If set to <c>true</c> save.</param>
	public bool SelectTheme(string id, bool save = false) {
		if (_themeSettings == null) {
			Debug.LogError("Theme not setted!");
			return false;
		}
			
		// If the requested id cannot be loaded, the default theme is loaded instead. The method
		// still returns false, so the caller knows the requested id was not used.
		bool success = _SelectTheme(id);
		if (success) {
			Debug.Log(" * Selected Theme: " + id);
		}
		else {
			_SelectTheme(DEFAULT_THEME_ID);
			Debug.Log(" * Theme Error");
		}
		
		// Saving runs after either branch, so a fallback to the default theme is stored as well.
		if (save) {
			SaveUserPreferences();
		}
		
		return success;
	}
	
	private bool _SelectTheme(string id, bool save = false) {
		if (_themeSettings == null || string.IsNullOrEmpty(id)) {
			return false;
		}

		// The "Random" id is resolved through GetRandomThemeSettings instead of a lookup by id.
		ThemeSettingsData settings = (id != ThemeManager.RandomThemeId) ? FindThemeSettings(id) : GetRandomThemeSettings();
		
		if (settings == null) {
			return false;
		}
		
		// The stored id is the requested one, so with "Random" the user data keeps "Random" rather
		// than the resolved theme's id.
		_currentThemeId = id;
		
		// clear the old cache
		if(_currentThemeData != null)
			_currentThemeData.ClearCache();

		// The old theme's cache is cleared first, because after this line its data is no longer
		// reachable from here.
		_currentThemeData = new ThemeData(settings);
		DataManager.Instance.userData.SetSelectedThemeId(id, save);

		return true;
	}
	
	public void SaveUserPreferences() {
		DataManager.Instance.userData.Save();
	}

	private ThemeSettingsData FindThemeSettings(string id) {
		foreach (ThemeSettingsData settings in _themeSettings) {
			if (settings.id == id) {
				return settings;
			}
		}
		return null;
	}

	private ThemeSettingsData GetRandomThemeSettings() {
		if (_themeSettings == null || _themeSettings.Length == 0) {
			return null;
		}

		// The draw is among the themes the player owns.
		List<ThemeSettingsData> owned = new List<ThemeSettingsData>();
		foreach (ThemeSettingsData settings in _themeSettings) {
			if (VGoodManager.Instance.GetUserVGoodCount(settings.id) > 0) {
				owned.Add(settings);
			}
		}

		return owned.Count > 0 ? owned[UnityEngine.Random.Range(0, owned.Count)] : null;
	}

	public void ClearCache()
	{
		if(_currentThemeData != null)
			_currentThemeData.ClearCache();
	}
}
