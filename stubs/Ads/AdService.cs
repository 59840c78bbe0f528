// Stand-in for a mobile ad network's SDK: a service that shows interstitials and rewarded videos.
// Plain: no ad is ever ready unless a test's own call (SetReady) makes one ready; an ad shown stays
// open until a test's call (Finish) closes it, watched to the end or not. Nothing is shown.
using System;

namespace Ads
{
    public enum AdType
    {
        Interstitial,
        RewardedVideo
    }

    public static class AdService
    {
        static bool interstitialReady;
        static bool rewardedVideoReady;
        static AdType? showing;

        // Raised when an ad opens, and when it closes with whether it was watched to the end.
        public static event Action<AdType> OnAdOpened;
        public static event Action<AdType, bool> OnAdClosed;

        public static bool IsReady(AdType type)
        {
            return type == AdType.Interstitial ? interstitialReady : rewardedVideoReady;
        }

        public static bool isShowing
        {
            get { return showing.HasValue; }
        }

        // Opens the ad if one of the type is ready; it is used up by showing it.
        public static void Show(AdType type)
        {
            if (!IsReady(type) || showing.HasValue)
                return;

            SetReady(type, false);
            showing = type;
            if (OnAdOpened != null)
                OnAdOpened(type);
        }

        // Test hook: makes an ad of the type ready (or not).
        public static void SetReady(AdType type, bool ready)
        {
            if (type == AdType.Interstitial)
                interstitialReady = ready;
            else
                rewardedVideoReady = ready;
        }

        // Test hook: closes the ad being shown, watched to the end or not.
        public static void Finish(bool completed)
        {
            if (!showing.HasValue)
                return;

            AdType type = showing.Value;
            showing = null;
            if (OnAdClosed != null)
                OnAdClosed(type, completed);
        }
    }
}
