/*
 * Shows a "save me" pop-up that offers to continue the game by watching a rewarded video, with an
 * optional closing countdown and skip button controlled by DataManager's save-me settings. Init
 * hides every element and locks interaction. The show animation fades the elements in, and its
 * completion starts the countdown, reveals the skip button and, when neither is configured, allows
 * dismissal by touch or the back button. Every exit without watching (timeout, skip, touch, back)
 * goes through Dismissed, which reports to the GameController before closing, while a finished
 * video reports use and closes directly.
 */
using UnityEngine;
using I2.Loc;
using TMPro;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SaveMeContent : PopupContent {

	#region Properties

	private GameController _gameController;
	private DataManager _dataManager;
	/// <summary>
	/// Supplies the countdown, skip button and dismissal rules; cached once in Init.
	/// </summary>
	private SaveMeSettings _saveMeSettings;

	/// <summary>
	/// Working copy of the circle material's color. Its alpha is set before each fade tween, so
	/// show and hide reuse the same RGB.
	/// </summary>
	private Color circleColor = Color.white;
	/// <summary>
	/// Taken from Renderer.material, which gives this renderer its own instance, so fading it does
	/// not change other objects that share the material.
	/// </summary>
	private Material circleMaterial;
	
	/// <summary>
	/// Update decrements _countDownInSeconds only while this is true, using unscaled time.
	/// </summary>
	private bool _isCountDownRunning;
	private float _countDownInSeconds;
	
	/// <summary>
	/// Gates touch dismissal and the back button. Init sets it to false, so the pop-up ignores
	/// input until it is on screen and dismissable, or a rewarded video ends without finishing.
	/// </summary>
	private bool _isInteractionEnabled = true;
	/// <summary>
	/// True when neither countdown-to-close nor a skip button is configured; an unfinished video
	/// also sets it when there is no skip button. Touch dismissal requires it.
	/// </summary>
	private bool _isDismissable;
	
	/// <summary>
	/// Limits the shared AdManager start event to videos started from this pop-up.
	/// </summary>
	private bool _isRewardedVideoPlaying;
	#endregion

	#region Linked Objects
	[Header("Linked Objects")]
	public TextMeshPro labelTitle;
	public MeshRenderer circleRenderer;
	public BuildCircleMesh circleMesh;
	public SpriteRenderer iconRenderer;
	public SpriteRenderer bgRenderer;
	public StandardButton buttonWatchVideo;
	public StandardButton buttonSkip;
	#endregion

	#region Init
	/// <summary>
	/// Must precede the show animation, which tweens from the zeroed scales and transparent colors
	/// set here.
	/// </summary>
	public void Init (GameController gameController) {
		_gameController = gameController;
		_dataManager = DataManager.Instance;
		_saveMeSettings = _dataManager.saveMeSettings;

		// Set texts
		labelTitle.text = LocalizationManager.GetTermTranslation("SAVE_ME/TITLE");
		buttonWatchVideo.text = LocalizationManager.GetTermTranslation("BUTTON/CONTINUE");

		// Hide linked objects
		bgRenderer.transform.localScale = Vector3.zero;
		iconRenderer.transform.localScale = Vector3.zero;

		labelTitle.color = new Color(1, 1, 1, 0);
		buttonWatchVideo.color = new Color(1, 1, 1, 0);

		// Circle materials
		circleMaterial = circleMesh.GetComponent<MeshRenderer>().material;
		// The circle starts fully transparent; PlayShowAnimation raises its alpha to 1.
		circleColor = circleMaterial.color;
		circleColor.a = 0f;
		circleMaterial.color = circleColor;

		// Circle
		circleRenderer.sortingLayerName = iSlash.Config.sortingLayerNameGUI;
		
		// Skip button
		HideSkipButton();
		
		// Dismissible?
		_isDismissable = !_saveMeSettings.useCountDownToClose && !_saveMeSettings.showSkipButton;
		
		// Disable inputs
		SetInteractions(false);
		
		// Play music
		MusicManager.Instance.Play("Save Me");
		
		LogEvent("Open");
	}
	#endregion
	
	#region Updates
	/// <summary>
	/// Example: with closeCountDownInSeconds 5 and 2 seconds elapsed, 3 remain, the ratio is 0.6
	/// and startAngle becomes 144. The ratio is clamped at 0, and a remaining time that overshoots
	/// below zero still triggers TimeIsUp. The divisor is nonzero because StartCountDown is only
	/// called when the setting is above zero.
	/// </summary>
	void Update () {
		if (_isCountDownRunning) {
			_countDownInSeconds -= Time.unscaledDeltaTime;
			
			// Ratio
			float ratio  = _countDownInSeconds/_saveMeSettings.closeCountDownInSeconds;
			if (ratio < 0f) {
				ratio = 0f;
			}
			
			// Update circle
			SetCountDownCircle(ratio);
			
			// Time is up
			if (_countDownInSeconds <= 0f) {
				TimeIsUp();
			}
		}
	}
	#endregion
	
	#region Functions - CountDown
	private void StartCountDown(float time) {
		_isCountDownRunning = true;
		_countDownInSeconds = time;
		
		// Circle
		circleMesh.gameObject.SetActive(true);
		SetCountDownCircle(1f);
	}
	
	/// <summary>
	/// Freezes the countdown and leaves the circle visible at its current angle, unlike
	/// HideCountDown.
	/// </summary>
	private void StopCountDown() {
		_isCountDownRunning = false;
	}
	
	private void HideCountDown() {
		_isCountDownRunning = false;
		circleMesh.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Clears the running flag before Dismissed so Update cannot dismiss a second time.
	/// </summary>
	private void TimeIsUp() {
		_isCountDownRunning = false;
		Dismissed();
	}
	
	/// <summary>
	/// A ratio of 1 gives startAngle 0 and a ratio of 0 gives 360, so the angle grows as time runs
	/// out.
	/// </summary>
	private void SetCountDownCircle(float ratio) {
		circleMesh.startAngle = 360f*(1-ratio);
	}
	#endregion
	
	#region Functions
	/// <summary>
	/// Shared exit for timeout, skip, touch and back button: the GameController is told the save
	/// was dismissed before the popup closes.
	/// </summary>
	private void Dismissed() {
		_gameController.OnSaveMeDismissedOnHelperPopup(popup);
		popup.Close(true, true);
		
		LogEvent("Dismissed");
	}
	
	/// <summary>
	/// Used after a finished video, where the GameController has already been told the save was
	/// used.
	/// </summary>
	private void ClosePopup() {
		popup.Close(true, true);
	}
	#endregion
	
	#region Animations
	private PopupContent.TransactionAnimAction onTransactionCompleteAction;
	
	public override void OnPopupContentShowAnimStart (PopupContent.TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentShowAnimStart (onTransactionComplete);
		PlayShowAnimation(onTransactionComplete);
	}
	
	public override void OnPopupContentDisappearAnimStart (PopupContent.TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentDisappearAnimStart (onTransactionComplete);
		HideAnimation(onTransactionComplete);
	}
	
	/// <summary>
	/// The circle's scale tween ends last, at 0.65 seconds (0.3 delay plus 0.35), and its
	/// completion starts the countdown and skip logic.
	/// </summary>
	void PlayShowAnimation (PopupContent.TransactionAnimAction onTransactionComplete) {
			onTransactionCompleteAction = onTransactionComplete;
		
		// Bg 
		HOTween.To(bgRenderer.transform, 0.4f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack));
		
		// Icon 
		HOTween.To(iconRenderer.transform, 0.4f, new TweenParms().Delay(0.15f).Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack));
		
		// Circle
		circleColor.a = 1f;
		HOTween.To(circleMaterial, 0.35f, new TweenParms().Delay(0.3f).Prop("color", circleColor).Ease(EaseType.EaseOutSine));

		// From-tween: the circle starts at 1.2 scale and shrinks to its set scale while fading in.
		HOTween.From(circleMesh.transform, 0.35f, new TweenParms().Delay(0.3f).Prop("localScale", new Vector3(1.2f, 1.2f, 1)).Ease(EaseType.EaseOutSine).OnComplete(OnShowAnimationComplete));
		
		// Texts
		HOTween.To(labelTitle, 0.3f, new TweenParms().Delay(0.2f).Prop("color", new Color(1, 1, 1, 1)).Ease(EaseType.EaseOutSine));
		HOTween.From(labelTitle.transform, 0.3f, new TweenParms().Delay(0.2f).Prop("localPosition", labelTitle.transform.localPosition - new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseOutSine));
		
		// Button
		HOTween.To(buttonWatchVideo, 0.3f, new TweenParms().Delay(0.2f).Prop("color", new Color(1, 1, 1, 1)).Ease(EaseType.EaseOutSine));
		HOTween.From(buttonWatchVideo.transform, 0.3f, new TweenParms().Delay(0.2f).Prop("localPosition", buttonWatchVideo.transform.localPosition + new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseOutSine));
	}
	
	/// <summary>
	/// The countdown runs only when it is enabled and its duration is positive; otherwise the
	/// circle is hidden. A skip delay of zero or less shows the button at once, without the pop-in.
	/// </summary>
	private void OnShowAnimationComplete () {
		if (_saveMeSettings.useCountDownToClose && _saveMeSettings.closeCountDownInSeconds > 0f) {
			StartCountDown(_saveMeSettings.closeCountDownInSeconds);
		} else {
			HideCountDown();
		}
		
		// Skip button
		if (_saveMeSettings.showSkipButton) {
			float time = _saveMeSettings.showSkipButtonInSeconds;
			if (time > 0f) {
				ShowSkipButton(time);
			} else {
				ShowSkipButton();
			}
		}

		// With neither a countdown nor a skip button, touch and the back button are the way out.
		if (_isDismissable) {
			_isInteractionEnabled = true;
		}

		// Button attraction
		buttonWatchVideo.SetAttractionAnimation(true);
		
		// Completion
		if (onTransactionCompleteAction != null) { onTransactionCompleteAction(); }
	}
	
	/// <summary>
	/// Completion comes from the background fade, which ends at 0.5 seconds together with the skip
	/// button tweens.
	/// </summary>
	private void HideAnimation (PopupContent.TransactionAnimAction onTransactionComplete) {
			onTransactionCompleteAction = onTransactionComplete;
		
		// Icon
		HOTween.To(iconRenderer.transform, 0.3f, new TweenParms().Prop("localScale", new Vector3(0.35f, 0.35f, 1)).Ease(EaseType.EaseInBack));
		HOTween.To(iconRenderer, 0.3f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
		
		// Circle
		circleColor.a = 0f;
		HOTween.To(circleMaterial, 0.3f, new TweenParms().Delay(0.125f).Prop("color", circleColor));
		HOTween.To(circleMesh.transform, 0.3f, new TweenParms().Delay(0.125f).Prop("localScale", new Vector3(1.2f, 1.2f, 1)).Ease(EaseType.EaseInBack));
		
		// Bg 
		HOTween.To(bgRenderer.transform, 0.3f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(0.35f, 0.35f, 1)).Ease(EaseType.EaseInBack));
		HOTween.To(bgRenderer, 0.3f, new TweenParms().Delay(0.2f).Prop("color", new Color(1, 1, 1, 0)).OnComplete(OnHideAnimationCompleted));
		
		// Texts
		HOTween.To(labelTitle, 0.25f, new TweenParms().Delay(0.1f).Prop("color", new Color(1, 1, 1, 0)));
		HOTween.To(labelTitle.transform, 0.25f, new TweenParms().Delay(0.1f).Prop("localPosition", labelTitle.transform.localPosition + new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseInSine));
		
		// Button
		HOTween.To(buttonWatchVideo, 0.25f, new TweenParms().Delay(0.15f).Prop("color", new Color(1, 1, 1, 0)));
		HOTween.To(buttonWatchVideo.transform, 0.25f, new TweenParms().Delay(0.15f).Prop("localPosition", buttonWatchVideo.transform.localPosition - new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseInSine));

		// Skip Buttons
		HOTween.To(buttonSkip, 0.25f, new TweenParms().Delay(0.25f).Prop("color", new Color(1, 1, 1, 0)));
		HOTween.To(buttonSkip.transform, 0.25f, new TweenParms().Delay(0.25f).Prop("localPosition", buttonSkip.transform.localPosition - new Vector3(0, 0.25f, 0)).Ease(EaseType.EaseInSine));
	}
	
	private void OnHideAnimationCompleted () {
		if (onTransactionCompleteAction != null) { onTransactionCompleteAction(); }
	}
	#endregion
	
	#region Lifecycle Callback
	/// <summary>
	/// Stops the countdown so Update cannot call TimeIsUp and close the pop-up again while it
	/// exits.
	/// </summary>
	public override void OnWillExitScreen () {
		base.OnWillExitScreen ();
		StopCountDown();
	}
	#endregion
	
	#region Rewarded Video
	private void ShowRewardedVideo () {
		StopCountDown(); // Stop the timer while watching video
		
		_isRewardedVideoPlaying = true;
		AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.SaveMe, new AdManager.RewardedVideoFinishDelegate(OnRewardedVideoDidFinish));
	}
	
	private void OnRewardedVideoStart () {
		if (_isRewardedVideoPlaying) {
			// Turn off inputs
			SetInteractions(false);
		}
	}
	
	/// <summary>
	/// For a finished video, the GameController is told the save was used, the interstitial timer
	/// is reset and the pop-up closes without going through Dismissed. Otherwise interaction
	/// returns, and without a skip button the pop-up becomes dismissable by touch.
	/// </summary>
	private void OnRewardedVideoDidFinish (AdManager.RewardedVideoStatus status) {
		_isRewardedVideoPlaying = false;
		
		if (status == AdManager.RewardedVideoStatus.Finished) {
			_gameController.OnSaveMeUsedOnHelperPopup(popup);
			// Close the popup
			AdManager.Instance.ResetInterstitialAdShowTime();
			ClosePopup();
			
			LogEvent("RewardedVideo:Completed");
			
		} else {
			SetInteractions(true);
			
			if (!_saveMeSettings.showSkipButton) {
				// Make this dismissable
				_isDismissable = true;
			}
			
			LogEvent("RewardedVideo:NotFinished");
		}
	}
	#endregion
	
	#region Buttons
	/// <summary>
	/// Blocks repeat handling until On_TouchUp, so one held touch dismisses at most once.
	/// </summary>
	private bool touchDown;
	/// <summary>
	/// Ignores touches while a button is held, so pressing Watch or Skip does not also count as a
	/// dismissing touch. A null picked object means empty space, which dismisses too.
	/// </summary>
	private void On_TouchDown(Gesture gesture) {
		if (touchDown) { return; }
		if (buttonDown) { return; }
		if (!_isInteractionEnabled) { return; }
		
		touchDown = true;
		
		if (_isDismissable) {
			GameObject pickedObject = gesture.GetCurrentPickedObject();
			if (pickedObject == null || CanUserDismissByTouch(pickedObject)) {
				// The user can dismiss the popup by touching anywhere
				Dismissed();
			}
		}
	}
	
	private void On_TouchUp(Gesture gesture) {
		touchDown = false;
	}
	
	private bool buttonDown;
	/// <summary>
	/// Set on the press and cleared on the release of any button, which lets On_TouchDown skip
	/// touches that start on a button.
	/// </summary>
	private void On_ButtonDown(Button button) {
		buttonDown = true;
	}
	
	private void On_ButtonUp(Button button) {
		buttonDown = false;
		
		switch (button.buttonName) {
			case "Watch":
				ShowRewardedVideo();
				break;
			case "Skip":
				Dismissed();
				break;
		}
	}
	
	/// <summary>
	/// Sets the touch and back-button gate and the buttons' active state together.
	/// </summary>
	private void SetInteractions (bool enabled) {
		_isInteractionEnabled = enabled;
		
		SetButtonsEnabled(enabled);
	}
	
	private void SetButtonsEnabled (bool enabled) {
		buttonWatchVideo.isActive = enabled;
		buttonSkip.isActive = enabled;
	}
	
	/// <summary>
	/// Changes only the buttons; the touch and back-button gate in _isInteractionEnabled stays as
	/// it is.
	/// </summary>
	public override void OnButtonStatusChanged (bool enabled) {
		SetButtonsEnabled (enabled);
	}
	
	/// <summary>
	/// Compares only against the two buttons' own game objects; any other object counts as
	/// background.
	/// </summary>
	private bool CanUserDismissByTouch (GameObject touchedObject) {
		return touchedObject != buttonWatchVideo.gameObject && touchedObject != buttonSkip.gameObject;
	}
	
	/// <summary>
	/// Activates the button, then a From-tween grows it from zero scale over 0.15 seconds after the
	/// given delay.
	/// </summary>
	private void ShowSkipButton (float delay) {
		ShowSkipButton();
		// Animation
		HOTween.From(buttonSkip.transform, 0.15f, new TweenParms().Delay(delay).Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutSine));
	}
	
	private void ShowSkipButton () {
		buttonSkip.gameObject.SetActive(true);
		buttonSkip.SetText(LocalizationManager.GetTermTranslation("BUTTON/NO_THANKS"));
	}
	
	private void HideSkipButton () {
		buttonSkip.gameObject.SetActive(false);
	}
	#endregion
	
	#region Physical Buttons
	/// <summary>
	/// Gated by _isInteractionEnabled alone, not _isDismissable, so after an unfinished video the
	/// back button dismisses even when a skip button is configured.
	/// </summary>
	public override void OnPhysicalBackButtonPressed () {
		if (_isInteractionEnabled) {
			Dismissed();
		}
	}
	#endregion
	
	#region Private - Analytics
	protected void LogEvent (string eventName) {
		AnalyticsManager.LogEvent("SaveMe:" + eventName);
	}
	#endregion
	
	#region Subscription
	/// <summary>
	/// Subscriptions follow the enabled state. OnDisable and OnDestroy both remove them, and
	/// removing a handler that is not attached has no effect.
	/// </summary>
	void OnEnable () {
		EasyTouch.On_TouchDown += new EasyTouch.TouchDownHandler(On_TouchDown);
		EasyTouch.On_TouchUp += new EasyTouch.TouchUpHandler(On_TouchUp);
		AdManager.OnRewardedVideoStart += OnRewardedVideoStart;
	}
	
	void OnDisable () {
		UnsubscribeEvent();
	}
	
	void OnDestroy () {
		UnsubscribeEvent();
	}

	void UnsubscribeEvent () {
		EasyTouch.On_TouchDown -= On_TouchDown;
		EasyTouch.On_TouchUp -= On_TouchUp;
		AdManager.OnRewardedVideoStart -= OnRewardedVideoStart;
	}
	#endregion
}
