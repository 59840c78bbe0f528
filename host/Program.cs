// The engine's part in starting the game, and no more: it makes the first scene's objects (the main
// camera, and the object holding MainController), runs frames through the engine stand-in's loop,
// presses Escape once, and quits. The game's own log goes to the console; the lines marked [host]
// say what the run left behind.
using System.IO;
using UnityEngine;

public static class Program
{
    private const float frameTime = 1f / 60;

    public static void Main(string[] args)
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 5f;

        GameObject main = new GameObject("Main Controller");
        main.AddComponent<MainController>();

        int backButtonEvents = 0;
        EventManager.OnPhysicalBackButtonPressed += () => backButtonEvents++;

        // Two seconds of game time, Escape held for one frame, then one more second.
        FrameLoop.Run(120, frameTime);
        Input.SetKey(KeyCode.Escape, true);
        FrameLoop.Step(frameTime);
        Input.SetKey(KeyCode.Escape, false);
        FrameLoop.Run(60, frameTime);

        FrameLoop.Quit();

        Debug.Log("[host] device: " + Device.orthoScreenWidth + " x " + Device.orthoScreenHeight + " units, content scale " + Device.contentScale);
        Debug.Log("[host] profile files in " + Application.persistentDataPath + ": " +
            string.Join(", ", Directory.GetFiles(Application.persistentDataPath)));
        Debug.Log("[host] back-button events raised: " + backButtonEvents);
        Debug.Log("[host] local notifications scheduled on quit: " + Prime31.EtceteraAndroid.scheduledNotifications.Count);
    }
}
