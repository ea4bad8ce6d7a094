// Stand-in for UnityEngine.Resources and AssetBundle: an asset is what the host registered under that path or
// name (EngineLoop.RegisterResource), made once; otherwise a blank placeholder of the asked type (an empty prefab
// GameObject, a blank Sprite/Texture2D/..., a ScriptableObject via CreateInstance), or null where the asked type is
// not known well enough to make one (Resources.Load(path) without a type, typeof(Object), typeof(ScriptableObject)).
// Assets are not in any scene and never run; Instantiate makes live copies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static readonly Dictionary<string, Func<Object>> s_Resources = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> s_ResourceCache = new Dictionary<string, Object>();

        // fromBundle: an untyped asset-bundle load makes a prefab (GameObject) placeholder.
        internal static Object LoadAsset(string path, Type type, bool fromBundle)
        {
            if (path == null) return null;
            if (type == null) type = typeof(Object);
            Func<Object> factory;
            if (s_Resources.TryGetValue(path, out factory))
            {
                Object obj;
                if (!s_ResourceCache.TryGetValue(path, out obj) || obj == null)
                {
                    s_AssetMode++;
                    try { obj = factory(); }
                    catch (Exception e) { Debug.LogException(e); obj = null; }
                    finally { s_AssetMode--; }
                    s_ResourceCache[path] = obj;
                }
                if ((object)obj == null) return null;
                if (type.IsInstanceOfType(obj)) return obj;
                if (obj is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
                return null;
            }

            if (fromBundle && (type == typeof(Object))) type = typeof(GameObject);
            string key = "\u0001" + type.FullName + "\u0001" + path;
            Object cached;
            if (s_ResourceCache.TryGetValue(key, out cached) && cached != null) return cached;
            Object made = MakePlaceholder(path, type);
            if ((object)made != null) s_ResourceCache[key] = made;
            return made;
        }

        static Object MakePlaceholder(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(ScriptableObject) || type.IsAbstract || type.IsInterface) return null;
            string name = path;
            int slash = name.LastIndexOf('/');
            if (slash >= 0) name = name.Substring(slash + 1);
            s_AssetMode++;
            try
            {
                if (type == typeof(GameObject)) return new GameObject(name);
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var go = new GameObject(name);
                    return go.GetComponent(type) ?? go.AddComponent(type);
                }
                var asset = Serializer.Blank(type);
                if ((object)asset == null) return null;
                asset.name = name;
                if (asset is ScriptableObject && !Serializer.IsStandIn(type)) Serializer.FillAsset(asset);
                return asset;
            }
            finally { s_AssetMode--; }
        }
    }

    public sealed class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        /// <summary>
        /// An unregistered path gives a placeholder here (null only for types it cannot make),
        /// while Unity gives null for a missing asset.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) { return EngineLoop.LoadAsset(path, systemTypeInstance, false); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        /// <summary>
        /// This unloads nothing and is done on return, unlike Unity's.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        internal AssetBundle(string name)
        {
            this.name = name;
            s_Loaded.Add(this);
        }

        /// <summary>
        /// The name is looked up in the shared registry rather than in this bundle, so a missing
        /// name gives a placeholder where Unity gives null.
        /// </summary>
        public Object LoadAsset(string name, Type type) { return EngineLoop.LoadAsset(name, type, true); }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var req = new AssetBundleRequest();
            req.m_Asset = LoadAsset(name, type);
            req.Complete();
            return req;
        }

        /// <summary>
        /// The flag is ignored, so loaded objects survive even when it is true, unlike Unity, which
        /// destroys them then.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects);
        }
    }
}
