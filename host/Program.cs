// The engine's part in starting the game, and no more: it makes the first scene's objects (the main
// camera, and the object holding MainController and the persistent managers), runs frames through the
// engine stand-in's loop, presses Escape once, and quits. The game's own log goes to the console; the lines marked [host]
// say what the run left behind.
using System.IO;
using UnityEngine;

public static class Program
{
    private const float frameTime = 1f / 60;

    public static void Main(string[] args)
    {
        BuildFirstScene();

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

    // The first scene: the main camera, and the object that MainController keeps alive, holding the
    // managers the game reaches through their Instance. DownloadManager wakes before MainController,
    // whose Init loads through it; the sound and music players have their own AudioSource and no
    // clips (there is no art here).
    public static void BuildFirstScene()
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 5f;

        GameObject main = new GameObject("Main Controller");
        main.AddComponent<DownloadManager>();
        main.AddComponent<IAPManager>();
        main.AddComponent<SocialPlatformManager>();
        main.AddComponent<MainController>();
        AddChild<AudioSource>(main, "Sounds").gameObject.AddComponent<SoundManager>().sounds = new SoundManager.SoundItem[0];
        AddChild<AudioSource>(main, "Music").gameObject.AddComponent<MusicManager>().musics = new MusicManager.MusicItem[0];
    }

    private static T AddChild<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }
}
