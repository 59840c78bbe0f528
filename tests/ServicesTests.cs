/*
 * Checks the service managers by calling them directly and asserting on what they leave behind:
 * coin balances, reported scores, scheduled notifications, files on disk, quality levels and audio
 * source state. Each test starts from a reset FrameLoop and a new persistent folder. The shared
 * xUnit collection keeps these tests from running in parallel with other classes in the same
 * collection. Several tests set private or static fields through reflection, and the tests that
 * subscribe to static events remove their handlers in finally blocks so later tests are
 * unaffected. The helpers at the end build the home settings buttons, switch the platform to
 * iPhone with game-over thresholds, and write QualityManager fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Prime31;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using Xunit;

/// <summary>
/// Services: coin packs through IAPManager, score reporting,
/// local notifications on pause, downloads, quality and battery save, the FPS check.
/// </summary>
[Collection("Game singletons")]
public class ServicesTests : IDisposable
{
    public ServicesTests()
    {
        FrameLoop.Reset();
        // A new persistent folder for each test, so saved data and downloaded files from one test
        // are not read by the next.
        TestData.NewPersistentFolder();
    }

    public void Dispose()
    {
        FrameLoop.Reset();
    }

    [Fact]
    public void CoinPackPaysItsCoinsOnlyWhenTheStoreConfirmsThePurchase()
    {
        // A single pack worth 500 coins. Starting from 10, a paid purchase should leave 510.
        VGoodManager.Instance.SetCoinPackSettings(TestData.Xml(
            "<coinPack id=\"SmallCoinPack\"><name>Small</name><coinAmount>500</coinAmount></coinPack>"));
        UserData user = DataManager.Instance.userData;
        user.SetHardCoin(10);
        new GameObject("IAP").AddComponent<IAPManager>();
        // One step lets the new IAPManager start up before MakeIAP is called.
        FrameLoop.Step();

        List<string> failed = new List<string>();
        IAPManager.IAPProductAction onFailed = failed.Add;
        IAPManager.OnProductPurchasedFailed += onFailed;
        try
        {
            // Without MarkNextPurchasePaid the purchase is reported as failed and the balance
            // stays at 10.
            IAPManager.Instance.MakeIAP("SmallCoinPack");
            Assert.Equal(new[] { "SmallCoinPack" }, failed);
            Assert.Equal(10, user.hardCoin);

            StandInStore.MarkNextPurchasePaid();
            IAPManager.Instance.MakeIAP("SmallCoinPack");
            // Paid this time: 10 + 500 = 510, and failed still holds only the first entry.
            Assert.Equal(510, user.hardCoin);
            Assert.Single(failed);
        }
        finally
        {
            IAPManager.OnProductPurchasedFailed -= onFailed;
        }
    }

    [Fact]
    public void ScoreIsSentToTheLeaderboardOnlyOnceSignedIn()
    {
        SocialPlatformManager social = new GameObject("Social").AddComponent<SocialPlatformManager>();
        FrameLoop.Step();

        social.ReportScore(120);
        // Not signed in yet, so the score of 120 is not reported.
        Assert.Empty(Local.ReportedScores);

        Local.AcceptSignIn(true);
        // Sign-in is accepted first, and GameInittedToHomeScreen then leaves the manager
        // authenticated.
        social.GameInittedToHomeScreen();
        Assert.True(social.IsAuthenticated());
        social.ReportScore(340);
        // Only 340 appears, keyed by leaderboard_best_ninjas, so the earlier 120 was dropped
        // rather than queued.
        Assert.Equal(new KeyValuePair<string, long>(GPGSIds.leaderboard_best_ninjas, 340), Assert.Single(Local.ReportedScores));
    }

    [Fact]
    public void OnIPhoneNotificationsAreAskedForAfterTheSetGameOversAndScheduledOnPause()
    {
        UserData user = OnIPhone();
        Program.BuildFirstScene();
        FrameLoop.Step();
        // The threshold from OnIPhone is 2, and one game over is below it.
        user.SetGameOverCount(1, false);
        Assert.False(NotificationManager.Instance.ShouldAskForNotificationPermission());

        user.SetGameOverCount(2, false);
        Assert.True(NotificationManager.Instance.ShouldAskForNotificationPermission());
        // As the game-over popup does once the permission question is due.
        NotificationManager.Instance.RegisterRemoteNotification();
        // Once registration has been asked for, the question is not due again, even though the
        // count still meets the threshold.
        Assert.False(NotificationManager.Instance.ShouldAskForNotificationPermission());

        // Pausing schedules three notifications keyed 4501, 4502 and 4503 in that order. The first
        // is due 2 * 24 * 3600 = 172800 seconds ahead, within one second.
        FrameLoop.Pause(true);
        Assert.Equal(new[] { 4501, 4502, 4503 }, new List<int>(EtceteraAndroid.scheduledNotifications.Keys).ToArray());
        Assert.Equal(2 * 24 * 3600, EtceteraAndroid.scheduledNotifications[4501].secondsFromNow, 1f);

        // Resuming clears every scheduled notification.
        FrameLoop.Pause(false);
        Assert.Empty(EtceteraAndroid.scheduledNotifications);
    }

    [Fact]
    public void OnIPhoneTheStoreReviewIsDueAtTheSetGameOverCount()
    {
        UserData user = OnIPhone();
        // Two game overs is one short of the review threshold of 3.
        user.SetGameOverCount(2, false);
        Assert.False(StoreReviewManager.ShouldRequestForReview());

        user.SetGameOverCount(3, false);
        Assert.True(StoreReviewManager.ShouldRequestForReview());
    }

    [Fact]
    public void LocalFilesDownloadIntoThePersistentFolderAndAMissingOneFails()
    {
        // A unique temp name, so repeated runs do not collide on the source file.
        string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
        DownloadManager downloads = new GameObject("Downloads").AddComponent<DownloadManager>();
        List<string> done = new List<string>();
        List<string> failed = new List<string>();

        downloads.DownloadFile("file://" + source, "bundles/data.bin", done.Add, failed.Add);
        downloads.DownloadImage(source, "thumb.png", done.Add, failed.Add);
        downloads.DownloadFile(source + ".missing", "missing.bin", done.Add, failed.Add);
        // Two frames are enough for all three requests to report.
        FrameLoop.Run(2);

        // Completions arrive in request order. Only the missing source fails, and nothing is
        // written for it.
        Assert.Equal(new[] { "data.bin", "thumb.png" }, done);
        Assert.Equal(new[] { "missing.bin" }, failed);
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Duello.FileUtils.GetFullPath("bundles/data.bin")));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Duello.FileUtils.GetFullPath("thumb.png")));
        Assert.False(File.Exists(Duello.FileUtils.GetFullPath("missing.bin")));
        File.Delete(source);
    }

    [Fact]
    public void DownloadThatCannotBeWrittenFails()
    {
        string source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(source, new byte[] { 1, 2, 3 });
        // A folder where the file should go, and a file where its folder should go.
        Directory.CreateDirectory(Duello.FileUtils.GetFullPath("taken.bin"));
        File.WriteAllBytes(Duello.FileUtils.GetFullPath("blocked"), new byte[0]);
        DownloadManager downloads = new GameObject("Downloads").AddComponent<DownloadManager>();
        List<string> done = new List<string>();
        List<string> failed = new List<string>();

        // Both writes are expected to fail: a directory already has the first target's name, and a
        // plain file has the second target's folder name.
        downloads.DownloadFile(source, "taken.bin", done.Add, failed.Add);
        downloads.DownloadFile(source, "blocked/data.bin", done.Add, failed.Add);
        FrameLoop.Run(2);

        Assert.Empty(done);
        // Both fail in request order, and the failure callback also passes only the file name.
        Assert.Equal(new[] { "taken.bin", "data.bin" }, failed);
        File.Delete(source);
    }

    [Fact]
    public void BatterySaveLowersTheHighPresetRaisesTheChangeAndIsKeptForTheNextRun()
    {
        List<QualityManager.QualityLevelSettings> published = new List<QualityManager.QualityLevelSettings>();
        EventManager.QualitySettingsAction onChanged = published.Add;
        EventManager.OnQualitySettingsChanged += onChanged;
        try
        {
            // Asking for High gives Medium game quality while battery save is off.
            QualityManager.SetQuality("High");
            Assert.Equal(QualityManager.QualityLevel.Medium, QualityManager.qualitySettings.gameQuality);

            // Battery save lowers game quality to Low and leaves particle quality at Medium. The
            // last published settings must equal the current ones.
            QualityManager.SetBatterySaveMode(true, true);
            Assert.Equal(QualityManager.QualityLevel.Low, QualityManager.qualitySettings.gameQuality);
            Assert.Equal(QualityManager.QualityLevel.Medium, QualityManager.qualitySettings.particleQuality);
            Assert.Equal(QualityManager.qualitySettings, published[published.Count - 1]);

            // Next run: Init reads both the preset and battery save back from the preferences.
            PlayerPrefs.Save();
            Application.SetPersistentDataPath(Application.persistentDataPath);
            // Clearing _init and _batterySaveMode makes Init run as on a fresh start, so both
            // values come from the saved preferences and not from memory.
            SetQualityManagerField("_init", false);
            SetQualityManagerField("_batterySaveMode", false);
            QualityManager.Init();
            Assert.True(QualityManager.batterySaveMode);
            Assert.Equal(QualityManager.QualityPreset.High, QualityManager.selectedQualityPreset);
            // The restored High preset with battery save on gives Low again, matching the value
            // before the restart.
            Assert.Equal(QualityManager.QualityLevel.Low, QualityManager.qualitySettings.gameQuality);
        }
        finally
        {
            EventManager.OnQualitySettingsChanged -= onChanged;
            // Back to the settings the other tests start from.
            QualityManager.SetBatterySaveMode(false, false);
            QualityManager.SetQuality("Low");
        }
    }

    [Fact]
    public void MusicPlayedWhileTheLastOneFadesOutKeepsPlayingAtItsVolume()
    {
        // Reset so this test's MusicManager is not shadowed by one left behind by another test.
        TestData.ResetSingleton(typeof(MusicManager));
        GameObject holder = new GameObject("Music");
        AudioSource source = holder.AddComponent<AudioSource>();
        // 0.8 is the volume the source must return to after the fade.
        source.volume = 0.8f;
        MusicManager music = holder.AddComponent<MusicManager>();
        AudioClip menu = new AudioClip(), game = new AudioClip();
        music.musics = new[] { new MusicManager.MusicItem { name = "menu", sound = menu }, new MusicManager.MusicItem { name = "game", sound = game } };

        music.Play("menu");
        // A one-second fade starts. Thirty frames later it is still running when the game track is
        // played.
        music.Stop(1f);
        FrameLoop.Run(30);
        music.Play("game");
        // The new track must not be stopped or left faded by the fade still pending from the menu
        // track.
        FrameLoop.Run(60);

        Assert.True(source.isPlaying);
        Assert.Same(game, source.clip);
        Assert.Equal(0.8f, source.volume);
    }

    [Fact]
    public void FpsCheckReportsToQualityManagerWhenTheGameLevelIsLeftAfterEnoughFrames()
    {
        // A level-1 game controller stays present while frames run, so the check counts them as
        // play.
        GameController game = GameScene.Build(1);
        // The home screen of a first run (no preset kept) on a phone of SDK level 23, which starts
        // on High and checks the FPS.
        PlayerPrefs.DeleteAll();
        AndroidJavaClass.SetStatic("android.os.Build$VERSION", "SDK_INT", 23);
        QualityManager.GameInittedToHomeScreen();
        // More than the 7200 frames of play the check needs, at 30 fps.
        FrameLoop.Run(7300, 1f / 30);
        Assert.Equal(QualityManager.QualityPreset.High, QualityManager.selectedQualityPreset);

        // Destroying the game controller leaves the level, and one step later the 30 fps result
        // has moved the preset to Low.
        UnityEngine.Object.Destroy(game.gameObject);
        FrameLoop.Step();
        Assert.Equal(QualityManager.QualityPreset.Low, QualityManager.selectedQualityPreset);
    }

    [Fact]
    public void HomeSettingsButtonsPressedAgainWhileUnfoldingFoldAwayAndUnfoldOnTheNextPress()
    {
        // buttons[0] is Main, and the others are the buttons it unfolds.
        HomeSettingsButton[] buttons = BuildHomeSettings().buttons;
        Button main = buttons[0].button;

        // The first press starts the unfolding. The second comes 20 frames later, before the
        // unfolding has finished.
        main.SendMessageUpwards("On_ButtonUp", main, SendMessageOptions.DontRequireReceiver);
        FrameLoop.Run(20);
        main.SendMessageUpwards("On_ButtonUp", main, SendMessageOptions.DontRequireReceiver);
        // After 120 frames every other button is hidden, so a press during unfolding folds them
        // away.
        FrameLoop.Run(120);
        for (int i = 1; i < buttons.Length; i++)
            Assert.False(buttons[i].gameObject.activeSelf);

        // A third press, with nothing in motion, unfolds them fully.
        main.SendMessageUpwards("On_ButtonUp", main, SendMessageOptions.DontRequireReceiver);
        FrameLoop.Run(120);
        for (int i = 1; i < buttons.Length; i++)
        {
            Assert.True(buttons[i].gameObject.activeSelf);
            // They lie in a column 0.9 apart below Main, so for example buttons[3] sits at y =
            // -2.7.
            Assert.Equal(-0.9f * i, buttons[i].transform.localPosition.y, 3);
        }
    }

    // The home screen's settings buttons, each linked to the controller as the scene links them.
    static HomeSettingsButtonController BuildHomeSettings()
    {
        GameObject scene = new GameObject("Home");
        // The scene stays inactive while the controller and its buttons are linked, and is
        // switched on once at the end.
        scene.SetActive(false);
        HomeSettingsButtonController controller = GameScene.Add<HomeSettingsButtonController>(scene, "Settings");
        // Set to an empty array rather than left null.
        controller.languageIcons = new HomeSettingsButtonController.SpriteItem[0];
        controller.buttons = Array.ConvertAll(new[] { "Main", "Music", "Sound", "Battery", "Language" }, name =>
        {
            HomeSettingsButton button = GameScene.Add<HomeSettingsButton>(controller.gameObject, name);
            button.buttonName = name;
            button.controller = controller;
            button.overlayIcon = new GameObject("Overlay");
            return GameScene.Link(button);
        });
        scene.SetActive(true);
        return controller;
    }

    // The phone the platform branches are written for, with a new profile and the game-over counts
    // after which the notification question (2) and the store review (3) are due.
    static UserData OnIPhone()
    {
        Application.SetPlatform(RuntimePlatform.IPhonePlayer);
        // The stored instance is cleared and the basic settings replaced before
        // DataManager.Instance is read again, so the returned user data comes with these
        // thresholds.
        TestData.SetDataManagerField("_instance", null);
        TestData.SetDataManagerField("_basicSettings", new BasicGameSettings(TestData.Xml(
            "<askForNotificationRegisterAfterGameCount>2</askForNotificationRegisterAfterGameCount>" +
            "<askForStoreReviewAfterGameCount>3</askForStoreReviewAfterGameCount>")));
        return DataManager.Instance.userData;
    }

    /// <summary>
    /// Writes a private static QualityManager field, which the battery save test uses to undo
    /// Init's once-only state.
    /// </summary>
    static void SetQualityManagerField(string name, object value)
    {
        typeof(QualityManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }
}
