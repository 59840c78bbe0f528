// Stand-in for the Unity engine's device and player types: Screen, QualitySettings,
// RuntimePlatform and AndroidJavaClass. Plain: they keep the values given and change no device.
// Screen is a fixed 1080x1920 portrait screen.
// AndroidJavaClass reaches no Java: a static field reads as the type's default.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class QualitySettings
    {
        static int _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            _level = index;
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public class AndroidJavaClass : IDisposable
    {
        public AndroidJavaClass(string className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return default(T);
        }

        public void Dispose() { }
    }
}
