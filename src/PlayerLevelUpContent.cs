/*
 * Drives the level-up reward popup. Init stores the level and coin reward, fills localized labels,
 * hides every animated part and logs an analytics event. The show hook pops in the trophy, ribbon,
 * reward block, wheel and Collect button, then runs a badge pulse whose end shakes the popup,
 * fires confetti, calls the stored callback and unlocks interaction. Collect either closes the
 * popup at once or, with a positive reward, locks the button, credits the coins and plays a coin
 * flight that closes the popup. A wheel rotates on unscaled time and pauses while another popup is
 * reported visible.
 */
using UnityEngine;
using Holoville.HOTween;

public class PlayerLevelUpContent : PopupContent
{
	#region Override Variables

	/// <summary>
	/// Callback of the show or hide animation started last; the completion handlers call whatever
	/// is stored here when they run.
	/// </summary>
	private TransactionAnimAction onTransactionCompleteAction;

	#endregion

	[Header("Linked Objects")]
	public Transform trophy;
	public Transform trophyBadge;
	public TMPro.TextMeshPro trophyBadgeLabel;

	public Transform ribbon;
	public TMPro.TextMeshPro ribbonLabel;
	public Transform rewardContainer;
	public TMPro.TextMeshPro rewardTitleLabel;

	public TMPro.TextMeshPro coinCountLabel;
	public SpriteRenderer coinIconRenderer;

	public Transform fxWheel;

	public StandardButton continueButton;
	public ParticleSystem confettiParticle;

	[Header("Prefabs")]
	public GameObject coinAnimationPrefab;

	[Header("Sounds")]
	public AudioClip levelUpSound;

	#region Private Variables

	private long _playerLevel;
	private int _coinReward;
	/// <summary>
	/// Cleared by OnPopupVisible and set by OnPopupInvisible. It is a single flag, so any popup
	/// becoming invisible resumes the rotation.
	/// </summary>
	private bool _isWheelAnimEnabled = true;

	/// <summary>
	/// While false, OnButtonStatusChanged leaves Collect untouched, which keeps it inactive during
	/// the coin flight even if the popup re-enables its buttons.
	/// </summary>
	private bool _isInteractionEnabled = true;

	#endregion

	#region Core

	/// <summary>
	/// Must precede the show animation. It zeroes the alpha of the reward labels, the coin icon and
	/// the button, and deactivates the trophy, ribbon, reward container and wheel;
	/// PlayShowAnimation reactivates these and tweens them in.
	/// </summary>
	public void Init(long playerLevel, int coinReward)
	{
		_playerLevel = playerLevel;
		_coinReward = coinReward;

		trophyBadgeLabel.text = _playerLevel.ToString();

		ribbonLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("LEVEL_UP/TITLE");
		rewardTitleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation("LEVEL_UP/REWARD_TITLE");
		continueButton.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/COLLECT");

		// Don't move this below. Currently, button text should be setted before its color. (See StandardButton.color implementation.)
		continueButton.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		// Only alpha is cleared, so each label keeps its own tint; the show tween later restores
		// alpha 1 on that same tint.
		Color rewardTitleColor = rewardTitleLabel.color;
		rewardTitleColor.a = 0.0f;
		rewardTitleLabel.color = rewardTitleColor;

		Color coinCountLabelColor = coinCountLabel.color;
		coinCountLabelColor.a = 0.0f;
		coinCountLabel.color = coinCountLabelColor;

		coinIconRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		trophy.gameObject.SetActive(false);
		ribbon.gameObject.SetActive(false);
		rewardContainer.gameObject.SetActive(false);
		fxWheel.gameObject.SetActive(false);

		// Logged through LogEvent; for example, level 5 logs "LevelUp:Level_5".
		LogEvent("Level_" + playerLevel);
	}

	/// <summary>
	/// Rotates 10 degrees per second around z using unscaled time, so the wheel keeps turning when
	/// Time.timeScale is 0.
	/// </summary>
	void Update()
	{
		if (_isWheelAnimEnabled)
		{
			fxWheel.Rotate(0, 0, 10.0f * Time.unscaledDeltaTime);
		}
	}

	/// <summary>
	/// Centers the label and icon as one group on x = 0, treating both local x positions as
	/// centers. Example: text width 1.0, icon width 0.5 and gap 0 give a total of 1.5. The label x
	/// becomes -0.75 + 0.5 = -0.25 and the icon x becomes 0.75 - 0.25 = 0.5, so the label spans
	/// -0.75 to 0.25 and the icon 0.25 to 0.75.
	/// </summary>
	private void SetCoinCount(int count)
	{
		coinCountLabel.text = count.ToString();
		float gap = 0.0f;
		float totalTextWidth = Ixtefen.Utils.GetTextWidth(coinCountLabel);
		float iconWidth = coinIconRenderer.sprite.bounds.size.x;
		float totalContentWidth = totalTextWidth + iconWidth + gap;
		Transform contentTransform = coinCountLabel.transform;
		Vector3 transformPosition = contentTransform.localPosition;
		transformPosition.x = -(totalContentWidth * 0.5f) + (totalTextWidth * 0.5f);
		contentTransform.localPosition = transformPosition;
		contentTransform = coinIconRenderer.transform;
		transformPosition = contentTransform.localPosition;
		transformPosition.x = (totalContentWidth * 0.5f) - (iconWidth * 0.5f);
		contentTransform.localPosition = transformPosition;
	}

