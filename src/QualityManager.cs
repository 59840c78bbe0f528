/*
 * Chooses a graphics preset, derives per-area quality levels from it and a battery-save flag,
 * applies the game level to Unity's QualitySettings, and broadcasts each change through
 * EventManager. The preset name and battery flag live in PlayerPrefs. Init restores a saved preset
 * once per run. GameInittedToHomeScreen picks a default only when none is saved, and starts an
 * average-FPS test when it picks High. The test result can drop the preset to Low and, unlike the
 * default, is saved.
 */
using UnityEngine;
using Ixtefen;

public class QualityManager {
	private static bool _init = false;

	public static QualityLevelSettings qualitySettings { get { return _qualitySettings; } }
	private static QualityLevelSettings _qualitySettings;

	public static QualityPreset selectedQualityPreset { get { return _selectedQualityPreset; } }
	private static QualityPreset _selectedQualityPreset;

	public static bool batterySaveMode { get { return _batterySaveMode; } }
	private static bool _batterySaveMode;

	private const string qualityPresetKey = "QualityPreset";
	private const string batterySaveModeKey = "BatterySaveMode";

	// Graphics Test
	private static AverageFPSChecker fpsChecker;
	private static AverageFPSChecker.OnCheckCompleted ts;

	public struct QualityLevelSettings {
		public QualityLevel gameQuality;
		public QualityLevel particleQuality;
		public QualityLevel materialQuality;
		public QualityLevel uiQualityLevel;

		public QualityLevelSettings(QualityLevel aGameQuality, QualityLevel aParticleQuality, QualityLevel aMaterialQuality, QualityLevel aUIQualityLevel) {
			gameQuality = aGameQuality;
			particleQuality = aParticleQuality;
			materialQuality = aMaterialQuality;
			uiQualityLevel = aUIQualityLevel;
		}
	}


	public enum QualityLevel {
		Low = 0,
		Medium = 1,
		High = 2
	};

	public enum QualityPreset {
		Low = 0,
		Medium = 1,
		High = 2
	};

	public static void Init() {
		if (_init)
			return;
		_init = true;

		// Battery save is on only when the stored string equals Utils' short form of true. A
		// missing key reads as an empty string, which means off.
		_batterySaveMode = PlayerPrefs.GetString(batterySaveModeKey) == Utils.ConvertToShortString(true);

		if (PlayerPrefs.HasKey(qualityPresetKey)) {
			QualityPreset presetLevel = GetQualityPreset(PlayerPrefs.GetString(qualityPresetKey));
		
			SetQuality(presetLevel, _batterySaveMode, false);
		}
	}

	public static void GameInittedToHomeScreen() {
		// Set initial quality level without trigger
		if (!PlayerPrefs.HasKey(qualityPresetKey)) {
			// Set Default
			QualityPreset preset = QualityPreset.Low;
			// Devices below Android SDK level 23 start on Low, others on High. Because save is
			// false below, a Low default is not stored, and this choice repeats on later launches
			// until some preset is saved.
			if (Device.GetAndroidSDKLevel() < 23)
				preset = QualityPreset.Low;
			else
				preset = QualityPreset.High;

			if (preset == QualityPreset.High)
				StartToCheckFPS();

			SetQuality(preset, _batterySaveMode, false);
		}
	}


	private static QualityLevelSettings GetQualitySettings(QualityPreset preset, bool batterySaveMode = false) {
		QualityLevelSettings settings = new QualityLevelSettings();

		// Only High yields anything above Low. With battery save off it gives game Medium,
		// particles High, materials Medium and UI High; battery save lowers game to Low and
		// particles to Medium. Low and Medium presets give Low everywhere.
		if (preset == QualityPreset.High) {
			settings.gameQuality = !batterySaveMode ? QualityLevel.Medium : QualityLevel.Low;
			settings.particleQuality = !batterySaveMode ? QualityLevel.High : QualityLevel.Medium;
			settings.materialQuality = QualityLevel.Medium;
			settings.uiQualityLevel = QualityLevel.High;
		}
		else {
			settings.gameQuality = QualityLevel.Low;
			settings.particleQuality = QualityLevel.Low;
			settings.materialQuality = QualityLevel.Low;
			settings.uiQualityLevel = QualityLevel.Low;
		}
		return settings;
	}

	public static void SetQuality(string presetName) {
		SetQuality(GetQualityPreset(presetName), _batterySaveMode);
	}

