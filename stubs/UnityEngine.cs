// Stand-in for Unity: only the members the plug-in and the R2API replacement use.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object { }

    public class MonoBehaviour : Object { }

    public record struct Vector3(float x, float y, float z)
    {
        public override string ToString() => $"({x}, {y}, {z})";
    }

    /// <summary>Assets by path; the placeholder bundle is text, one asset path a line.</summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new();
            foreach (string path in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                Object asset = path.EndsWith(".prefab") ? new GameObject() : new Object();
                asset.name = Path.GetFileNameWithoutExtension(path);
                bundle.assets[path] = asset;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name) as T;
    }

    public static class Resources
    {
        /// <summary>The game's own resources hold nothing here; mods chain their providers in front.</summary>
        public static Func<string, Object> Loader = path => null;

        public static T Load<T>(string path) where T : Object => Loader(path) as T;
    }
}
