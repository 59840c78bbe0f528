/*
 * Runs the home settings menu: a main button that unfolds a column of option buttons one after
 * another and folds them back, plus the actions for music, sound, battery save, language and
 * purchase restore. Presses arrive through OnButtonUp and are dispatched by buttonName. Unfolding
 * walks the buttons array upward, each button sliding down from the one before it, and each step's
 * completion starts the next step. Folding walks back down the same way. _isButtonsVisible and
 * _buttonShowIndex are shared by both chains, and the music and sound overlays follow status
 * events while enabled.
 */
using UnityEngine;
using Holoville.HOTween;

public class HomeSettingsButtonController : MonoBehaviour
{
	/// <summary>
	/// Starts false, which matches Awake hiding every button except the first.
	/// </summary>
	private bool _isButtonsVisible;

	[Header ("Buttons")]
	public HomeSettingsButton[] buttons;

	[Header ("Sprites")]
	public Sprite settingsIcon;
	public Sprite arrowIcon;

	public Sprite batteySaveOnIcon;
	public Sprite batteySaveOffIcon;

	[System.Serializable]
	public struct SpriteItem {
		public string key;
		public Sprite sprite;
	}

	public SpriteItem[] languageIcons;

	/// <summary>
	/// Index of the button the current chain step is moving. Showing starts from it, so a show that
	/// follows an interrupted hide begins where the hide stopped. It must stay at 1 or above
	/// because each step also reads the button below it.
	/// </summary>
	private int _buttonShowIndex = 1;

