/*
 * Lays out and drives the in-game heads-up display. Awake places the pause button, score, coin and
 * damage panels, the top gradient and the debug label against the screen edges and safe-area
 * margins; Init later supplies the GameController and the damage limit. Debug text is cached in
 * one field and reaches the label only while the DataManager flag keeps it visible, so text set
 * while hidden appears once it is shown again. In internal test builds a touch that starts and
 * ends in the bottom-right strip opens the controller's GUI. Subscriptions are added in OnEnable
 * and removed on disable or destroy.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

using iSlash;

public class GameHUD : MonoBehaviour 
{
	[Header("Linked Objects")]
	public GameplayScoreHud scoreHud;
	public GameplayCoinHud coinHud;
	public GameplayDamageHud damageHud;
	public Button buttonPause;
	public Transform topDegrade;
	public TextMeshPro debugLabel;
	
	private GameController _gameController;
	private bool _touchesEnabled = true;
	private bool _isTouchDownInDebugOutput;
	private bool _isDebugOutputIsVisible;
	private bool _isTestModeEnabled;
	private string _debugOutputText;

	void Awake ()
	{
		// Position buttons
		buttonPause.transform.position = new Vector3 (- Device.orthoScreenWidth/2 + 0.35f, -(Device.orthoScreenHeight / 2) + 0.3f + Device.screenMargin.bottom, 0);

		// Place scoreHud over top left side

		Vector3 position = scoreHud.transform.position;
		// The pivot goes 0.194 units past the left screen edge; with an ortho width of 6 it lands
		// at -3.194. Moving y down by the top margin keeps the panel below the unsafe area.
		position.x = -(Device.orthoScreenWidth*0.5f + 0.194f);
		position.y -= Device.screenMargin.top;
		scoreHud.transform.position = position;

		scoreHud.SetScore (0, false);

		// Place coinHud over top left side
		
		position = coinHud.transform.position;
		position.x = -(Device.orthoScreenWidth*0.5f + 0.194f);
		position.y -= Device.screenMargin.top;
		coinHud.transform.position = position;

		coinHud.SetCoinCount (0, false);
		
		// Place damageHud over top right side
		
		position = damageHud.transform.position;
		// Mirrors the left panels: with a width of 6 the damage panel sits at 3 - 0.194 = 2.806,
		// just inside the right edge.
		position.x = Device.orthoScreenWidth*0.5f - 0.194f;
		position.y -= Device.screenMargin.top;
		damageHud.transform.position = position;
		
		damageHud.SetDamageCount (0, false);

		// Set top degrade position
		float top_screenMargin = Device.screenMargin.top;
		Vector2 topDegradeSpriteSize = topDegrade.GetComponent<SpriteRenderer>().size;
		// Stretches the sprite across the full width and downward by the top margin; a 2x1 sprite
		// on a 6-wide screen with a 0.5 margin gets scale (3, 1.5, 1).
		topDegrade.localScale = new Vector3(Device.orthoScreenWidth / topDegradeSpriteSize.x, 1 + top_screenMargin / topDegradeSpriteSize.y, 1);
		
		// Set debug output screen pos
		Vector3 debugPosition = debugLabel.transform.position;
		debugPosition.x = (Device.orthoScreenWidth / 2) - 0.25f;
		debugPosition.y = -(Device.orthoScreenHeight / 2) + 0.35f + Device.screenMargin.bottom;
		debugLabel.transform.position = debugPosition;

		// Reads the stored flag so the label starts hidden or shown before any status event
		// arrives.
		UpdateDebugOutputVisiblity();
	}

	public void Init (GameController gameController, int damageCountToGameOver)
	{
		_gameController = gameController;
		_isTestModeEnabled = Config.BUILD_TYPE == Config.BuildType.InternalTest;

		scoreHud.Init ();
		coinHud.Init ();
		damageHud.Init (damageCountToGameOver);
	}

	public void SetDebugOutput (string text)
	{
		_debugOutputText = text;
		// While hidden only the cache changes; SetDebugOutputsVisiblity replays the cached text
		// when the label is shown again.
		if (_isDebugOutputIsVisible)
		{
			debugLabel.text = text;
		}
	}

	private void OnDebugOutputStatusChanged (bool enabled)
	{
		// Visibility is re-read from DataManager rather than taken from the event argument.
		UpdateDebugOutputVisiblity();
	}
	private void UpdateDebugOutputVisiblity ()
	{
		SetDebugOutputsVisiblity (DataManager.Instance.isDebugOutputEnabled);
	}
	
	private void SetDebugOutputsVisiblity(bool show)
	{
		_isDebugOutputIsVisible = show;
		debugLabel.gameObject.SetActive (show);
		
		if (show)
		{
			SetDebugOutput (_debugOutputText);
		}
	}

	public void SetInteractionEnabled (bool enable)
	{
		_touchesEnabled = enable;
		buttonPause.isActive = enable;

		if (!enable)
		{
			// Clearing the press flag stops a touch begun before disabling from completing a
			// debug-area tap later.
			_isTouchDownInDebugOutput = false;
		}
	}

	private void On_ButtonUp (Button button)
	{
		string buttonName = button.buttonName;
		if (buttonName == "Pause")
		{
			_gameController.OnPauseButtonPressed ();
		}
	}

	/// <summary>
	/// HOTween.From animates from the offset back to the current position: score and coin slide in
	/// from 5 units left, damage from 5 units right, over the menu-to-game transition time.
	/// </summary>
	private void OnMainMenuTransitionStart ()
	{
		// Animate HUD sliding in
		HOTween.From (scoreHud.transform, MainMenuController.TRANSACTION_TIME_TO_GAME, new TweenParms ().Prop ("localPosition", scoreHud.transform.localPosition - new Vector3 (5, 0, 0)));
		HOTween.From (coinHud.transform, MainMenuController.TRANSACTION_TIME_TO_GAME, new TweenParms ().Prop ("localPosition", coinHud.transform.localPosition - new Vector3 (5, 0, 0)));
		HOTween.From (damageHud.transform, MainMenuController.TRANSACTION_TIME_TO_GAME, new TweenParms ().Prop ("localPosition", damageHud.transform.localPosition - new Vector3 (-5, 0, 0)));
	}

	private void OnTouchStart (Gesture gesture)
	{
		if (!_touchesEnabled)
			return;
		
		// Records whether the press began in the debug area; OnTouchUp requires both the press and
		// the release to lie inside it.
		_isTouchDownInDebugOutput = IsTouchInDebugArea(gesture.position);
	}
	
	private void OnTouchUp (Gesture gesture)
	{
		if (!_touchesEnabled)
			return;
		
		if (_isTouchDownInDebugOutput  &&  IsTouchInDebugArea(gesture.position))
		{
			_gameController.ShowGUI ();
		}
	}

	private bool IsTouchInDebugArea (Vector2 pos)
	{
		// Uses pixel coordinates with the origin at the bottom-left: the right half and the bottom
		// 5%. On 1080x1920 this means x > 540 and y < 96.
		return (pos.x > Screen.width * 0.50f)  &&  (pos.y < Screen.height * 0.05f);
	}
	
	void OnEnable ()
	{
		// Touch handlers are attached only in internal test builds; UnregisterEvents repeats the
		// same check when removing them.
		if (Config.BUILD_TYPE == Config.BuildType.InternalTest)
		{
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_TouchUp += OnTouchUp;
		}
		EventManager.OnMainMenuTransitionStart += OnMainMenuTransitionStart;
		EventManager.OnDebugOutputStatusChanged += OnDebugOutputStatusChanged;
	}

	void OnDisable()
	{
		// Runs from both OnDisable and OnDestroy; removing a C# event handler that is not attached
		// has no effect.
		UnregisterEvents();
	}
	
	void OnDestroy()
	{
		UnregisterEvents();
	}

	void UnregisterEvents()
	{
		if (Config.BUILD_TYPE == Config.BuildType.InternalTest)
		{
			EasyTouch.On_TouchStart -= OnTouchStart;
			EasyTouch.On_TouchUp -= OnTouchUp;
		}
		EventManager.OnMainMenuTransitionStart  -= OnMainMenuTransitionStart;
		EventManager.OnDebugOutputStatusChanged -= OnDebugOutputStatusChanged;
	}
}
