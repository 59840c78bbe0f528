/*
 * Runs the pause popup's content. Init prepares localized text, transparent controls and the
 * toggle icons. The popup's show and disappear hooks then start staggered HOTween fades and
 * slides, which end by invoking the callback handed in. Button releases arrive as names and route
 * to resume (close), store, the music and sound toggles, and two debug actions that are only shown
 * in InternalTest builds. The toggles flip flags on DataManager.Instance, and the overlay icons
 * are redrawn from those flags by EventManager status handlers attached while the component is
 * enabled.
 */
using UnityEngine;
using Holoville.HOTween;
using iSlash;

public class PauseContent : PopupContent
{
	#region Interface Variables

	[Header("Linked Objects")]
	public TMPro.TextMeshPro labelTitle;
	public SpriteRenderer spriteRendererSensei;
	public SpriteRenderer spriteRendererSenseiBg;

	public StandardButton buttonResume;
	public StandardButton buttonStore;
	public StandardButton buttonMusic;
	public StandardButton buttonSound;

	public StandardButton buttonDebugShowLogs;
	public StandardButton buttonDebugRemoveSettings;

	#endregion

	#region Private Variables

	/// <summary>
	/// Holds the callback of whichever show or hide animation started last. Both completion
	/// handlers invoke what is stored here at the moment they run, and skip it when it is null.
	/// </summary>
	private TransactionAnimAction onTransactionCompleteAction;

	#endregion

	#region Core

	/// <summary>
	/// Must run before the show animation. It leaves the title and buttons fully transparent and
	/// the two sensei sprites inactive, so the tweens in PlayShowAnimation can fade and pop them
	/// in.
	/// </summary>
	public void Init(GameController gameController)
	{
		labelTitle.text = I2.Loc.LocalizationManager.GetTermTranslation("PAUSE/TITLE");

		// White with alpha 0; the show animation tweens these colors to opaque white.
		labelTitle.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		buttonResume.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		buttonStore.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		buttonMusic.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		buttonSound.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		spriteRendererSenseiBg.gameObject.SetActive(false);
		spriteRendererSensei.gameObject.SetActive(false);

		// Syncs the overlay icons with the current DataManager flags, since the status handlers
		// only react to later changes.
		UpdateMusicButton();
		UpdateSoundButton();

		// In InternalTest builds the debug buttons start transparent like the others and are
		// animated in; in every other build they are deactivated and never shown.
		if (Config.BUILD_TYPE == Config.BuildType.InternalTest)
		{
			buttonDebugShowLogs.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			buttonDebugRemoveSettings.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

			UpdateDebugButton();
		}
		else
		{
			buttonDebugShowLogs.gameObject.SetActive(false);
			buttonDebugRemoveSettings.gameObject.SetActive(false);
		}
	}

	private void ClosePopup()
	{
		popup.Close();
	}

	/// <summary>
	/// Dispatches on the button's buttonName string; a name that matches no case is ignored.
	/// </summary>
	private void On_ButtonUp(Button button)
	{
		switch (button.buttonName)
		{
			case "Resume":
				{
					ClosePopup();
				}
				break;
			case "Store":
				{
					// Opens the store on the slashes tab without closing this popup.
					ShowStorePopup(StoreContent.TAB_SLASHES);
				}
				break;
			case "Music":
				{
					MusicButtonPressed();
				}
				break;
			case "Sound":
				{
					SoundButtonPressed();
				}
				break;
			case "DebugShowLogs":
				{
					DebugShowLogsButtonPressed();
				}
				break;
			case "DebugRemoveSettings":
				{
					DebugRemoveSettingsButtonPressed();
				}
				break;
		}
	}

	/// <summary>
	/// The chained assignment runs right to left, so Resume, Sound, Music and Store all receive the
	/// same enabled value in one statement.
	/// </summary>
	public override void OnButtonStatusChanged(bool enabled)
	{
		buttonResume.isActive = buttonSound.isActive = buttonMusic.isActive = buttonStore.isActive = enabled;
	}
	#endregion

	#region Selection Methods

	/// <summary>
	/// Only flips the stored flag. The icon is redrawn by UpdateMusicButton, which runs from Init
	/// and from the OnMusicStatusChanged handler, not from here.
	/// </summary>
	private void MusicButtonPressed()
	{
		DataManager.Instance.isMusicEnabled = !DataManager.Instance.isMusicEnabled;
	}

	/// <summary>
	/// The overlay icon is visible while music is disabled; for example, isMusicEnabled false shows
	/// it.
	/// </summary>
	private void UpdateMusicButton()
	{
		buttonMusic.SetOverlayIconVisible(!DataManager.Instance.isMusicEnabled);
	}

	/// <summary>
	/// Same pattern as the music toggle: flips the flag and leaves the icon to the
	/// OnSoundStatusChanged handler.
	/// </summary>
	private void SoundButtonPressed()
	{
		DataManager.Instance.isSoundEnabled = !DataManager.Instance.isSoundEnabled;
	}

	private void UpdateSoundButton()
	{
		buttonSound.SetOverlayIconVisible(!DataManager.Instance.isSoundEnabled);
	}

