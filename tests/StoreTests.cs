/*
 * Exercises the store's coin flow. It covers buying a theme with hard coins, and earning coins
 * from a rewarded video on the coin page. It also covers the buttons being locked while a video
 * plays, both on the coin page and in the not-enough-coin popup. Each video test first clears
 * DataManager's static instance and then puts store settings into the freshly built one, in that
 * order. It builds its scene with inactive GameObjects, links the parts, then activates and steps
 * one frame. FrameLoop is reset before and after each video test so frame work does not carry over
 * between tests.
 */
using Ads;
using UnityEngine;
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
        // The user starts with none of this theme.
        user.SetVGood("theme_lava", 0, false);
        user.SetHardCoin(100);

        Assert.Equal(VGoodManager.VGoodPurchaseStatus.Completed, vGoods.TryToPurchaseVGood("theme_lava"));
        // A cost of 60 from 100 coins leaves 40.
        Assert.Equal(40, user.hardCoin);
        Assert.Equal(1, vGoods.GetUserVGoodCount("theme_lava"));

        // With 40 coins left, the 60-coin theme is refused and neither the coins nor the count
        // change.
        Assert.Equal(VGoodManager.VGoodPurchaseStatus.NotEnoughCoin, vGoods.TryToPurchaseVGood("theme_lava"));
        Assert.Equal(40, user.hardCoin);
        Assert.Equal(1, vGoods.GetUserVGoodCount("theme_lava"));
    }

    [Fact]
    public void VideoWatchedFromTheCoinPagePaysOnlyWhenFinishedAndTheCounterFollowsTheFlyingCoins()
    {
        FrameLoop.Reset();
        TestData.NewPersistentFolder();
        // Clearing the static instance makes the next DataManager.Instance build a new manager, so
        // the store settings below land on that new one.
        TestData.SetDataManagerField("_instance", null);
        TestData.SetDataManagerField("_storeSettings", new StoreSettings(TestData.Xml(
            "<general><rewardedVideoReward>25</rewardedVideoReward></general>")));
        UserData user = DataManager.Instance.userData;
        user.SetHardCoin(10);
        // Empty coin pack settings give the page no packs. The second active item is then the
        // video item, as the next assertion checks.
        VGoodManager.Instance.SetCoinPackSettings(TestData.Xml(""));
        StoreCoinContent page = BuildCoinPage();
        Dashboard dashboard = Dashboard.Instance;
        StoreItem video = page.content.GetComponentsInChildren<StoreSquareItem>(false)[1];
        Assert.Equal("WatchVideo", video.id);

        AdService.SetReady(AdType.RewardedVideo, true);
        Tap(video);
        // A video that did not finish pays nothing.
        AdService.Finish(false);
        Assert.Equal(10, user.hardCoin);

        AdService.SetReady(AdType.RewardedVideo, true);
        Tap(video);
        AdService.Finish(true);
        // A finished video pays 10 + 25 = 35 at once, but the dashboard label still shows 10 while
        // the coin animation runs.
        Assert.Equal(35, user.hardCoin);
        Assert.Equal("10", dashboard.coinCountLabel.text);

        // After 120 frames the counter has followed the flying coins to 35.
        FrameLoop.Run(120);
        Assert.Equal("35", dashboard.coinCountLabel.text);
        FrameLoop.Reset();
    }

    [Fact]
    public void CoinPageLocksItsItemsAndTheCloseButtonWhileItsVideoPlays()
    {
        FrameLoop.Reset();
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_instance", null);
        TestData.SetDataManagerField("_storeSettings", new StoreSettings(TestData.Xml("")));
        VGoodManager.Instance.SetCoinPackSettings(TestData.Xml(""));
        StoreCoinContent page = BuildCoinPage();
        StoreSquareItem[] items = page.content.GetComponentsInChildren<StoreSquareItem>(false);
        Button closeButton = Dashboard.Instance.closeButton;

        // Two rounds check that the lock is undone and can be applied again.
        for (int i = 0; i < 2; i++)
        {
            AdService.SetReady(AdType.RewardedVideo, true);
            Tap(items[1]);
            Assert.False(closeButton.isActive);
            Assert.False(items[0].button.isActive);
            AdService.Finish(false);
            Assert.True(closeButton.isActive);
            Assert.True(items[0].button.isActive);
        }
        FrameLoop.Reset();
    }

    [Fact]
    public void NotEnoughCoinPopupLocksItsButtonsWhileItsVideoPlays()
    {
        FrameLoop.Reset();
        TestData.NewPersistentFolder();
        TestData.SetDataManagerField("_instance", null);
        TestData.SetDataManagerField("_storeSettings", new StoreSettings(TestData.Xml("")));
        VGoodManager.Instance.SetCoinPackSettings(TestData.Xml(
            "<coinPack id=\"SmallCoinPack\"><name>Small</name><coinAmount>500</coinAmount><storeThumb>Coins/Small</storeThumb></coinPack>"));
        NotEnoughCoinContent content = (NotEnoughCoinContent)BuildNotEnoughCoinPopup().content;
        content.popup.Show(true, true);
        // Running 60 frames lets the shown popup settle before the test checks that its free-coin
        // button is active.
        FrameLoop.Run(60);
        StandardButton freeCoin = content.freeCoinButton;
        Assert.True(freeCoin.isActive);

        AdService.SetReady(AdType.RewardedVideo, true);
        // The up event is sent the same way a button sends it, so the popup receives it as a tap.
        freeCoin.SendMessageUpwards("On_ButtonUp", freeCoin, SendMessageOptions.DontRequireReceiver);
        Assert.False(freeCoin.isActive);
        Assert.False(content.moreOptionButton.isActive);
        AdService.Finish(false);
        Assert.True(freeCoin.isActive);
        FrameLoop.Reset();
    }

    // The store's coin page as the store opens it, under the scene's camera and dashboard, its
    // prefabs linked as the scene's would be.
    static StoreCoinContent BuildCoinPage()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographicSize = 5f;
        new GameObject("IAP").AddComponent<IAPManager>();
        GameObject scene = new GameObject("Store Scene");
        // The scene stays inactive until its parts are added and linked, and is only activated
        // once the prefabs are set.
        scene.SetActive(false);
        GameScene.Link(GameScene.Add<AssetManager>(scene, "Assets"));
        GameScene.Link(GameScene.Add<Dashboard>(scene, "Dashboard"));
        StoreCoinContent page = GameScene.Link(GameScene.Add<StoreCoinContent>(scene, "Coins"));

        GameObject prefabs = new GameObject("Prefabs");
        // Prefab templates are kept under an inactive object so they do not run as live scene
        // objects.
        prefabs.SetActive(false);
        page.squareItemPrefab = GameScene.Prefab<StoreSquareItem>(prefabs);
        StoreSquareItem item = page.squareItemPrefab.GetComponent<StoreSquareItem>();
        item.info = new GameObject("Info");
        item.button.icon = new GameObject("Icon");
        item.button.icon.AddComponent<SpriteRenderer>();
        page.coinEarnAnimPrefab = GameScene.Prefab<CoinEarnAnimation>(prefabs);
        page.coinEarnAnimPrefab.GetComponent<CoinEarnAnimation>().coinPrefab = new GameObject("Coin");

        scene.SetActive(true);
        FrameLoop.Step();
        // The page is initialised with a 6 by 8 area.
        page.Init(null, "Test", new Vector2(6f, 8f));
        return page;
    }

    // The popup layer with the not-enough-coin popup, its content linked as the prefab's would be,
    // opened as the store opens it for 100 coins more.
    static Popup BuildNotEnoughCoinPopup()
    {
        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        GameScene.Link(GameScene.Add<AssetManager>(scene, "Assets"));
        PopupController popups = GameScene.Add<PopupController>(scene, "Popups");
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        popups.fullScreenPopupPrefab = GameScene.Prefab<FullScreenPopup>(prefabs);
        NotEnoughCoinContent content = GameScene.Prefab<NotEnoughCoinContent>(prefabs).GetComponent<NotEnoughCoinContent>();
        content.storeCoinItem.info = new GameObject("Info");
        content.freeCoinButton = GameScene.Link(GameScene.Add<StandardButton>(content.gameObject, "Free Coins"));
        content.moreOptionButton = GameScene.Link(GameScene.Add<StandardButton>(content.gameObject, "More Options"));
        foreach (StandardButton button in new[] { content.storeCoinItem.button, content.freeCoinButton, content.moreOptionButton })
        {
            button.buttonName = button.name;
            button.icon = new GameObject("Icon");
            button.icon.AddComponent<SpriteRenderer>();
            // The label's renderer, as TextMeshPro's object holds one.
            if (button.label.GetComponent<Renderer>() == null)
                button.label.gameObject.AddComponent<MeshRenderer>();
        }
        popups.items = new[] { new PopupControllerItem { name = "Not Enough Coin", type = Popup.PopupType.FullScreen, content = content.gameObject } };
        new GameObject("IAP").AddComponent<IAPManager>();
        scene.SetActive(true);
        FrameLoop.Step();
        // The popup is opened for 100 coins more, with no callback.
        return PopupManager.NotEnoughCoin(100, null);
    }

    // The button's up event, sent up the hierarchy as Button sends it.
    static void Tap(StoreItem item)
    {
        item.button.SendMessageUpwards("On_ButtonUp", item.button, SendMessageOptions.DontRequireReceiver);
    }
}
