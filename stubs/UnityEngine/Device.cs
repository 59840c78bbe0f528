// Stand-in for the Unity engine's device and player types: Screen, QualitySettings,
// RuntimePlatform and AndroidJavaClass. Plain: they keep the values given and change no device.
// Screen is a fixed 1080x1920 portrait screen until Screen.SetResolution changes it.
// AndroidJavaClass reaches no Java: a static field reads as the value SetStatic gave it (for a
// test), else as the type's default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        static int _width = 1080;
        static int _height = 1920;

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            _width = width;
            _height = height;
        }
    }

    public static class QualitySettings
    {
        static int _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            _level = index;
        }

        public static int GetQualityLevel()
        {
            return _level;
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
        static readonly Dictionary<string, object> statics = new Dictionary<string, object>();

        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public T GetStatic<T>(string fieldName)
        {
            object value;
            return statics.TryGetValue(className + "." + fieldName, out value) ? (T)value : default(T);
        }

        public void SetStatic<T>(string fieldName, T val)
        {
            statics[className + "." + fieldName] = val;
        }

        public void Dispose() { }
    }
}
