/*
 * Shows a coin count on a TextMeshPro label and dresses the coin icon and background with sprites
 * from the current theme. SetCoinCount either writes the value at once or tweens the public
 * _coinAnim field toward it, rewriting the label on every tween update. Theme sprites are applied
 * in Init when the theme is already ready, and otherwise when the theme-ready event arrives while
 * the component is enabled. PlayGlowAnimation flashes a glow sprite and pops the HUD's scale.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class GameplayCoinHud : MonoBehaviour
{
	/// <summary>
	/// HOTween finds this field by the string "_coinAnim" in SetCoinCount, so its name and that
	/// string must stay identical.
	/// </summary>
	[System.NonSerialized]
	public int _coinAnim;

	[Header ("Linked Objects")]
	public TextMeshPro coinLabel;
	public SpriteRenderer iconGlowRenderer;
	public SpriteRenderer iconRenderer;
	public SpriteRenderer bgRenderer;

	/// <summary>
	/// Starts at -1 so the first SetCoinCount with any non-negative count passes the equality check
	/// and draws the label.
	/// </summary>
	private int _coinCount = -1;

	public Vector3 iconPosition {
		get {
			return iconRenderer.transform.position;
		}
	}

	public void Init() {
		if(ThemeManager.Instance.isCurrentThemeReady) {
			UpdateAssets();
		}
	}

	public void SetCoinCount(int count, bool withAnimation) {
		if(_coinCount == count) {
			return;
		}

		_coinCount = count;

		if(withAnimation) {
			// The label shows the in-between values over 0.3 seconds; for example, going from 10
			// to 20 it counts up through the values between.
			HOTween.To(this, 0.3f, new TweenParms().
				Prop("_coinAnim", count).
				Ease(EaseType.EaseOutSine).
				OnUpdate(UpdateCoinLabel));
		}
		else {
			_coinAnim = count;
			UpdateCoinLabel();
		}
	}

	private void UpdateCoinLabel() {
		coinLabel.text = _coinAnim.ToString();
	}

	public void PlayGlowAnimation() {
		iconGlowRenderer.gameObject.SetActive(true);
		iconGlowRenderer.color = Color.white;

		// After a 0.1 second delay the glow fades from opaque white to fully transparent, and
		// OnGlowAnimFinished then deactivates it.
		HOTween.To(iconGlowRenderer, 0.35f, new TweenParms().
			Delay(0.1f).
			Prop("color", new Color(1f, 1f, 1f, 0f)).
			OnComplete(OnGlowAnimFinished)
		);

		// From makes the scale jump to 1.2 and ease back, with overshoot, to the scale it had
		// before the call.
		HOTween.From(this.transform, 0.35f, new TweenParms().
			Prop("localScale", new Vector3(1.2f, 1.2f, 1f)).
			Ease(EaseType.EaseOutBack)
		);
	}

	private void OnGlowAnimFinished() {
		iconGlowRenderer.gameObject.SetActive(false);
	}

	private void UpdateAssets() {
		iconRenderer.sprite = ThemeManager.Instance.currentThemeData.GameAsset("coin_sprite") as Sprite;
		bgRenderer.sprite = ThemeManager.Instance.currentThemeData.GameAsset("coin_bg_sprite") as Sprite;
	}

	private void OnThemeAssetsReady(string themeId) {
		UpdateAssets();
	}

	/// <summary>
	/// The handler is removed in both OnDisable and OnDestroy, and removing a delegate that is no
	/// longer subscribed does nothing.
	/// </summary>
	private void OnEnable() {
		EventManager.OnThemeAssetsReady += OnThemeAssetsReady;
	}

	private void OnDisable() {
		UnregisterEvents();
	}

	private void OnDestroy() {
		UnregisterEvents();
	}

	private void UnregisterEvents() {
		EventManager.OnThemeAssetsReady -= OnThemeAssetsReady;
	}
}
