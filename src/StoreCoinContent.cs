/*
 * Builds the coin tab of the store: a remove-ads tile, a rewarded-video tile and one tile per coin
 * pack, placed in two columns. A tile press goes through OnItemButtonPressed either to the ad
 * manager or to the IAP manager. Results come back through the static events hooked in
 * SubscribeEvents, which play the coin animation and sound and log analytics. _requestedProductId
 * ties a failure to the purchase started from this tab. The video and purchase flags decide
 * whether leaving the screen logs "ClosedWithoutAction".
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreCoinContent : StoreSubContent
{
	/// <summary>
	/// Tiles are held in build order: RemoveAds, then WatchVideo, then coin packs in settings
	/// order. ArrangeItems places them by index, so this order sets the layout.
	/// </summary>
	private List<StoreSquareItem> _items;
	
	/// <summary>
	/// Set by MakeIAP and cleared by a matching completion or failure. Failures for any other
	/// product id are ignored.
	/// </summary>
	private string _requestedProductId;

	/// <summary>
	/// True from ShowRewardedVideo until the finish callback. Only while it is true does the ad
	/// start event disable input, and while it is true the no-action close event is not logged.
	/// </summary>
	private bool _isRewardedVideoPlaying;

	private bool _isUserWatchedRewardedVideo;

	/// <summary>
	/// Set only when a completed purchase matches a coin pack with a positive coin amount.
	/// </summary>
	private bool _isUserPurchasedAnyItem;

	[Header("Prefabs")]
	public GameObject coinItemPrefab;
	public GameObject squareItemPrefab;
	public GameObject coinEarnAnimPrefab;

	[Header("Sprites")]
	public Sprite noAdsSprite;
	public Sprite watchVideoSprite;

	[Header("Sounds")]
	public AudioClip coinPurchaseSound;

	/// <summary>
	/// Item id of the video tile. OnItemButtonPressed compares ids against it to choose an ad over
	/// an IAP.
	/// </summary>
	private const string WatchVideoId = "WatchVideo";

	/// <summary>
	/// Logs "Open" before the tiles are built. It always returns true, and StoreContent.SelectTab
	/// treats true as a usable tab.
	/// </summary>
	public override bool Init(StoreContent aStoreContent, string aRefererInfo, Vector2 visibleArea, string extraData = null)
	{
		base.Init(aStoreContent, aRefererInfo, visibleArea, extraData);

		LogEvent("Open");

		InitItems();

		return (true);
	}

	private void InitItems()
	{
		DataManager dataManager = DataManager.Instance;
		VGoodManager vgoodManager = VGoodManager.Instance;

		// Init Items
		_items = new List<StoreSquareItem>();

		// The same factor scales each tile and, in ArrangeItems, the spacing between tiles.
		float scale = Device.contentScale;

		// Remove Ads
		StoreSquareItem removeAdsItem = Object.Instantiate(squareItemPrefab).GetComponent<StoreSquareItem>();
		// No product id is set here. UpdateItems then either marks the tile purchased or gives it
		// the "RemoveAds" product id.
		removeAdsItem.Init("RemoveAds", I2.Loc.LocalizationManager.GetTermTranslation("STORE/NO_ADS"), noAdsSprite, OnItemButtonPressed);
		removeAdsItem.transform.parent = content;
		removeAdsItem.transform.localScale = new Vector3(scale, scale, 1f);
		_items.Add(removeAdsItem);

		// Rewarded video
		StoreSquareItem rewardedVideoItem = Object.Instantiate(squareItemPrefab).GetComponent<StoreSquareItem>();
		// The localized title has the reward amount from the store settings formatted into it.
		string title = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("STORE/FREE_X"), dataManager.storeSettings.rewardedVideoReward);
		rewardedVideoItem.Init(WatchVideoId, title, watchVideoSprite, OnItemButtonPressed);
		rewardedVideoItem.transform.parent = content;
		rewardedVideoItem.transform.localScale = new Vector3(scale, scale, 1f);
		// Readiness is read once, when the tile is built. A ready video gives a green, enabled
		// button; otherwise the button is gray and disabled.
		bool isRewardVideoReady = IsRewardedVideoReady();
		rewardedVideoItem.SetButton(I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/WATCH"), (!isRewardVideoReady) ? (StandardButton.ButtonType.Gray) : (StandardButton.ButtonType.Green), isRewardVideoReady);
		_items.Add(rewardedVideoItem);

		// Coin items
		CoinPackSettingsData[] coinPackSettings = vgoodManager.coinPackSettings;
		for (int i = 0; i < coinPackSettings.Length; i++)
		{
			StoreCoinItem coinItem = Object.Instantiate(coinItemPrefab).GetComponent<StoreCoinItem>();
			coinItem.Init(coinPackSettings[i], OnItemButtonPressed, 0.75f);
			coinItem.transform.parent = content;
			coinItem.transform.localScale = new Vector3(scale, scale, 1f);
			// The product id equals the pack id, which is also the tile id, so OnPurchaseComplete
			// can find the tile with FindItem(productId).
			coinItem.SetProductId(coinPackSettings[i].id);

			_items.Add(coinItem);
		}

		// Sets the initial state without animation. OnVGoodChanged later calls it with animation.
		UpdateItems(false);

		ArrangeItems();
	}

	/// <summary>
	/// Only the remove-ads tile reacts. If the user owns at least one "RemoveAds", the tile shows
	/// as purchased; otherwise it gets the product id so it can be bought.
	/// </summary>
	private void UpdateItems(bool withAnimation)
	{
		// RemoveAds
		StoreSquareItem removeAdsItem = FindItem("RemoveAds");
		if (removeAdsItem != null)
		{
			if (VGoodManager.Instance.GetUserVGoodCount("RemoveAds") > 0)
			{
				removeAdsItem.SetAsPurchased(withAnimation);
			}
			else
			{
				removeAdsItem.SetProductId("RemoveAds");
			}
		}
	}

	/// <summary>
	/// Fills two columns, left for even indexes and right for odd. With scale 1 and a visible width
	/// of 6.16, the left edge is -3.08. A left tile sits at -3.08+1.475=-1.605 and a right tile at
	/// -1.605+1.475+0.25+1.475=1.595. Rows step down 2.7+0.25=2.95. The first row's centre is
	/// topMargin plus half a tile height below the top edge.
	/// </summary>
	private void ArrangeItems()
	{
		float scale = Device.contentScale;

		Vector2 itemSize = new Vector2(2.95f, 2.7f);
		Vector2 itemMargin = new Vector2(0.5f, 0.5f);

		// The top gap is 0.4 when the content scale is exactly 1, and 0.35 for any other scale.
		float topMargin = (scale == 1f) ? 0.4f : 0.35f;

		float x = -_visibleArea.x * 0.5f;
		float y = _visibleArea.y * 0.5f - topMargin;

		for (int i = 0; i < _items.Count; i++)
		{
			StoreSquareItem item = _items[i];
			x += itemSize.x * 0.5f * scale;
			if ((i % 2) == 0)
			{
				// Left
				y -= itemSize.y * 0.5f * scale;
				// The first row gets no margin above it; each later row adds half the vertical
				// margin.
				if (i > 0)
				{
					y -= itemMargin.y * 0.5f * scale;
				}
			}
			else
			{
				// Right
				x += itemMargin.x * 0.5f * scale;
			}
			item.transform.localPosition = new Vector3(x, y, -0.1f);

			// After a right tile, x goes back to the left edge and y drops half a tile, so the
			// next left tile completes a full row step.
			if ((i % 2) > 0)
			{
					x = -_visibleArea.x * 0.5f;
					y -= itemSize.y * 0.5f * scale;
			}
			else
			{
				x += itemSize.x * 0.5f * scale;
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first tile with this id, or null. The WatchVideo tile exists
	/// from InitItems on, so OnRewardedVideoDidFinish can use its result directly.
	/// </summary>
	private StoreSquareItem FindItem(string id)
	{
		foreach (StoreSquareItem item in _items)
		{
			if (item.id == id)
			{
				return (item);
			}
		}

		return (null);
	}

	/// <summary>
	/// The changed id is ignored: any change refreshes the remove-ads tile with animation.
	/// </summary>
	private void OnVGoodChanged(string vGoodId)
	{
		UpdateItems(true);
	}

	private bool IsRewardedVideoReady()
	{
		return (AdManager.Instance.IsRewardedVideoReady(AdManager.RewardedVideoLocation.FreeCoins));
	}

	private void ShowRewardedVideo()
	{
		// The flag is set before the ad is requested, so OnRewardedVideoStart disables input only
		// for videos started from this tab.
		_isRewardedVideoPlaying = true;
		AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, OnRewardedVideoDidFinish);

		LogEvent("RewardedVideo:Start");
	}

	private void OnRewardedVideoStart()
	{
		if (_isRewardedVideoPlaying)
		{
			SetInputEnabled(false);
		}
	}

	private void OnRewardedVideoDidFinish(AdManager.RewardedVideoStatus status)
	{
		// The flag is cleared first, so a finished video no longer counts as playing when the
		// screen exits.
		_isRewardedVideoPlaying = false;

		if (status == AdManager.RewardedVideoStatus.Finished)
		{
			// Only a Finished status credits the reward. A positive amount is animated from the
			// video tile's position.
			int earnedCoin = VGoodManager.Instance.PlayerWatchedRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, true);
			if (earnedCoin > 0)
			{
				PlayCoinEarnAnimation(earnedCoin, FindItem(WatchVideoId).transform.position, 0.2f);
			}

			LogEvent("RewardedVideo:Finished");

			_isUserWatchedRewardedVideo = true;
		}
		else
		{
			LogEvent("RewardedVideo:NotFinished");
		}

		// Input is re-enabled for every status, including an unfinished video.
		SetInputEnabled(true);
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		base.OnButtonStatusChanged(enabled);

		// Item buttons follow the popup state while this tab's input is enabled; disabling always
		// goes through.
		if (_isInputEnabled || !enabled)
		{
			foreach (StoreSquareItem item in _items)
			{
				item.SetButtonActive(enabled);
			}
		}
	}

	public override void OnContentClosed()
	{
		base.OnContentClosed();
	}

	public override void OnCloseButtonPressed()
	{
		base.OnCloseButtonPressed();
	}

	public override void OnDashboardCloseButtonPressed()
	{
		base.OnDashboardCloseButtonPressed();
	}

	/// <summary>
	/// Every id other than WatchVideoId, including "RemoveAds" and each pack id, is sent to IAP as
	/// a product id.
	/// </summary>
	private void OnItemButtonPressed(StoreItem item)
	{
		if (item.id == WatchVideoId)
		{
			// Rewarded video
			ShowRewardedVideo();
		}
		else
		{
			// Purchase IAP
			MakeIAP(item.id);
		}
	}

	private void ShowErrorPopup()
	{
		Popup popup = PopupManager.CreateError();
		popup.Show(true, true);
	}

	/// <summary>
	/// Builds colon-joined names. For example, LogEvent("Open") gives
	/// "Purchase:Coins:Open:&lt;referer&gt;", and adding item "X" gives
	/// "Purchase:Coins:Open:X:&lt;referer&gt;".
	/// </summary>
	protected void LogEvent(string eventName, string itemName = null)
	{
		string text = "Purchase:Coins:" + eventName + ":";
		if (!string.IsNullOrEmpty(itemName))
		{
			text += itemName + ":";
		}
		text += _refererInfo;

		AnalyticsManager.LogEvent(text);
	}

	private void MakeIAP(string productId)
	{
		// The id is stored before the request so the failure handler can match it.
		_requestedProductId = productId;
		IAPManager.Instance.MakeIAP(productId);
	}

	/// <summary>
	/// Runs for any purchased product, not only the one requested here. An empty id is ignored, and
	/// a matching id clears the pending request.
	/// </summary>
	private void OnPurchaseComplete(string productId)
	{
		if (string.IsNullOrEmpty(productId))
		{
			return;
		}
		else if (_requestedProductId == productId)
		{
			_requestedProductId = null;
		}

		CoinPackSettingsData data = VGoodManager.Instance.GetCoinPackSettings(productId);
		// Products with no coin pack settings, or with a zero coin amount, get no animation,
		// sound, log or flag.
		if ((data != null) && (data.coinAmout > 0))
		{
			StoreSquareItem item = FindItem(productId);
			// If no tile has this id, the animation is skipped, but the sound, log and flag still
			// happen.
			if (item != null)
			{
				PlayCoinEarnAnimation(data.coinAmout, item.transform.position, 0.2f);
			}

			SoundManager.Instance.Play(coinPurchaseSound);

			LogEvent("Purchased:" + productId);

			_isUserPurchasedAnyItem = true;
		}
	}

	private void OnPurchaseFailed(string productId)
	{
		// Only the product requested from this tab shows the error popup and is logged.
		if (_requestedProductId == productId)
		{
			ShowErrorPopup();
			_requestedProductId = null;

			LogEvent("PurchasedFailed:" + productId);
		}
	}

	private void PlayCoinEarnAnimation(int coinAmount, Vector3 fromPosition, float delay)
	{
		CoinEarnAnimation anim = Object.Instantiate<GameObject>(coinEarnAnimPrefab).GetComponent<CoinEarnAnimation>();
		// If the prefab lacks a CoinEarnAnimation component, nothing is initialized.
		if (anim != null)
		{
			anim.Init(coinAmount, fromPosition, delay);
		}
	}

	public override void OnEnterScreen()
	{
		base.OnEnterScreen();

		// Tells VGoodManager the coin store is open. OnWillExitScreen sends the matching false.
		VGoodManager.Instance.OnCoinStorePopupOpen(true);
	}

	public override void OnWillExitScreen()
	{
		base.OnWillExitScreen();

		VGoodManager.Instance.OnCoinStorePopupOpen(false);

		// calculate CloseWithoutActionEvent
		if (!_isRewardedVideoPlaying && !_isUserPurchasedAnyItem)
		{
			LogEvent("ClosedWithoutAction");
		}
	}

	/// <summary>
	/// The handlers are attached to static events, so UnsubscribeEvents must remove each one, or
	/// the events keep calling this destroyed content.
	/// </summary>
	protected override void SubscribeEvents()
	{
		base.SubscribeEvents();

		IAPManager.OnProductPurchased += OnPurchaseComplete;
		IAPManager.OnProductPurchasedFailed += OnPurchaseFailed;
		AdManager.OnRewardedVideoStart += OnRewardedVideoStart;
		EventManager.OnVGoodChanged += OnVGoodChanged;
	}

	protected override void UnsubscribeEvents()
	{
		base.UnsubscribeEvents();

		IAPManager.OnProductPurchased -= OnPurchaseComplete;
		IAPManager.OnProductPurchasedFailed -= OnPurchaseFailed;
		AdManager.OnRewardedVideoStart -= OnRewardedVideoStart;
		EventManager.OnVGoodChanged -= OnVGoodChanged;
	}
}
