// Stand-in for the Unity engine's Resources, ResourceRequest and TextAsset. Resources are read from a
// folder on disk: "Resources" beside the running program (AppDomain base directory). A path names a
// file there without its extension ("Data/Foo" finds Resources/Data/Foo.bytes, .txt, .png...). Image
// files (.png, .jpg, .jpeg) load as Texture2D or Sprite, other files as TextAsset; prefabs, sounds and
// other assets do not exist here, so asking for them (or for a missing file) gives null. The project
// ships no such folder. LoadAsync finishes at once.
using System;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
    }

    public class ResourceRequest : AsyncOperation
    {
        readonly Object m_Asset;

        internal ResourceRequest(Object asset)
        {
            m_Asset = asset;
            isDone = true;
        }

        public Object asset { get { return m_Asset; } }
    }

    public static class Resources
    {
        static string Root
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load(path, typeof(T)));
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest(Load(path, typeof(Object)));
        }

        static Object Load(string path, Type type)
        {
            string file = Find(path);
            if (file == null) return null;

            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool image = ext == ".png" || ext == ".jpg" || ext == ".jpeg";
            byte[] data = File.ReadAllBytes(file);
            Object asset = null;

            if (image && type.IsAssignableFrom(typeof(Texture2D)))
            {
                Texture2D texture = new Texture2D(0, 0);
                texture.LoadImage(data);
                asset = texture;
            }
            else if (image && type == typeof(Sprite))
            {
                Texture2D texture = new Texture2D(0, 0);
                texture.LoadImage(data);
                asset = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            }
            else if (!image && type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(data);
            }

            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        // The file at path under the root with any extension (editor .meta files aside), or null.
        static string Find(string path)
        {
            string full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (string.IsNullOrEmpty(name) || !Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir, name + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    return f;
            }
            return null;
        }
    }
}
