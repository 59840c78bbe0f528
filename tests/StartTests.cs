/*
 * Resets the frame loop, the persistent folder and the main singletons, and supplies theme and
 * slash settings. It then builds the first scene and steps one frame. It checks that a guest user
 * data file was saved, analytics started, and HOTween's default update type changed.
 */
using System.IO;
using Analytics;
using Holoville.HOTween;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartingTheFirstSceneRunsMainControllerInitToItsEnd()
    {
        FrameLoop.Reset();
        string folder = TestData.NewPersistentFolder();
        TestData.ResetSingleton(typeof(MainController));
        TestData.ResetSingleton(typeof(DataManager));
        TestData.ResetSingleton(typeof(DownloadManager));
        // The theme and slash settings, as DataManager's load of the game settings would give them.
        GameScene.SetThemes();
        SlashManager.Instance.SetSettings(TestData.Xml("<slash id=\"slash_default\"><name>Default</name><trailParticle>Slashes/Trail</trailParticle></slash>"));
        // Setting Update first means the final assertion proves that start-up switched it.
        HOTween.defUpdateType = UpdateType.Update;

        Program.BuildFirstScene();
        FrameLoop.Step();

        Assert.True(File.Exists(Path.Combine(folder, "UserData_" + UserData.guestPlayerName)));
        Assert.True(AnalyticsService.isInitialized);
        Assert.Equal(UpdateType.TimeScaleIndependentUpdate, HOTween.defUpdateType);
    }
}
