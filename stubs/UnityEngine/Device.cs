// Stand-in for the Unity engine's device and player types: Screen, QualitySettings,
// RuntimePlatform and AndroidJavaClass. Plain: they keep the values given and change no device.
// Screen is a fixed 1080x1920 portrait screen.
// AndroidJavaClass reaches no Java: a static field reads as the type's default, or as a test set it.
using System;
using System.Collections.Generic;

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
        static readonly Dictionary<string, object> s_Statics = new Dictionary<string, object>();
        readonly string m_ClassName;

        public AndroidJavaClass(string className)
        {
            m_ClassName = className;
        }

        // Test hook: what a class's static field answers, as a phone would; FrameLoop.Reset forgets it.
        public static void SetStatic(string className, string fieldName, object value)
        {
            s_Statics[className + "." + fieldName] = value;
        }

        internal static void Reset()
        {
            s_Statics.Clear();
        }

        public T GetStatic<T>(string fieldName)
        {
            object value;
            return s_Statics.TryGetValue(m_ClassName + "." + fieldName, out value) ? (T)value : default(T);
        }

        public void Dispose() { }
    }
}