	private void PlayShowAnimation(TransactionAnimAction onTransactionComplete)
	{
		onTransactionCompleteAction = onTransactionComplete;
		trophy.gameObject.SetActive(true);
		HOTween.From(trophy.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack));

		ribbon.gameObject.SetActive(true);
		// The ribbon starts collapsed on x and springs to full scale, so it unrolls sideways.
		ribbon.localScale = new Vector3(0.0f, 1.0f, 1.0f);
		HOTween.To(ribbon, 0.4f, new TweenParms().Delay(0.15f).Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));

		rewardContainer.gameObject.SetActive(true);
		HOTween.From(rewardContainer.transform, 0.4f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(1.0f, 0.0f, 1.0f)).Ease(EaseType.EaseOutBack, 2.0f));

		fxWheel.gameObject.SetActive(true);
		HOTween.From(fxWheel, 0.4f, new TweenParms().Delay(0.25f).Prop("localScale", new Vector3(0.0f, 0.0f, 1.0f)).Ease(EaseType.EaseOutBack));

		Color rewardTitleColor = rewardTitleLabel.color;
		rewardTitleColor.a = 1.0f;
		HOTween.To(rewardTitleLabel, 0.2f, new TweenParms().Delay(0.3f).Prop("color", rewardTitleColor));

		// The layout needs the final text, so it is set before the count and icon fades start at
		// 0.3s.
		SetCoinCount(_coinReward);

		Color coinCountLabelColor = coinCountLabel.color;
		coinCountLabelColor.a = 1.0f;
		HOTween.To(coinCountLabel, 0.2f, new TweenParms().Delay(0.3f).Prop("color", coinCountLabelColor));
		HOTween.To(coinIconRenderer, 0.2f, new TweenParms().Delay(0.3f).Prop("color", Color.white));

		HOTween.To(continueButton, 0.35f, new TweenParms().Delay(0.4f).Prop("color", Color.white));
		HOTween.From(continueButton.transform, 0.35f, new TweenParms().Delay(0.4f).Prop("localPosition", continueButton.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseOutSine));

		// Badge pulse: after a 0.3s wait the badge grows to 1.3 in 0.35s, then settles to 1.0 in
		// 0.2s, ending at 0.85s, after the button has finished fading in at 0.75s. This sequence's
		// completion, not any tween above, ends the show.
		Tweener part1 = HOTween.To(trophyBadge, 0.35f, new TweenParms().Prop("localScale", new Vector3(1.3f, 1.3f, 1f)).Ease(EaseType.EaseOutSine));
		Tweener part2 = HOTween.To(trophyBadge, 0.2f, new TweenParms().Prop("localScale", new Vector3(1.0f, 1.0f, 1f)).Ease(EaseType.EaseOutBack, 2.2f));

		Sequence seq = new Sequence(new SequenceParms().OnComplete(OnBadgeAnimComplete));
		seq.AppendInterval(0.3f);
		seq.Append(part1);
		seq.Append(part2);
		seq.Play();

		// The sound plays as soon as the show starts.
		SoundManager.Instance.Play(levelUpSound);
	}

	/// <summary>
	/// Shakes the popup and plays the confetti through ParticleUnscaledUpdater, then finishes the
	/// show.
	/// </summary>
	private void OnBadgeAnimComplete()
	{
		popup.Shake();
		confettiParticle.GetComponent<ParticleUnscaledUpdater>().Play();
		OnShowAnimationComplete();
	}

	/// <summary>
	/// Calls the stored callback before unlocking interaction.
	/// </summary>
	private void OnShowAnimationComplete()
	{
		continueButton.SetAttractionAnimation(true, false);
		if (null != onTransactionCompleteAction)
		{
			onTransactionCompleteAction();
		}
		OnTransactionAnimComplete();
	}

	private void HideAnimation(TransactionAnimAction onTransactionComplete)
	{
		onTransactionCompleteAction = onTransactionComplete;

		HOTween.To(ribbon, 0.4f, new TweenParms().Delay(0.15f).Prop("localScale", new Vector3(0.0f, 1.0f, 1.0f)).Ease(EaseType.EaseInBack));
		HOTween.To(trophy.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack));
		HOTween.To(fxWheel, 0.4f, new TweenParms().Prop("localScale", new Vector3(0.0f, 0.0f, 1.0f)).Ease(EaseType.EaseInBack));

		Color rewardTitleColor = rewardTitleLabel.color;
		rewardTitleColor.a = 0.0f;
		HOTween.To(rewardTitleLabel, 0.2f, new TweenParms().Delay(0.1f).Prop("color", rewardTitleColor));

		Color coinCountLabelColor = coinCountLabel.color;
		coinCountLabelColor.a = 0.0f;
		HOTween.To(coinCountLabel, 0.25f, new TweenParms().Delay(0.3f).Prop("color", coinCountLabelColor));
		HOTween.To(coinIconRenderer, 0.25f, new TweenParms().Delay(0.3f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));

		HOTween.To(rewardContainer.transform, 0.35f, new TweenParms().Delay(0.2f).Prop("localScale", new Vector3(1.0f, 0.0f, 1.0f)).Ease(EaseType.EaseInBack, 2.0f));

		HOTween.To(continueButton, 0.35f, new TweenParms().Delay(0.3f).Prop("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)));
		// The hide callback rides on the button slide: a 0.3s delay plus 0.35s duration ends at
		// 0.65s, and no other hide tween ends later.
		HOTween.To(continueButton.transform, 0.35f, new TweenParms().Delay(0.3f).Prop("localPosition", continueButton.transform.localPosition - new Vector3(0.0f, 0.5f, 0.0f)).Ease(EaseType.EaseInSine).OnComplete(OnHideAnimationCompleted));
	}

	private void OnHideAnimationCompleted()
	{
		if (null != onTransactionCompleteAction)
		{
			onTransactionCompleteAction();
		}
	}

	private void OnTransactionAnimComplete()
	{
		// UI events are blocked on transaction anim.
		// Release the block when anim is completed.
		SetInteractionEnabled(true);
	}

	private void CollectReward()
	{
		// A reward of zero or less closes the popup immediately.
		if (_coinReward > 0)
		{
			SetInteractionEnabled(false);

			// The coin flight starts at the coin icon's world position, with 0 as the third
			// argument, and closes the popup through OnCoinCollectAnimComplete.
			CoinEarnAnimation coinAnimation = Instantiate(coinAnimationPrefab).GetComponent<CoinEarnAnimation>();
			coinAnimation.Init(_coinReward, coinIconRenderer.transform.position, 0.0f, OnCoinCollectAnimComplete);

			UserData userData = DataManager.Instance.userData;
			// The coins are credited as soon as the flight starts, not when it ends.
			userData.SetHardCoin(userData.hardCoin + _coinReward);
		}
		else
		{
			popup.Close();
		}
	}

	private void OnCoinCollectAnimComplete()
	{
		popup.Close();
	}
	#endregion

	#region Event Handlers

	private void On_ButtonUp(Button button)
	{
		switch (button.buttonName)
		{
			case "Collect":
				{
					CollectReward();
				}
				break;
		}
	}

	/// <summary>
	/// Records the lock and applies it to Collect at once.
	/// </summary>
	private void SetInteractionEnabled(bool enabled)
	{
		_isInteractionEnabled = enabled;
		SetButtonStatus(enabled);
	}

	private void SetButtonStatus(bool status)
	{
		continueButton.isActive = status;
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		if (_isInteractionEnabled)
			SetButtonStatus(enabled);
	}

	#endregion

	#region Analytics Methods
	/// <summary>
	/// Prefixes every event name with "LevelUp:".
	/// </summary>
	protected void LogEvent(string eventName)
	{
		AnalyticsManager.LogEvent("LevelUp:" + eventName);
	}
	#endregion

	#region Custom Unity Scripting API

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

	#endregion

	#region Event Handlers

	private void OnNewPopupVisible(Popup popup)
	{
		// Disable wheel rotation to save performance because of the new visible popup.
		_isWheelAnimEnabled = false;
	}

	private void OnNewPopupInvisible(Popup popup)
	{
		// Enable wheel rotation because of the popup close.
		_isWheelAnimEnabled = true;
	}

	public override void OnPhysicalBackButtonPressed()
	{
		// Must be ignored. The player can't discard his reward.
	}

	#endregion

	#region Unity Methods

	/// <summary>
	/// The popup visibility handlers are attached while the component is enabled. OnDisable and
	/// OnDestroy both detach them, and a second removal is a no-op.
	/// </summary>
	private void OnEnable()
	{
		EventManager.OnPopupVisible += OnNewPopupVisible;
		EventManager.OnPopupInvisible += OnNewPopupInvisible;
	}

	private void OnDisable()
	{
		UnregisterEvents();
	}

	private void OnDestroy()
	{
		UnregisterEvents();
	}

	private void UnregisterEvents()
	{
		EventManager.OnPopupVisible -= OnNewPopupVisible;
		EventManager.OnPopupInvisible -= OnNewPopupInvisible;
	}

	#endregion
}
