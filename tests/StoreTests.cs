using Ads;
using Xunit;

/// <summary>
/// Buying virtual goods with coins, and coins for a rewarded video.
/// </summary>
[Collection("Game singletons")]
public class StoreTests
{
    [Fact]
    public void BuyingAThemeTakesTheCoinsOrIsRefusedWithTooFew()
    {
        TestData.NewPersistentFolder();
        VGoodManager vGoods = VGoodManager.Instance;
        vGoods.SetVGoods(VGoodManager.ThemesKey, TestData.Xml("<vGood id=\"theme_lava\"><cost>60</cost></vGood>"));
        UserData user = DataManager.Instance.userData;
        user.SetVGood("theme_lava", 0, false);
        user.SetHardCoin(100);

        Assert.Equal(VGoodManager.VGoodPurchaseStatus.Completed, vGoods.TryToPurchaseVGood("theme_lava"));
        Assert.Equal(40, user.hardCoin);
        Assert.Equal(1, vGoods.GetUserVGoodCount("theme_lava"));

        Assert.Equal(VGoodManager.VGoodPurchaseStatus.NotEnoughCoin, vGoods.TryToPurchaseVGood("theme_lava"));
        Assert.Equal(40, user.hardCoin);
        Assert.Equal(1, vGoods.GetUserVGoodCount("theme_lava"));
    }

    [Fact]
    public void RewardedVideoForCoinsPaysOnlyWhenTheAdServiceSaysItFinished()
    {
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_storeSettings", new StoreSettings(TestData.Xml(
            "<general><rewardedVideoReward>25</rewardedVideoReward></general>")));
        UserData user = DataManager.Instance.userData;
        user.SetHardCoin(10);

        // As the store's free-coins button does: pay when the video finished.
        AdManager.RewardedVideoFinishDelegate onFinish = status =>
        {
            if (status == AdManager.RewardedVideoStatus.Finished)
                VGoodManager.Instance.PlayerWatchedRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, true);
        };

        Assert.False(AdManager.Instance.IsRewardedVideoReady(AdManager.RewardedVideoLocation.FreeCoins));

        AdService.SetReady(AdType.RewardedVideo, true);
        AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, onFinish);
        Assert.Equal(10, user.hardCoin);
        AdService.Finish(false);
        Assert.Equal(10, user.hardCoin);

        AdService.SetReady(AdType.RewardedVideo, true);
        AdManager.Instance.ShowRewardedVideo(AdManager.RewardedVideoLocation.FreeCoins, onFinish);
        AdService.Finish(true);
        Assert.Equal(35, user.hardCoin);
    }
}
