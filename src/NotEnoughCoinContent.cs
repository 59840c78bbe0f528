/*
 * Shows an offer pop-up when the player lacks coins, with three routes: buy one suggested coin
 * pack, watch a rewarded video for free coins, or close and hand control to a caller-supplied
 * "more options" action. Init fills the labels, picks the pack and collapses every element so the
 * show animation can grow them back in a stagger, and the hide animation reverses that order.
 * Purchase and video results arrive through static IAPManager and AdManager events, subscribed
 * while the component is enabled. An input lock shared by those paths keeps the buttons off during
 * videos and while closing, and the exit callbacks log whether any action was taken and run the
 * more-options action only after the pop-up has left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class NotEnoughCoinContent : PopupContent {
	/// <summary>
	/// Callback run from OnExitScreen when the player chose "More Options"; it takes no arguments
	/// and returns nothing.
	/// </summary>
	public delegate void OnButtonAction();

	#region Properties
	/// <summary>
	/// Product id of the last purchase started here. It is cleared when that product completes or
	/// fails, and it lets OnPurchaseFailed ignore failures of other purchases.
	/// </summary>
	private string _requestedProductId;
	
	/// <summary>
	/// Local input lock changed only through SetInputEnabled; while it is false,
	/// OnButtonStatusChanged will not re-enable the buttons.
	/// </summary>
	private bool _isInputEnabled = true;
	
	/// <summary>
	/// Set by the More Options button and read on exit, both to suppress the no-action log and to
	/// decide whether _onMoreOptionButtonAction runs.
	/// </summary>
	private bool _isMoreOptionButtonPressed;
	private OnButtonAction _onMoreOptionButtonAction;
	
	/// <summary>
	/// Title color captured in Init before its alpha is zeroed, so show fades back to it and hide
	/// fades to a transparent copy of it.
	/// </summary>
	private Color _defaultTitleColor = Color.white;
	
	/// <summary>
	/// True only between ShowRewardedVideo and its finish callback, so the shared AdManager start
	/// event locks input only for videos this pop-up launched.
	/// </summary>
	private bool _isRewardedVideoPlaying;
	
	/// <summary>
	/// These two flags only feed the ClosedWithoutAction analytics check on exit.
	/// </summary>
	private bool _userPurchasedItem;
	private bool _userWatchedRewardedVideo;
	#endregion
	
	#region Linked Objects
	[Header("Linked Objects")]
	public TextMeshPro titleLabel;
	public StoreCoinItem storeCoinItem;
	
	[Space(5)]
	public Transform freeCoinContainer;
	public SpriteRenderer freeCoinIcon;
	public TextMeshPro freeCoinLabel;
	public StandardButton freeCoinButton;
	public SpriteRenderer freeCoinBg;
	
	[Space(5)]
	public Transform moreOptionContainer;
	public SpriteRenderer moreOptionIcon;
	public TextMeshPro moreOptionLabel;
	public StandardButton moreOptionButton;
	public SpriteRenderer moreOptionBg;
	#endregion
	
	#region Prefabs
	[Header("Prefabs")]
	public GameObject coinEarnAnimPrefab;
	#endregion
	
	#region Sound
	[Header("Sounds")]
	public AudioClip coinPurchaseSound;
	#endregion
	
	#region Init
	/// <summary>
	/// Must run before the show animation, because it sets the starting state (transparent title,
	/// zero-scale rows) that PlayShowAnimation tweens from. The watch button's color reflects video
	/// readiness at this moment only and is not refreshed later.
	/// </summary>
	public void Init (int neededCoin, OnButtonAction moreOptionButtonAction) {
		_onMoreOptionButtonAction = moreOptionButtonAction;
		
		// Labels
		titleLabel.text = LocalizationManager.GetTermTranslation("NEED_MORE_COINS/TITLE");
		
		// Get the most convinient pack (which is just equal or a bit more than the needed coins)
		CoinPackSettingsData coinPackSettings = FindConvenientPack(neededCoin);
		
		storeCoinItem.Init(coinPackSettings, OnPurchaseButtonPressed, 0.85f);
		storeCoinItem.StartBadgeShaking();
		storeCoinItem.SetProductId(coinPackSettings.id);
		
		// The reward amount comes from store settings and fills the first placeholder of the
		// localized template.
		freeCoinLabel.text = string.Format(LocalizationManager.GetTermTranslation("NEED_MORE_COINS/X_FREE_COINS"), DataManager.Instance.storeSettings.rewardedVideoReward);
		freeCoinButton.text = LocalizationManager.GetTermTranslation("BUTTON/WATCH");
		freeCoinButton.SetButtonType(IsRewardedVideoReady() ? StandardButton.ButtonType.Green : StandardButton.ButtonType.Gray);
		
		moreOptionLabel.text = LocalizationManager.GetTermTranslation("NEED_MORE_COINS/MORE_OPTIONS");
		moreOptionButton.text = LocalizationManager.GetTermTranslation("NEED_MORE_COINS/MORE_OPTIONS_BUTTON");

		// Hide linked objects
		_defaultTitleColor = titleLabel.color;
		Color newTitleColor = _defaultTitleColor;
		newTitleColor.a = 0;
		titleLabel.color = newTitleColor;

		// Only x and y are zeroed; z stays 1, matching the z of every show and hide scale tween.
		storeCoinItem.transform.localScale = new Vector3(0, 0, 1);
		freeCoinContainer.localScale = new Vector3(0, 0, 1);
		moreOptionContainer.localScale = new Vector3(0, 0, 1);
		
		// Popup specs
		popup.ShowCloseButton();
		
		// LogEvent prefixes each analytics event from this pop-up with "Purchase:NotEnoughCoin:".
		LogEvent("Open");
	}
	
	/// <summary>
	/// Picks a pack in three tiers: the pack named in store settings if it resolves, else the
	/// smallest pack whose coinAmout is at least neededCoin, else the largest pack. Example: packs
	/// of 100, 500 and 1200 with no configured match; neededCoin 450 gives 500, and neededCoin 2000
	/// gives 1200. It returns null only if nothing resolves and the pack list is empty.
	/// </summary>
	private CoinPackSettingsData FindConvenientPack (int neededCoin) {
		VGoodManager vGoodManager = VGoodManager.Instance;
		
		// Find
		CoinPackSettingsData foundSetting = vGoodManager.GetCoinPackSettings(DataManager.Instance.storeSettings.notEnoughCoinOfferCoinPack);
		
		// Make an attempt to pick the most convenient store
		if (foundSetting == null) {
			foreach (CoinPackSettingsData coinPackSettings in vGoodManager.coinPackSettings) {
				if (coinPackSettings.coinAmout >= neededCoin) {
					// Replacing only when strictly smaller means that among equal qualifying packs
					// the first in list order is kept.
					if (foundSetting == null || foundSetting.coinAmout > coinPackSettings.coinAmout) {
						foundSetting = coinPackSettings;
					}
				}
			}
		}
		
		// If nothing is found, pick the biggest
		if (foundSetting == null) {
			foreach (CoinPackSettingsData coinPackSettings in vGoodManager.coinPackSettings) {
				// The strict comparison means the earliest of several equally large packs wins.
				if (foundSetting == null || foundSetting.coinAmout < coinPackSettings.coinAmout) {
					foundSetting = coinPackSettings;
				}
			}
		}
		
		return foundSetting;
	}
	#endregion
	
	#region Animations
	/// <summary>
	/// Completion callback from the popup base, shared by show and hide; each animation overwrites
	/// it and its final tween calls it.
	/// </summary>
	private TransactionAnimAction onTransactionCompleteAction;
	
	public override void OnPopupContentShowAnimStart (PopupContent.TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentShowAnimStart (onTransactionComplete);
		PlayShowAnimation(onTransactionComplete);
	}
	
	public override void OnPopupContentDisappearAnimStart (PopupContent.TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentDisappearAnimStart (onTransactionComplete);
		HideAnimation(onTransactionComplete);
	}
	
	/// <summary>
	/// The rows grow back starting at 0.15, 0.25 and 0.35 seconds. The more-options tween ends
	/// last, at 0.7 seconds, so it is the one that reports completion.
	/// </summary>
	private void PlayShowAnimation (PopupContent.TransactionAnimAction onTransactionComplete) {
		onTransactionCompleteAction = onTransactionComplete;
		
		HOTween.To(titleLabel, 0.35f, new TweenParms().Prop("color", _defaultTitleColor));
		// From-tween: the title starts 0.5 units above its resting place and drops into it while
		// fading in.
		HOTween.From(titleLabel.transform, 0.35f, new TweenParms().Prop("localPosition", titleLabel.transform.localPosition + new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseOutSine, 2f));
		
		HOTween.To(storeCoinItem.transform, 0.35f, new TweenParms().Delay(0.15f).Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack, 2f));
		HOTween.To(freeCoinContainer, 0.35f, new TweenParms().Delay(0.25f).Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack, 2f));
		HOTween.To(moreOptionContainer, 0.35f, new TweenParms().Delay(0.35f).Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack, 2f).OnComplete(OnShowAnimationComplete));
	}
	
	private void OnShowAnimationComplete () {
		// Completion
		if (onTransactionCompleteAction != null) { onTransactionCompleteAction(); }
	}
	
	/// <summary>
	/// Reverses the show order: more options shrinks at once, free coins at 0.15 and the pack at
	/// 0.25, while the title fades and rises from 0.35. Its position tween ends last, at 0.7
	/// seconds, and reports completion.
	/// </summary>
	private void HideAnimation (PopupContent.TransactionAnimAction onTransactionComplete) {
		onTransactionCompleteAction = onTransactionComplete;
		
		Color finalTitleColor = _defaultTitleColor;
		finalTitleColor.a = 0;
		HOTween.To(titleLabel, 0.35f, new TweenParms().Delay(0.35f).Prop("color", finalTitleColor));
		HOTween.To(titleLabel.transform, 0.35f, new TweenParms().Delay(0.35f).Prop("localPosition", titleLabel.transform.localPosition + new Vector3(0, 0.5f, 0)).Ease(EaseType.EaseInSine, 2f).OnComplete(OnHideAnimationCompleted));
		
		HOTween.To(storeCoinItem.transform, 0.35f, new TweenParms().Delay(0.25f).Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseInBack, 2f));
		HOTween.To(freeCoinContainer, 0.35f, new TweenParms().Delay(0.15f).Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseInBack, 2f));
		HOTween.To(moreOptionContainer, 0.35f, new TweenParms().Prop("localScale", new Vector3(0, 0, 1)).Ease(EaseType.EaseInBack, 2f));
	}
	
	private void OnHideAnimationCompleted () {
		if (onTransactionCompleteAction != null) { onTransactionCompleteAction(); }
	}
	#endregion
	
	#region Store
	/// <summary>
	/// The purchase result arrives later through OnPurchaseComplete or OnPurchaseFailed.
	/// </summary>
	private void OnPurchaseButtonPressed (StoreItem item) {
		MakeIAP(item.id);
		
		LogEvent("Purhcase:" + item.name);
	}
	
	private void MakeIAP (string productId) {
		_requestedProductId = productId;
		IAPManager.Instance.MakeIAP(productId);
	}
	
	/// <summary>
	/// Handles every product purchase event raised while enabled, not only the one requested here.
	/// Only products that resolve to a coin pack with a positive amount trigger the coin animation,
	/// the sound and a close after 0.3 seconds. An empty id is ignored.
	/// </summary>
	private void OnPurchaseComplete (string productId) {
		if (string.IsNullOrEmpty(productId)) { return; }

		// Check if this exists in the vgood settings
		if (_requestedProductId == productId) {
			_requestedProductId = null;
		}
		
		CoinPackSettingsData data = VGoodManager.Instance.GetCoinPackSettings(productId);

		if (data != null && data.coinAmout > 0) {
			int coins = data.coinAmout;
			
			// Animation
			PlayCoinEarnAnimation(coins, storeCoinItem.transform.position, 0);
			
			// Sound
			SoundManager.Instance.Play(coinPurchaseSound);
			
			// Close
			ClosePopup(0.3f);
			
			_userPurchasedItem = true;
		}
	}
	
	/// <summary>
	/// Shows an error only for the product requested here, so failures of unrelated purchases stay
	/// silent.
	/// </summary>
	private void OnPurchaseFailed (string productId) {
		if (_requestedProductId == productId) {
			ShowErrorPopup();
			_requestedProductId = null;
		}
	}
	#endregion
	
	#region Rewarded Video
	private bool IsRewardedVideoReady () {
		return AdManager.Instance.IsRewardedVideoReady(AdManager.RewardedVideoLocation.FreeCoins);
	}
	
	private void ShowRewardedVideo () {
		_isRewardedVideoPlaying = true;
		AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, new AdManager.RewardedVideoFinishDelegate(OnRewardedVideoDidFinish));
		
		LogEvent("RewardedVideo:Start");
	}
	
	/// <summary>
	/// AdManager raises this for every rewarded video; the playing flag limits it to videos started
	/// from this pop-up.
	/// </summary>
	private void OnRewardedVideoStart () {
		if (_isRewardedVideoPlaying) {
			// Turn off inputs
			SetInputEnabled(false);
		}
	}
	
	/// <summary>
	/// Both outcomes re-enable input. For a finished video, VGoodManager grants the reward and
	/// returns the coin count, and the animation plays from the free coin icon with a 0.2 second
	/// delay only when that count is positive.
	/// </summary>
	private void OnRewardedVideoDidFinish (AdManager.RewardedVideoStatus status) {
		_isRewardedVideoPlaying = false;
		
		if (status == AdManager.RewardedVideoStatus.Finished) {
			int coinReceived = VGoodManager.Instance.PlayerWatchedRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, true);
			
			if (coinReceived > 0) {
				// Animation
				PlayCoinEarnAnimation(coinReceived, freeCoinIcon.transform.position, 0.2f);
			}
			
			LogEvent("RewardedVideo:Finished");
			
			_userWatchedRewardedVideo = true;
		} else {
			LogEvent("RewardedVideo:NotFinished");
		}
		SetInputEnabled(true);
	}
	#endregion
	
	#region Buttons
	private void RewardedVideoButtonPressed () {
		if (IsRewardedVideoReady()) {
			ShowRewardedVideo();
		}
	}
	
	/// <summary>
	/// Each call spawns a new animation object; it is initialised only if the instance has a
	/// CoinEarnAnimation component.
	/// </summary>
	private void PlayCoinEarnAnimation (int coinAmount, Vector3 fromPosition, float delay) {
		CoinEarnAnimation coinEarnAnimation = Instantiate(coinEarnAnimPrefab.gameObject).GetComponent<CoinEarnAnimation>();
		if (coinEarnAnimation != null) {
			coinEarnAnimation.Init(coinAmount, fromPosition, delay);
		}
	}
	
	/// <summary>
	/// Input is locked first so that no further purchase, video or option can start during the
	/// delay before the coroutine closes the popup.
	/// </summary>
	private void ClosePopup (float delay) {
		SetInputEnabled(false);
		StartCoroutine(_ClosePopup(delay));		
	}
	
	private IEnumerator _ClosePopup (float delay) {
		yield return StartCoroutine(Ixtefen.Utils.WaitForSecondsIgnoreTimeScale(delay));
		
		popup.Close(true, true);
	}
	
	/// <summary>
	/// Dispatch is by the button's name string; any other name is ignored.
	/// </summary>
	private void On_ButtonUp(Button button) {
		switch (button.buttonName) {
		case "Free Coins":
			RewardedVideoButtonPressed();
			break;
		case "More Options":
			MoreOptionsPressed();
			break;
		}
	}
	
	/// <summary>
	/// Only records the choice and closes; the caller's action runs later, in OnExitScreen.
	/// </summary>
	private void MoreOptionsPressed () {
		_isMoreOptionButtonPressed = true;
		
		ClosePopup(0);
	}
	
	/// <summary>
	/// Returns early when the state is unchanged, so repeated calls do not re-fire
	/// OnButtonStatusChanged.
	/// </summary>
	public void SetInputEnabled (bool enabled) {
		if (_isInputEnabled == enabled) { return; }
		_isInputEnabled = enabled;
		
		OnButtonStatusChanged(enabled);
	}
	
	public override void OnButtonStatusChanged (bool enabled) {
		base.OnButtonStatusChanged(enabled);
		
		// When input is locked, an external enable does not reactivate the buttons, so the lock
		// from a video or closing takes priority. Disabling always goes through.
		if (_isInputEnabled || !enabled) {
			// Button status
			storeCoinItem.SetButtonActive(enabled);
			freeCoinButton.SetActive(enabled);
			moreOptionButton.SetActive(enabled);
		}
	}
	#endregion
	
	#region Popups
	private void ShowErrorPopup () {
		Popup popup = PopupManager.CreateError();
		popup.Show();
	}
	#endregion
	
	#region Analytics
	protected void LogEvent (string eventName) {
		AnalyticsManager.LogEvent("Purchase:NotEnoughCoin:" + eventName);
	}
	#endregion
	
	#region Lifecycle Callback
	/// <summary>
	/// Tells VGoodManager that a coin store pop-up is open; OnWillExitScreen sends the matching
	/// false.
	/// </summary>
	public override void OnEnterScreen () {
		base.OnEnterScreen ();
		VGoodManager.Instance.OnCoinStorePopupOpen(true);
	}
	
	public override void OnWillExitScreen () {
		base.OnWillExitScreen ();
		VGoodManager.Instance.OnCoinStorePopupOpen(false);
		
		if (!_userPurchasedItem && !_userWatchedRewardedVideo && !_isMoreOptionButtonPressed) {
			LogEvent("ClosedWithoutAction");
		}
	}
	
	/// <summary>
	/// The more-options callback runs here, after the pop-up has exited, rather than when the
	/// button is pressed.
	/// </summary>
	public override void OnExitScreen () {
		base.OnExitScreen ();
		if (_isMoreOptionButtonPressed) {
			if (_onMoreOptionButtonAction != null) {
				_onMoreOptionButtonAction();
			}
		}
	}
	#endregion
	
	#region Subscription
	/// <summary>
	/// Subscriptions follow the enabled state. OnDisable and OnDestroy both unsubscribe, and
	/// removing a delegate that is not attached has no effect.
	/// </summary>
	protected virtual void OnEnable () {
		SubscribeEvents();
	}
	
	protected virtual void OnDisable () {
		UnsubscribeEvents();
	}
	
	protected virtual void OnDestroy () {
		UnsubscribeEvents();
	}
	
	protected void SubscribeEvents () {
		// Purchase
		IAPManager.OnProductPurchased += OnPurchaseComplete;
		IAPManager.OnProductPurchasedFailed += OnPurchaseFailed;
		
		// Rewarded Video
		AdManager.OnRewardedVideoStart += OnRewardedVideoStart;
	}
	
	protected void UnsubscribeEvents () {
		// Purchase
		IAPManager.OnProductPurchased -= OnPurchaseComplete;
		IAPManager.OnProductPurchasedFailed -= OnPurchaseFailed;
		
		// Rewarded Video
		AdManager.OnRewardedVideoStart -= OnRewardedVideoStart;
	}
	#endregion
}
