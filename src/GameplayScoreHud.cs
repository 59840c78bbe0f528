/*
 * Shows the current score and the best score on two labels and sets a themed background sprite.
 * Each setter stores the long value, then either writes it straight to its label or tweens a
 * public int field by name, redrawing the label on every tween update. Init applies the theme
 * sprite if it is ready, resets the score to 0 and loads the best score from user data. Later
 * theme-ready events swap the sprite.
 */
using UnityEngine;
using TMPro;
using Holoville.HOTween;

public class GameplayScoreHud : MonoBehaviour
{
	/// <summary>
	/// HOTween finds these fields by the strings in SetScore and SetBestScore, so the names must
	/// stay identical to them.
	/// </summary>
	[System.NonSerialized]
	public int _scoreAnim;

	[System.NonSerialized]
	public int _bestScoreAnim;

	[Header ("Linked Objects")]
	public TextMeshPro scoreLabel;
	public TextMeshPro bestScoreLabel;

	public SpriteRenderer spriteRenderer;

	/// <summary>
	/// Both start at -1 so Init's first calls, including SetScore(0), are never skipped by the
	/// equality checks.
	/// </summary>
	private long _score = -1;
	private long _bestScore = -1;

	public void Init() {
		if(ThemeManager.Instance.isCurrentThemeReady) {
			UpdateAssets();
		}

		SetScore(0, false);
		SetBestScore(DataManager.Instance.userData.playerBestScore, false);
	}

	public void SetScore(long score, bool withAnimation) {
		if(_score == score) {
			return;
		}

		_score = score;

		if(withAnimation) {
			// The label shows the score cast to int, so it matches the stored long only while the
			// score fits in an int.
			HOTween.To(this, 0.3f, new TweenParms().
				Prop("_scoreAnim", (int)score).
				Ease(EaseType.EaseOutSine).
				OnUpdate(UpdateScoreLabel));
		}
		else {
			_scoreAnim = (int)score;
			UpdateScoreLabel();
		}
	}

	private void UpdateScoreLabel() {
		scoreLabel.text = _scoreAnim.ToString();
	}

	public void SetBestScore(long score, bool withAnimation) {
		if(_bestScore == score) {
			return;
		}

		_bestScore = score;

		if(withAnimation) {
			HOTween.To(this, 0.3f, new TweenParms().
				Prop("_bestScoreAnim", (int)score).
				Ease(EaseType.EaseOutSine).
				OnUpdate(UpdateBestScoreLabel));
		}
		else {
			_bestScoreAnim = (int)score;
			UpdateBestScoreLabel();
		}
	}

	private void UpdateBestScoreLabel() {
		// The translated term serves as the format string, and the animated best score fills its
		// first placeholder.
		bestScoreLabel.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("GAMEPLAY/BEST_SCORE_X"), _bestScoreAnim.ToString());
	}

	/// <summary>
	/// Rereads the best score from user data; an unchanged value is skipped by SetBestScore.
	/// </summary>
	public void UpdateBestScore(bool withAnimation) {
		SetBestScore(DataManager.Instance.userData.playerBestScore, withAnimation);
	}

	// On New Score event
	private void OnBestScoreChanged(long newBestScore) {
	}

	private void UpdateAssets() {
		spriteRenderer.sprite =
			ThemeManager.Instance.currentThemeData.GameAsset("score_bg_sprite") as Sprite;
	}

	private void OnThemeAssetsReady(string themeId) {
		UpdateAssets();
	}

	private void OnEnable() {
		EventManager.OnThemeAssetsReady += OnThemeAssetsReady;
		EventManager.OnBestScoreChanged += OnBestScoreChanged;
	}

	private void OnDisable() {
		UnregisterEvents();
	}

	private void OnDestroy() {
		UnregisterEvents();
	}

	private void UnregisterEvents() {
		EventManager.OnThemeAssetsReady -= OnThemeAssetsReady;
		EventManager.OnBestScoreChanged -= OnBestScoreChanged;
	}
}