	private void Awake() {
		int length = buttons.Length;

		for(int i = 0; i < length; ++i) {
			Transform buttonTransform = buttons[i].transform;
			Vector3 pos = buttonTransform.localPosition;
			// Lower indices get more negative z; with four buttons, index 0 gets -0.4 and index 3
			// gets -0.1.
			pos.z = -0.1f * (length - i);
			buttonTransform.localPosition = pos;

			if(i > 0) {
				// Only buttons[0], the one every chain starts from, stays active at start.
				buttons[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetInteractionEnabled(bool enabled) {
		foreach(HomeSettingsButton button in buttons) {
			button.SetActive(enabled);
		}
	}

	private void SettingsButtonPressed() {
		// A press while the buttons still unfold or fold ends that chain, so only one chain moves
		// the buttons and uses the step index.
		for(int i = 1; i < buttons.Length; ++i) {
			// Index 0 is left out, so its icon-change tween keeps running.
			HOTween.Kill(buttons[i].transform);
		}

		if(!_isButtonsVisible) {
			ShowSettingsButtons();
		}
		else {
			HideSettingsButtons();
		}
	}

	private void ShowSettingsButtons() {
		if(_isButtonsVisible) {
			return;
		}

		_isButtonsVisible = true;

		// Overlays and icons are refreshed before the buttons appear, so they show current
		// settings.
		UpdateMusicButton();
		UpdateSoundButton();

		UpdateBatteryButton(false);
		UpdateLanguageButton(false);

		// The main button turns into an arrow while the menu is open.
		GetButton("Main").ChangeIcon(arrowIcon, true);

		ShowButton(_buttonShowIndex);
	}

	/// <summary>
	/// Places the button at the lower button's x and y while keeping its own z, then slides it 0.9
	/// units lower with overshoot and grows it from 0.75 to full scale, both over 0.2 seconds. If
	/// the lower button sits at y 0, this one ends at y -0.9.
	/// </summary>
	private void ShowButton(int index) {
		_buttonShowIndex = index;

		Transform buttonTransform = buttons[index].transform;
		Transform lowerButtonTransform = buttons[index - 1].transform;

		Vector3 pos = lowerButtonTransform.localPosition;
		pos.z = buttonTransform.localPosition.z;
		buttonTransform.localPosition = pos;

		Vector3 pos2 = pos;
		pos2.y -= 0.9f;

		// OnStart activates the button, so it appears only when its slide begins.
		HOTween.To(buttonTransform, 0.2f, new TweenParms().
			Prop("localPosition", pos2).
			Ease(EaseType.EaseOutBack).
			OnStart(OnShowStepStart, new object[]{index}).
			OnComplete(OnShowStepComplete, new object[]{index}));

		buttonTransform.localScale = new Vector3(0.75f, 0.75f, 1f);

		HOTween.To(buttonTransform, 0.2f, new TweenParms().
			Prop("localScale", new Vector3(1f, 1f, 1f)));
	}

	private void OnShowStepStart(TweenEvent e) {
		int index = (int)((object[])e.parms)[0];

		buttons[index].gameObject.SetActive(true);
	}

	private void OnShowStepComplete(TweenEvent e) {
		int index = (int)((object[])e.parms)[0];

		// The chain continues while higher indices remain; with four buttons it shows 1, 2 and 3,
		// then ends.
		if(buttons.Length - 1 > index) {
			ShowButton(index + 1);
		}
		else {
			OnShowAnimCompleted();
		}
	}

	private void OnShowAnimCompleted() {
	}

	private void HideSettingsButtons() {
		if(!_isButtonsVisible) {
			return;
		}

		_isButtonsVisible = false;

		// Folding starts at the last button and moves down toward index 1.
		HideButton(buttons.Length - 1);
	}

	/// <summary>
	/// The position is not reset first, so the button slides from wherever it is onto the lower
	/// button in 0.1 seconds and shrinks to 0.75.
	/// </summary>
	private void HideButton(int index) {
		_buttonShowIndex = index;

		Transform buttonTransform = buttons[index].transform;
		Transform lowerButtonTransform = buttons[index - 1].transform;

		Vector3 pos = lowerButtonTransform.localPosition;
		pos.z = buttonTransform.localPosition.z;

		HOTween.To(buttonTransform, 0.1f, new TweenParms().
			Prop("localPosition", pos).
			Ease(EaseType.Linear).
			OnComplete(OnHideStepComplete, new object[]{index}));

		HOTween.To(buttonTransform, 0.1f, new TweenParms().
			Prop("localScale", new Vector3(0.75f, 0.75f, 1f)));
	}

	private void OnHideStepComplete(TweenEvent e) {
		int index = (int)((object[])e.parms)[0];

		buttons[index].gameObject.SetActive(false);

		// HideButton has just set _buttonShowIndex to index, so this is index - 1. Index 1 is the
		// last button to fold, and after it the main icon changes back.
		if(index > 1) {
			HideButton(_buttonShowIndex - 1);
		}
		else {
			OnHideAnimCompleted();
		}
	}

	private void OnHideAnimCompleted() {
		GetButton("Main").ChangeIcon(settingsIcon, true);
	}

	// On Music button pressed
	private void MusicButtonPressed() {
		// This does not refresh the overlay. UpdateMusicButton runs from OnMusicStatusChanged and
		// when the menu opens.
		DataManager.Instance.isMusicEnabled = !DataManager.Instance.isMusicEnabled;
	}

	private void UpdateMusicButton() {
		GetButton("Music").SetOverlayIconVisible(!DataManager.Instance.isMusicEnabled);
	}

	// On Sound button pressed
	private void SoundButtonPressed() {
		DataManager.Instance.isSoundEnabled = !DataManager.Instance.isSoundEnabled;
	}

	private void UpdateSoundButton() {
		GetButton("Sound").SetOverlayIconVisible(!DataManager.Instance.isSoundEnabled);
	}

	// On Battery button pressed
	private void BatteryButtonPressed() {
		// The battery icon is refreshed right here, with animation.
		QualityManager.SetBatterySaveMode(!QualityManager.batterySaveMode, true);
		UpdateBatteryButton();
	}

	private void UpdateBatteryButton(bool withAnimation = true) {
		GetButton("Battery").ChangeIcon(
			QualityManager.batterySaveMode ? batteySaveOnIcon : batteySaveOffIcon, withAnimation);
	}

	// On Language button pressed
	private void LanguageButtonPressed() {
		ShowNextLanguage();
	}

	/// <summary>
	/// Cycles through languageIcons in array order. With keys en, fr and de and de current, the
	/// modulo wraps to en. A current code missing from the list changes nothing.
	/// </summary>
	private void ShowNextLanguage() {
		string nextLanguageCode = null;
		string currentLanguageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;

		for(int i = 0; i < languageIcons.Length; ++i) {
			if(languageIcons[i].key == currentLanguageCode) {
				nextLanguageCode = languageIcons[(i + 1) % languageIcons.Length].key;
				break;
			}
		}

		if(nextLanguageCode != null) {
			ChangeLanguage(nextLanguageCode);
			UpdateLanguageButton(true);
		}
	}

	private void ChangeLanguageSprite(string languageCode, bool withAnimation) {
		GetButton("Language").ChangeIcon(GetLanguageSprite(languageCode), withAnimation);
	}

	private void UpdateLanguageButton(bool withAnimation) {
		ChangeLanguageSprite(I2.Loc.LocalizationManager.CurrentLanguageCode, withAnimation);
	}

	private void ChangeLanguage(string languageCode) {
		I2.Loc.LocalizationManager.CurrentLanguageCode = languageCode;
		// Raises the language-changed event after the code is set, so handlers read the new
		// language.
		EventManager.LanguageChanged();
	}

	/// <summary>
	/// Returns null when no key matches, and ChangeIcon then receives null as the sprite.
	/// </summary>
	private Sprite GetLanguageSprite(string languageCode) {
		foreach(SpriteItem item in languageIcons) {
			if(item.key == languageCode) {
				return item.sprite;
			}
		}

		return null;
	}

	private void RestorePurchaseButtonPressed() {
		// Purchases are restored only when IAPManager reports it is initialized; otherwise an
		// error popup is shown.
		if(IAPManager.Instance.IsInitialized()) {
			IAPManager.Instance.RestorePurchases();
		}
		else {
			ShowErrorPopup();
		}
	}

	/// <summary>
	/// Returns the first button with a matching name, or null. Callers use the result directly, so
	/// every name looked up here must exist in buttons.
	/// </summary>
	private HomeSettingsButton GetButton(string name) {
		foreach(HomeSettingsButton button in buttons) {
			if(button.buttonName == name) {
				return button;
			}
		}

		return null;
	}

	public void OnButtonDown(HomeSettingsButton button) {
		
	}

	public void OnButtonUp(HomeSettingsButton button) {
		string name = button.buttonName;

		// Each known name maps to one action, and any other name does nothing.
		if(name == "Main") {
			SettingsButtonPressed();
		}
		else if(name == "Music") {
			MusicButtonPressed();
		}
		else if(name == "Sound") {
			SoundButtonPressed();
		}
		else if(name == "Battery") {
			BatteryButtonPressed();
		}
		else if(name == "Language") {
			LanguageButtonPressed();
		}
		else if(name == "RestorePurchase") {
			RestorePurchaseButtonPressed();
		}
	}

	private void ShowErrorPopup() {
		Popup popup = PopupManager.CreateError();
		popup.Show(true, true);
	}

	private void OnMusicStatusChanged(bool active) {
		UpdateMusicButton();
	}

	private void OnSoundStatusChanged(bool active) {
		UpdateSoundButton();
	}

	/// <summary>
	/// Both handlers are removed in OnDisable and OnDestroy, and removing a delegate that is no
	/// longer subscribed does nothing.
	/// </summary>
	private void OnEnable() {
		EventManager.OnMusicStatusChanged += OnMusicStatusChanged;
		EventManager.OnSoundStatusChanged += OnSoundStatusChanged;
	}

	private void OnDisable() {
		UnsubscribeEvent();
	}

	private void OnDestroy() {
		UnsubscribeEvent();
	}

	private void UnsubscribeEvent() {
		EventManager.OnMusicStatusChanged -= OnMusicStatusChanged;
		EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
	}
}