	private void DebugShowLogsButtonPressed()
	{
		DataManager.Instance.isDebugOutputEnabled = !DataManager.Instance.isDebugOutputEnabled;
	}

	private void UpdateDebugButton()
	{
		buttonDebugShowLogs.SetOverlayIconVisible(!DataManager.Instance.isDebugOutputEnabled);
	}

	/// <summary>
	/// Clears every PlayerPrefs key, then deletes the user data file; nothing here closes the popup
	/// or refreshes the displayed toggles.
	/// </summary>
	private void DebugRemoveSettingsButtonPressed()
	{
		PlayerPrefs.DeleteAll();
		DataManager.Instance.userData.DeleteFile();
	}

	#endregion

	#region Animation Methods

	/// <summary>
	/// Staggers the pieces by delay. The background scales and fades in from zero at once, the
	/// sensei follows at 0.15s and the title at 0.2 to 0.25s. Resume, Store, Music and Sound then
	/// follow 0.05s apart from 0.35s, each rising 0.5 units from below. HOTween.From starts a
	/// property at the given value and ends at its current one, so the current transforms are the
	/// final layout.
	/// </summary>
	private void PlayShowAnimation(TransactionAnimAction onTransactionComplete)
	{
		onTransactionCompleteAction = onTransactionComplete;
		spriteRendererSenseiBg.gameObject.SetActive(true);
		HOTween.From(spriteRendererSenseiBg.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));
		HOTween.From(spriteRendererSenseiBg, 0.4f, new TweenParms().Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)).Ease(EaseType.EaseOutBack));

		spriteRendererSensei.gameObject.SetActive(true);
		HOTween.From(spriteRendererSensei.transform, 0.3f, new TweenParms().Delay(0.15f).Prop("localScale", new Vector3(0.5f, 0.5f, 1.0f)).Ease(EaseType.EaseOutBack));
		HOTween.From(spriteRendererSensei, 0.3f, new TweenParms().Delay(0.15f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));

		HOTween.To(labelTitle, 0.3f, new TweenParms().Delay(0.2f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)).Ease(EaseType.EaseOutSine));
		HOTween.From(labelTitle.transform, 0.3f, new TweenParms().Delay(0.25f).Prop("localPosition", labelTitle.transform.localPosition - new Vector3(0.0f, 0.25f, 0.0f)).Ease(EaseType.EaseOutSine));

		HOTween.From(buttonResume.transform, 0.3f, new TweenParms().Delay(0.35f).Prop("localPosition", buttonResume.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
		HOTween.To(buttonResume, 0.3f, new TweenParms().Delay(0.35f).Prop("color", Color.white));

		HOTween.From(buttonStore.transform, 0.3f, new TweenParms().Delay(0.4f).Prop("localPosition", buttonStore.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
		HOTween.To(buttonStore, 0.3f, new TweenParms().Delay(0.4f).Prop("color", Color.white));

		HOTween.From(buttonMusic.transform, 0.3f, new TweenParms().Delay(0.45f).Prop("localPosition", buttonMusic.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
		HOTween.To(buttonMusic, 0.3f, new TweenParms().Delay(0.45f).Prop("color", Color.white));

		HOTween.From(buttonSound.transform, 0.3f, new TweenParms().Delay(0.5f).Prop("localPosition", buttonSound.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
		// This tween carries the completion callback: a 0.5s delay plus 0.3s duration, so
		// OnShowAnimationComplete runs 0.8s after the show starts.
		HOTween.To(buttonSound, 0.3f, new TweenParms().Delay(0.5f).Prop("color", Color.white).OnComplete(OnShowAnimationComplete));

		// The debug buttons continue the 0.05s stagger at 0.55s and 0.6s; their tweens carry no
		// callback.
		if (Config.BUILD_TYPE == Config.BuildType.InternalTest)
		{
			HOTween.From(buttonDebugShowLogs.transform, 0.3f, new TweenParms().Delay(0.55f).Prop("localPosition", buttonDebugShowLogs.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
			HOTween.To(buttonDebugShowLogs, 0.3f, new TweenParms().Delay(0.55f).Prop("color", Color.white));

			HOTween.From(buttonDebugRemoveSettings.transform, 0.3f, new TweenParms().Delay(0.6f).Prop("localPosition", buttonDebugRemoveSettings.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)));
			HOTween.To(buttonDebugRemoveSettings, 0.3f, new TweenParms().Delay(0.6f).Prop("color", Color.white));
		}
	}

	/// <summary>
	/// Starts the attraction animation on Resume, then hands control back through the stored
	/// callback.
	/// </summary>
	private void OnShowAnimationComplete()
	{
		buttonResume.SetAttractionAnimation(true, false);
		if (onTransactionCompleteAction != null)
		{
			onTransactionCompleteAction();
		}
	}

	/// <summary>
	/// Reverses the show. The sensei shrinks to half size and fades, the title and buttons fade
	/// while sliding 0.25 or 0.5 units down, and the background shrinks to zero. Each target
	/// position is read when its tween is created, so it is relative to where the element sits at
	/// that moment.
	/// </summary>
	private void HideAnimation(TransactionAnimAction onTransactionComplete)
	{
		onTransactionCompleteAction = onTransactionComplete;
		HOTween.To(spriteRendererSensei.transform, 0.35f, new TweenParms().Prop("localScale", new Vector3(0.5f, 0.5f, 1.0f)).Ease(EaseType.EaseInBack));
		HOTween.To(spriteRendererSensei, 0.15f, new TweenParms().Delay(0.2f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));

		HOTween.To(labelTitle, 0.25f, new TweenParms().Delay(0.1f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
		HOTween.To(labelTitle.transform, 0.25f, new TweenParms().Delay(0.1f).Prop("localPosition", labelTitle.transform.localPosition - new Vector3(0.0f, 0.25f, 0.0f)).Ease(EaseType.EaseInSine));

		HOTween.To(spriteRendererSenseiBg.transform, 0.25f, new TweenParms().Delay(0.2f).Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack));
		HOTween.To(spriteRendererSenseiBg, 0.25f, new TweenParms().Delay(0.2f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));

		HOTween.To(buttonResume, 0.25f, new TweenParms().Delay(0.25f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
		HOTween.To(buttonResume.transform, 0.25f, new TweenParms().Delay(0.15f).Prop("localPosition", buttonResume.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));

		HOTween.To(buttonStore, 0.25f, new TweenParms().Delay(0.3f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
		HOTween.To(buttonStore.transform, 0.25f, new TweenParms().Delay(0.3f).Prop("localPosition", buttonStore.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));

		// The hide callback rides on the Music fade: a 0.25s delay plus 0.25s duration, so
		// OnHideAnimationCompleted fires 0.5s after hiding starts.
		HOTween.To(buttonMusic, 0.25f, new TweenParms().Delay(0.25f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)).OnComplete(OnHideAnimationCompleted));
		HOTween.To(buttonMusic.transform, 0.25f, new TweenParms().Delay(0.25f).Prop("localPosition", buttonMusic.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));

		HOTween.To(buttonSound, 0.25f, new TweenParms().Delay(0.2f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
		HOTween.To(buttonSound.transform, 0.25f, new TweenParms().Delay(0.2f).Prop("localPosition", buttonSound.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));

		if (Config.BUILD_TYPE == Config.BuildType.InternalTest)
		{
			HOTween.To(buttonDebugShowLogs, 0.25f, new TweenParms().Delay(0.15f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
			HOTween.To(buttonDebugShowLogs.transform, 0.25f, new TweenParms().Delay(0.15f).Prop("localPosition", buttonDebugShowLogs.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));

			HOTween.To(buttonDebugRemoveSettings, 0.25f, new TweenParms().Delay(0.15f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
			HOTween.To(buttonDebugRemoveSettings.transform, 0.25f, new TweenParms().Delay(0.15f).Prop("localPosition", buttonDebugRemoveSettings.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine));
		}
	}

	private void OnHideAnimationCompleted()
	{
		if (onTransactionCompleteAction != null)
		{
			onTransactionCompleteAction();
		}
	}

	#endregion

	#region Transaction Methods

	/// <summary>
	/// selectedTab defaults to null. The store popup is created with "PausePopup" as its first
	/// argument and shown straight away.
	/// </summary>
	private void ShowStorePopup(string selectedTab = null)
	{
		var storePopup = PopupManager.CreateStore("PausePopup", selectedTab);

		storePopup.Show();
	}

	#endregion

	#region Event Handlers

	/// <summary>
	/// The base hook runs first, then the local animation takes the same callback.
	/// </summary>
	override public void OnPopupContentShowAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentShowAnimStart(onTransactionComplete);
		PlayShowAnimation(onTransactionComplete);
	}

	override public void OnPopupContentDisappearAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentDisappearAnimStart(onTransactionComplete);
		HideAnimation(onTransactionComplete);
	}

	private void OnMusicStatusChanged(bool active)
	{
		UpdateMusicButton();
	}

	private void OnSoundStatusChanged(bool active)
	{
		UpdateSoundButton();
	}

	private void OnDebugOutputStatusChanged(bool active)
	{
		UpdateDebugButton();
	}

	#endregion

	#region Unity Methods

	/// <summary>
	/// The status handlers are attached only while the component is enabled. OnDisable and
	/// OnDestroy both detach them, and removing a handler that is no longer attached is a no-op for
	/// C# events.
	/// </summary>
	private void OnEnable()
	{
		EventManager.OnMusicStatusChanged += OnMusicStatusChanged;
		EventManager.OnSoundStatusChanged += OnSoundStatusChanged;
		EventManager.OnDebugOutputStatusChanged += OnDebugOutputStatusChanged;
	}

	private void OnDisable()
	{
		UnsubscribeEvent();
	}

	private void OnDestroy()
	{
		UnsubscribeEvent();
	}

	private void UnsubscribeEvent()
	{
		EventManager.OnMusicStatusChanged -= OnMusicStatusChanged;
		EventManager.OnSoundStatusChanged -= OnSoundStatusChanged;
		EventManager.OnDebugOutputStatusChanged -= OnDebugOutputStatusChanged;
	}

	#endregion
}
