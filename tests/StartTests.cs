using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartingTheGameForAFrameCreatesTheProfile()
    {
        FrameLoop.Reset();
        string folder = TestData.NewPersistentFolder();
        TestData.ResetSingleton(typeof(MainController));
        TestData.ResetSingleton(typeof(DataManager));

        // The first scene's objects, as the host program makes them
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>().orthographicSize = 5f;
        new GameObject("Main Controller").AddComponent<MainController>();

        FrameLoop.Step();

        Assert.True(File.Exists(Path.Combine(folder, "UserData_" + UserData.guestPlayerName)));
    }
}
