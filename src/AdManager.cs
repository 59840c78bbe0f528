using Ads;
using UnityEngine;

/// <summary>
/// Lazily created singleton over the ad service. Rewarded videos are shown at the places that offer
/// them (free coins, save me, double coins) and report back how they ended. Interstitials are shown
/// at the ad locations once enough time has passed since the session started or the last ad, and
/// never to a player who bought RemoveAds.
/// </summary>
public class AdManager
{
	private static AdManager _instance = null;
	private static readonly object padlock = new object();

	public enum AdLocation
	{
		GameOver
	}

	public enum RewardedVideoLocation
	{
		FreeCoins,
		SaveMe,
		DoubleCoin
	}

	/// <summary>
	/// Finished means watched to the end, the only status that earns the reward.
	/// </summary>
	public enum RewardedVideoStatus
	{
		Finished,
		Skipped,
		Failed
	}

	public delegate void RewardedVideoFinishDelegate(RewardedVideoStatus status);
	public delegate void RewardedVideoStartDelegate();
	public delegate void AdClosedDelegate();

	/// <summary>
	/// Raised for every rewarded video that opens, whoever asked for it.
	/// </summary>
	public static event RewardedVideoStartDelegate OnRewardedVideoStart;

	private RewardedVideoFinishDelegate _onRewardedVideoFinish;
	private AdClosedDelegate _onInterstitialClosed;

	private float _lastInterstitialTime;
	private int _interstitialShowCount;

	private AdManager()
	{
		// The session start (unscaled time 0, the app's start) counts as the last interstitial, so
		// the first one waits its full time from there.
		_lastInterstitialTime = 0f;

		AdService.OnAdOpened += OnAdOpened;
		AdService.OnAdClosed += OnAdClosed;
	}

	public static AdManager Instance
	{
		get
		{
			lock (padlock)
			{
				if (_instance == null)
				{
					_instance = new AdManager();
				}
				return _instance;
			}
		}
	}

	public bool isAnyAdVisible
	{
		get { return AdService.isShowing; }
	}

	#region Rewarded Video

	public bool IsRewardedVideoReady(RewardedVideoLocation location)
	{
		return AdService.IsReady(AdType.RewardedVideo);
	}

	/// <summary>
	/// Shows a rewarded video; onFinish hears how it ended. With no video ready it hears Failed at
	/// once.
	/// </summary>
	public void ShowRewardedVideo(RewardedVideoLocation location, RewardedVideoFinishDelegate onFinish)
	{
		if (!IsRewardedVideoReady(location))
		{
			if (onFinish != null)
			{
				onFinish(RewardedVideoStatus.Failed);
			}
			return;
		}

		_onRewardedVideoFinish = onFinish;
		AdService.Show(AdType.RewardedVideo);
	}

	#endregion

	#region Interstitial

	/// <summary>
	/// True when an interstitial is ready for the player and, unless ignoreTime is set, the time
	/// the settings ask for has passed since the last one (the first and the later ones of a
	/// session wait different times).
	/// </summary>
	public bool ShouldShowAdInLocation(AdLocation location, bool ignoreTime)
	{
		if (!AdService.IsReady(AdType.Interstitial))
		{
			return false;
		}

		if (VGoodManager.Instance.GetUserVGoodCount(VGoodManager.RemoveAdsId) > 0)
		{
			return false;
		}

		if (ignoreTime)
		{
			return true;
		}

		BasicGameSettings settings = DataManager.Instance.basicSettings;
		float neededTime = _interstitialShowCount == 0 ? settings.interstitialNeededTimeToFirstShow : settings.interstitialNeededTimeToSecondShow;

		return Time.unscaledTime - _lastInterstitialTime >= neededTime;
	}

	/// <summary>
	/// Shows an interstitial at the location; onClose runs when it closes, or at once when none can
	/// be shown.
	/// </summary>
	public void ShowAdInLocation(AdLocation location, AdClosedDelegate onClose)
	{
		if (!ShouldShowAdInLocation(location, true))
		{
			if (onClose != null)
			{
				onClose();
			}
			return;
		}

		_onInterstitialClosed = onClose;
		AdService.Show(AdType.Interstitial);
	}

	/// <summary>
	/// Restarts the wait for the next interstitial, e.g. after the player watched a rewarded video.
	/// </summary>
	public void ResetInterstitialAdShowTime()
	{
		_lastInterstitialTime = Time.unscaledTime;
	}

	#endregion

	#region Ad Service Callbacks

	private void OnAdOpened(AdType type)
	{
		if (type == AdType.RewardedVideo && OnRewardedVideoStart != null)
		{
			OnRewardedVideoStart();
		}
	}

	private void OnAdClosed(AdType type, bool completed)
	{
		if (type == AdType.RewardedVideo)
		{
			RewardedVideoFinishDelegate onFinish = _onRewardedVideoFinish;
			_onRewardedVideoFinish = null;
			if (onFinish != null)
			{
				onFinish(completed ? RewardedVideoStatus.Finished : RewardedVideoStatus.Skipped);
			}
		}
		else
		{
			_interstitialShowCount++;
			_lastInterstitialTime = Time.unscaledTime;

			AdClosedDelegate onClose = _onInterstitialClosed;
			_onInterstitialClosed = null;
			if (onClose != null)
			{
				onClose();
			}
		}
	}

	#endregion
}