	private static void SetQuality(QualityPreset preset, bool batterySaveMode, bool save = true) {
		Debug.Log(" * Game Quality Preset: " + preset + " - Battery Save Mode: " + Utils.ConvertToString(batterySaveMode));
		_selectedQualityPreset = preset;

		QualityLevelSettings settings = GetQualitySettings(preset, batterySaveMode);
		SetQualitySettings(settings);

		if (save) {
			PlayerPrefs.SetString(qualityPresetKey, preset.ToString());
		}
	}

	public static void SetBatterySaveMode(bool enabled, bool save = true) {
		_batterySaveMode = enabled;
		SetQuality(_selectedQualityPreset, enabled);

		if (save) {
			PlayerPrefs.SetString(batterySaveModeKey, Utils.ConvertToShortString(enabled));
		}
	}

	private static void SetQualitySettings(QualityLevelSettings settings) {
		_qualitySettings = settings;

		// Only two Unity quality indices are used: 0 for Low game quality and 1 otherwise. True
		// lets expensive changes such as anti-aliasing apply at once.
		QualitySettings.SetQualityLevel(settings.gameQuality == QualityLevel.Low ? 0 : 1, true);

		EventManager.QualitySettingsChanged(settings);
	}

	// Helper methods
	private static QualityPreset GetQualityPreset(string presetName) {
		QualityPreset preset = QualityPreset.High;
		try {
			// Enum.Parse throws on null or unknown names, which are logged and answered with High;
			// numeric strings parse without throwing.
			preset = (QualityPreset)System.Enum.Parse(typeof(QualityPreset), presetName);
		} catch (System.Exception e) {
			Debug.LogWarning("Undefined Quality Presets: " + presetName + " - Message: " + e.Message);
		}

		return preset;
	}


	// FPS Testing
	private static void StartToCheckFPS() {
		if (fpsChecker != null)
			return;

		GameObject fpsCheckerPrefab = AssetManager.Instance.GetGameObject("FPS Checker");
		if (fpsCheckerPrefab != null) {
			fpsChecker = GameObject.Instantiate(fpsCheckerPrefab).GetComponent<AverageFPSChecker>();
			fpsChecker.Init(OnFPSCheckComplete);
		}
	}

	private static void OnFPSCheckComplete(float avrFPS) {
		if (fpsChecker != null && avrFPS > 0) {
			// An average below 45 picks Low, otherwise High, so 38 FPS gives Low and 50 gives
			// High, and the result is saved. A non-positive average is ignored and the checker
			// stays alive.
			SetQuality(avrFPS < 45 ? QualityPreset.Low : QualityPreset.High, _batterySaveMode);
			GameObject.Destroy(fpsChecker.gameObject);
			fpsChecker = null;
		}
	}

	/// <summary>
	/// Draws three columns of debug buttons at the right edge: game, material and particle from
	/// left to right, with one 30-pixel row per quality level starting at y 60. Each button edits a
	/// copy of the current settings and applies it without changing or saving the preset.
	/// GUI.Button only works during OnGUI.
	/// </summary>
	public static void DrawDebugGUI() {
		int columnSize = 2;

		Vector2 itemSize = new Vector2(120, 30);
		Vector2 itemPos = new Vector2(Screen.width - itemSize.x - 10, 60);

		System.Array qualityValues = System.Enum.GetValues(typeof(QualityLevel));
		for (int i = 0; i < qualityValues.Length; i++) {
			QualityLevel quality = (QualityLevel)qualityValues.GetValue(i);
			if (GUI.Button(new Rect(new Vector2(itemPos.x - (itemSize.x * columnSize), itemPos.y + (i * itemSize.y)), itemSize), "Game " + quality)) {
				QualityLevelSettings settings = _qualitySettings;
				settings.gameQuality = quality;
				SetQualitySettings(settings);
			}
		}

		columnSize--;
		for (int i = 0; i < qualityValues.Length; i++) {
			QualityLevel quality = (QualityLevel)qualityValues.GetValue(i);
			if (GUI.Button(new Rect(new Vector2(itemPos.x - (itemSize.x * columnSize), itemPos.y + (i * itemSize.y)), itemSize), "Material " + quality)) {
				QualityLevelSettings settings = _qualitySettings;
				settings.materialQuality = quality;
				SetQualitySettings(settings);
			}
		}

		for (int i = 0; i < qualityValues.Length; i++) {
			QualityLevel quality = (QualityLevel)qualityValues.GetValue(i);
			if (GUI.Button(new Rect(new Vector2(itemPos.x, itemPos.y + (i * itemSize.y)), itemSize), "Particle " + quality)) {
				QualityLevelSettings settings = _qualitySettings;
				settings.particleQuality = quality;
				SetQualitySettings(settings);
			}
		}
	}
}
