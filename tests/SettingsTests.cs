/*
 * Checks that each settings class reads its values from small XML fragments built by TestData.Xml,
 * whose child nodes go straight into the constructors. The first test covers defaults, enum
 * mapping, text that is not a number, and element names that differ from field names. The second
 * test switches the thread to a culture that writes decimals with a comma. It then checks that
 * decimal-point values still read the same, and puts the original culture back whatever the
 * outcome.
 */
using System.Globalization;
using System.Threading;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsClassesReadTheirXmlAsTheirCallersExpect()
    {
        PlayerXpSettings xp = new PlayerXpSettings(TestData.Xml(
            "<settings><scoreMultiplierForXp>0.5</scoreMultiplierForXp></settings>" +
            "<playerLevels><level num=\"1\"><xp>0</xp></level><level num=\"2\"><xp>100</xp><reward>50</reward></level></playerLevels>"));
        Assert.Equal(0.5f, xp.scoreMultiplierForPlayerXp);
        Assert.Equal(2, xp.playerXps[1].level);
        Assert.Equal(100, xp.playerXps[1].xp);
        Assert.Equal(50, xp.playerXps[1].reward);
        // With no settings element, the multiplier keeps its default of 0.01.
        Assert.Equal(0.01f, new PlayerXpSettings(TestData.Xml("<playerLevels/>")).scoreMultiplierForPlayerXp);

        // No enabled element is given, yet the test expects enabled to be true.
        SaveMeSettings saveMe = new SaveMeSettings(TestData.Xml("<purchaseType>1</purchaseType><priceInCoins>300</priceInCoins>"));
        Assert.True(saveMe.enabled);
        Assert.Equal(SaveMeSettings.PurchaseType.Coin, saveMe.purchaseType);
        Assert.Equal(300, saveMe.priceInCoins);
        // A purchase type of 1 maps to Coin and 0 maps to RewardedVideo.
        Assert.Equal(SaveMeSettings.PurchaseType.RewardedVideo, new SaveMeSettings(TestData.Xml("<purchaseType>0</purchaseType>")).purchaseType);

        ScoreSettings score = new ScoreSettings(TestData.Xml("<tiers><tier number=\"1\" minScore=\"0\"/><tier number=\"2\" minScore=\"500\"/></tiers>"));
        Assert.Equal(500, score.tiers[1].minScore);
        // A comment among the tiers is passed over.
        Assert.Equal(500, new ScoreSettings(TestData.Xml("<tiers><!-- by score --><tier number=\"2\" minScore=\"500\"/></tiers>")).tiers[1].minScore);

        StoreSettings store = new StoreSettings(TestData.Xml(
            "<general><rewardedVideoReward>x</rewardedVideoReward><notEnoughCoinOfferCoinPack>coins_small</notEnoughCoinOfferCoinPack></general>" +
            "<other><minCoinToShowButtonNotification>9</minCoinToShowButtonNotification></other>"));
        // "x" is not a number and reads as 0. The notification minimum sits under the other
        // element here, and the test expects it to stay 0 rather than 9.
        Assert.Equal(0, store.rewardedVideoReward);
        Assert.Equal("coins_small", store.notEnoughCoinOfferCoinPack);
        Assert.Equal(0, store.minCoinToShowButtonNotification);

        // The indexer passes the single vgood element, whose id attribute becomes the id. The
        // reqLevel of "?" reads as 0.
        VGoodSettingsData vgood = new VGoodSettingsData(TestData.Xml("<vgood id=\"theme_ice\"><cost>1500</cost><reqLevel>?</reqLevel></vgood>")[0]);
        Assert.Equal("theme_ice", vgood.id);
        Assert.Equal(1500, vgood.cost);
        Assert.Equal(0, vgood.reqLevel);

        BasicGameSettings basic = new BasicGameSettings(TestData.Xml(
            "<damageCountForGameOver>3</damageCountForGameOver><comboPowerSlashMinSlashCount>4</comboPowerSlashMinSlashCount>"));
        Assert.Equal(3, basic.damageCountForGameOver);
        Assert.Equal(4, basic.powerComboMinSlashCount);
    }

    [Fact]
    public void SettingsWithDecimalPointsReadTheSameOnADeviceWithADecimalComma()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so reading "0.25" with the thread culture
        // would not give 0.25.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            BasicGameSettings basic = new BasicGameSettings(TestData.Xml(
                "<comboMinSlicePercent>0.25</comboMinSlicePercent><obstacleSpeed>1.5,2.5</obstacleSpeed>"));
            Assert.Equal(0.25f, basic.comboMinSlicePercent);
            Assert.Equal(2.5f, basic.DefaultObstacleSpeed((Obstacle.ObstacleType)2));

            SaveMeSettings saveMe = new SaveMeSettings(TestData.Xml(
                "<showAfterMeters>12.5</showAfterMeters><closeCountDownInSeconds>2.5</closeCountDownInSeconds>"));
            // showAfterMeters is compared as a double, 12.5.
            Assert.Equal(12.5, saveMe.showAfterMeters);
            Assert.Equal(2.5f, saveMe.closeCountDownInSeconds);
            Assert.Equal(0.5f, new PlayerXpSettings(TestData.Xml(
                "<settings><scoreMultiplierForXp>0.5</scoreMultiplierForXp></settings>")).scoreMultiplierForPlayerXp);

            DifficultySettings difficulty = new DifficultySettings(TestData.Xml(
                "<settings><minMetersForNewbie>20.5</minMetersForNewbie></settings><difficultyMeters><meter level=\"1\" meters=\"100.5\"/></difficultyMeters>"));
            Assert.Equal(20.5f, difficulty.minMetersForNewbie);
            Assert.Equal(100.5f, difficulty.difficultyMeters[0].meters);
            Assert.Equal(6.5f, new PowerUpSettings(TestData.Xml("<buddhaDuration>6.5</buddhaDuration>")).buddhaDuration);
            Assert.Equal(0.5f, new ThemeSettingsData(TestData.Xml(
                "<theme id=\"t\"><shape><mesh><upperHeight>0.5</upperHeight></mesh></shape></theme>")[0]).meshSettings.upperHeight);
        }
        finally
        {
            // Restoring the culture keeps it from leaking into tests that run later on this
            // thread.
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
