/*
 * Holds the virtual goods catalog, grouped by category key from XML, and the coin pack list, and
 * changes the player's goods and coin balance in DataManager's user data. Purchases with coins go
 * through TryToPurchaseVGood, store purchases arrive through IAPManager events that the singleton
 * subscribes to when first created, and rewarded videos go through PlayerWatchedRewardedVideo.
 * Each change to a good's count raises EventManager.VGoodChanged.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class VGoodManager{
	// singleton implementation from:
	// http://msdn.microsoft.com/en-us/library/ff650316.aspx
	private static VGoodManager _instance = null;
	private static readonly object padlock = new object();

	public enum VGoodPurchaseStatus 
	{
		Completed,
		NotEnoughCoin,
		Error
	}
	
	// reward types
	public const string RemoveAdsId = "RemoveAds";
	public const string SlashesKey = "Slashes";
	public const string ThemesKey = "Themes";

	// xml data
	private Dictionary<string, VGoodSettingsData[]> _vGoods = new Dictionary<string, VGoodSettingsData[]>();
	private CoinPackSettingsData[] _coinPackSettings;

	// popups
	public bool _isCoinStorePopupOpen = false;

	/// <summary>
	/// Subscribing here means the IAP handlers are wired on the first Instance access rather than
	/// at a fixed point.
	/// </summary>
	private VGoodManager() {
		SubscribeEvents();
	}

	public static VGoodManager Instance {
		get {
			lock (padlock) {
				if (_instance == null) {
					_instance = new VGoodManager();
				}
				
				return _instance;
			}
		}
	}
	
	public CoinPackSettingsData[] coinPackSettings {
		get { return _coinPackSettings; }
	}

	~VGoodManager() {
		UnsubscribeEvents();
	}

	/// <summary>
	/// gets the user vGood count (amount of them)
	/// </summary>
	public int GetUserVGoodCount(string id) {
		UserData userData = DataManager.Instance.userData;
		Dictionary<string, int> vGoods = userData.vGoods;

		// Goods the player never got, or missing user goods, count as 0.
		return (vGoods != null && vGoods.ContainsKey(id)) ? vGoods[id] : 0;
	}

	/// <summary>
	/// Tries to purchase a vGood.
	/// </summary>
	/// <returns>The status of the purchase.</returns>
	/// <param name="id">Identifier.</param>
	public VGoodPurchaseStatus TryToPurchaseVGood(string id) {
		VGoodSettingsData settings = GetVGoodData(id);
		
		if (settings != null) {
			UserData data = DataManager.Instance.userData;
			
			if (data != null) {
				// Equal cost is enough: cost 50 with 50 coins completes and leaves 0.
				if (settings.cost <= data.hardCoin) {
					int count = GetUserVGoodCount(id);
					// increment vGood count
					SetUserVGoodCount(id, count + 1, false);

					// save the new hardCoin value
					data.SetHardCoin(data.hardCoin - settings.cost, false, false);
					// Both updates pass save false, so this single Save writes the new count and
					// balance together.
					data.Save();
					
					return VGoodPurchaseStatus.Completed;
				}
				return VGoodPurchaseStatus.NotEnoughCoin;
			}
		}
		
		// Reached for an unknown id or missing user data.
		return VGoodPurchaseStatus.Error;
	}
	
	private void SetUserVGoodCount(string id, int count, bool save = true) {
		UserData userData = DataManager.Instance.userData;
		userData.SetVGood(id, count, save);
		// Raised after the count is stored, so listeners read the new value.
		EventManager.VGoodChanged(id);
	}

	/// <summary>
	/// Sets the v goods.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="nodes">Nodes.</param>
	public void SetVGoods(string key, XmlNodeList nodes) {
		if (nodes == null) {
			return;
		}

		int count = nodes.Count;
		VGoodSettingsData[] settings = new VGoodSettingsData[count];

		for (int i = 0; i < count; i++) {
			settings[i] = new VGoodSettingsData(nodes[i]);
		}
		
		// Loading the same key again replaces its array.
		_vGoods[key] = settings;
	}

	public VGoodSettingsData[] GetVGoods(string key) {
		return _vGoods.ContainsKey(key) ? _vGoods[key] : null;
	}

	/// <summary>
	/// Searches every category; if an id repeats across keys, the first one in dictionary
	/// enumeration wins.
	/// </summary>
	public VGoodSettingsData GetVGoodData(string id) {
        foreach( KeyValuePair<string, VGoodSettingsData[]> kvPair in _vGoods)
        {
            var settingsArray = kvPair.Value;
            foreach (VGoodSettingsData settings in settingsArray){
                if (settings.id == id) {
                    return settings;
                }
            }
        }

		return null;
	}

	public VGoodSettingsData GetVGoodData(string key, string id) {
		if(_vGoods.ContainsKey(key)){
			foreach (VGoodSettingsData settings in _vGoods[key]) {
				if (settings.id == id) {
					return settings;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// A good is unlocked once the player level reaches its reqLevel; an unknown key or id gives
	/// false.
	/// </summary>
	public bool IsVGoodUnlocked(string key, string id) {
		VGoodSettingsData settings = GetVGoodData(key, id);
		
		if (settings == null) {
			return false;
		}
		
		return PlayerXpManager.Instance.playerLevel >= settings.reqLevel;
	}

	/// <summary>
	/// Sets the coin pack settings.
	/// </summary>
	/// <param name="nodes">Nodes.</param>
	public void SetCoinPackSettings(XmlNodeList nodes) {
		if (nodes == null) {
			return;
		}

		int count = nodes.Count;
		_coinPackSettings = new CoinPackSettingsData[count];
		
		for (int i = 0; i < count; i++) {
			_coinPackSettings[i] = new CoinPackSettingsData(nodes[i]);
		}
	}

	public CoinPackSettingsData GetCoinPackSettings(string id) {
		foreach (CoinPackSettingsData settings in _coinPackSettings) {
			if (settings.id == id) {
				return settings;
			}
		}
		return null;
	}
	
	public void OnCoinStorePopupOpen(bool isOpen) {
		// Read by OnProductPurchased and passed on to SetHardCoin with coin pack rewards.
		_isCoinStorePopupOpen = isOpen;
	}

	#region reward videos

	/// <summary>
	/// Only the FreeCoins location pays, and only with a positive configured reward; it returns the
	/// coins granted, else 0, and silence is passed to SetHardCoin.
	/// </summary>
	public int PlayerWatchedRewardedVideo(AdManager.RewardedVideoLocation location, bool silence)
	{
		if(location == AdManager.RewardedVideoLocation.FreeCoins)
		{
			DataManager dataManager = DataManager.Instance;
			UserData data = dataManager.userData;
			
			if(data != null)
			{
				int reward = dataManager.storeSettings.rewardedVideoReward;
				
				if(reward > 0)
				{
					data.SetHardCoin(data.hardCoin + reward, true, silence);
					return reward;
				}
			}
		}
		return 0;
	}

	#endregion


	#region iap callbacks

	/// <summary>
	/// A product id is checked both as a coin pack and as RemoveAds, independently; RemoveAds is
	/// set to 1 only while its count is 0, so a repeat purchase keeps it at 1.
	/// </summary>
	private void OnProductPurchased(string productId) {
		CoinPackSettingsData cpSettings = GetCoinPackSettings(productId);
		
		if (cpSettings != null) {
			UserData data = DataManager.Instance.userData;
	
			if (data != null) {
				data.SetHardCoin(data.hardCoin + cpSettings.coinAmout, true, _isCoinStorePopupOpen);
			}
		}

		// for remove ads purchase
		if (productId == RemoveAdsId) {
			if (GetUserVGoodCount(RemoveAdsId) == 0) {
				SetUserVGoodCount (RemoveAdsId, 1);
			}
		}
	}
	
	private void OnProductPurchasedFailed(string productId) {
		
	}
	
	private void OnPurchaseRestored() {
		
	}
	
	private void OnPurchaseRestoreFailed() {
		
	}

	/// <summary>
	/// Each handler added here is paired with a removal in UnsubscribeEvents; adding one means
	/// updating both.
	/// </summary>
	protected void SubscribeEvents()
	{
		IAPManager.OnProductPurchased += OnProductPurchased;
		IAPManager.OnProductPurchasedFailed += OnProductPurchasedFailed;
		IAPManager.OnPurchaseRestored += OnPurchaseRestored;
		IAPManager.OnPurchaseRestoreFailed += OnPurchaseRestoreFailed;
	}
	
	protected void UnsubscribeEvents()
	{		
		IAPManager.OnProductPurchased -= OnProductPurchased;
		IAPManager.OnProductPurchasedFailed -= OnProductPurchasedFailed;
		IAPManager.OnPurchaseRestored -= OnPurchaseRestored;
		IAPManager.OnPurchaseRestoreFailed -= OnPurchaseRestoreFailed;
	}

	#endregion

}
