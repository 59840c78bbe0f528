// Stand-in for the Unity engine's WWW, AssetBundle and Caching. There is no network: WWW reads local
// files only, given as a plain path or a file:// URL, and any other URL ends with an error. The read
// is done when the WWW is made, so a coroutine that yields it goes on at once. LoadFromCacheOrDownload
// keeps what it read for the URL and version and answers the same URL and version from that cache.
// An AssetBundle holds nothing here (no assets exist to load from it).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object { }

    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly Dictionary<string, byte[]> s_Cache = new Dictionary<string, byte[]>();

        readonly byte[] m_Bytes;
        readonly string m_Error;

        public WWW(string url)
        {
            m_Error = Read(url, out m_Bytes);
        }

        WWW(byte[] bytes, string error)
        {
            m_Bytes = bytes;
            m_Error = error;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string key = version + "|" + url;
            byte[] cached;
            if (s_Cache.TryGetValue(key, out cached)) return new WWW(cached, null);
            WWW www = new WWW(url);
            if (www.m_Error == null) s_Cache[key] = www.m_Bytes;
            return www;
        }

        // The bytes of the file at url, or the error that stopped the read.
        static string Read(string url, out byte[] bytes)
        {
            bytes = new byte[0];
            string path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                path = Uri.UnescapeDataString(url.Substring("file://".Length));
            else if (url.Contains("://"))
                return "Cannot connect to destination host";
            try
            {
                bytes = File.ReadAllBytes(path);
                return null;
            }
            catch (Exception)
            {
                return "Couldn't open file " + path;
            }
        }

        public override bool keepWaiting { get { return false; } }

        // null when the read succeeded.
        public string error { get { return m_Error; } }

        public byte[] bytes { get { return m_Bytes; } }

        public AssetBundle assetBundle { get { return m_Error == null ? new AssetBundle() : null; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(m_Bytes);
        }

        public void Dispose() { }
    }
}
