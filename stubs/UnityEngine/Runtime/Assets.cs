// Stand-in for the Unity engine (TextAsset, AssetBundle, Resources): a bundle is a text file listing its assets (or a folder of them); a text asset is a file, a ScriptableObject or a prefab a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] bytes_;

        internal TextAsset(string name, byte[] bytes) { this.name = name; bytes_ = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(bytes_);
        public override string ToString() => text;
    }

    /// <summary>
    /// A bundle is the file at the path given (by the game, under Application.streamingAssetsPath) that lists its assets,
    /// one "assetName=relative/path" a line, the paths relative to the file's folder; or a folder, whose files are its assets
    /// by their path inside it. An asset ending in ".unity" is a scene. A ScriptableObject asset is JSON of its fields; a
    /// field holding an engine object is written as the name of an asset in the same bundle. A GameObject asset (a prefab,
    /// named as the asset) is JSON of "components" (by type name, each JSON of its fields) and "children" (by name, each of
    /// the same form).
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private AssetBundle(string path)
        {
            name = Path.GetFileName(path);
            if (Directory.Exists(path))
                foreach (var f in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                    files[Path.GetRelativePath(path, f).Replace('\\', '/')] = f;
            else
                foreach (var line in File.ReadAllLines(path).Where(l => l.Contains('=')))
                    files[line.Substring(0, line.IndexOf('=')).Trim()] =
                        Path.Combine(Path.GetDirectoryName(path), line.Substring(line.IndexOf('=') + 1).Trim());
        }

        /// <summary>True when the bundle holds scenes.</summary>
        public bool isStreamedSceneAssetBundle => GetAllScenePaths().Length > 0;

        /// <summary>The ".unity" assets, by their name in the bundle (for example "Assets/Scenes/Lobby.unity").</summary>
        public string[] GetAllScenePaths() => Names(true);

        /// <summary>The other assets, by their name in the bundle, in lower case.</summary>
        public string[] GetAllAssetNames() => Names(false).Select(n => n.ToLowerInvariant()).ToArray();

        private string[] Names(bool scenes) =>
            files.Keys.Where(k => k.EndsWith(".unity") == scenes).OrderBy(k => k, StringComparer.Ordinal).ToArray();

        internal static AssetBundle LoadFromFile(string path) => File.Exists(path) || Directory.Exists(path) ? new AssetBundle(path) : null;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.Complete();
            return request;
        }

        /// <summary>
        /// The asset of that name (or file name, with or without extension): a TextAsset of the file's bytes, or a
        /// ScriptableObject of that type filled from the file's JSON, or a prefab; null for any other type.
        /// </summary>
        private Object LoadAsset(string name, Type type)
        {
            var key = files.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                      ?? files.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)
                                                        || string.Equals(Path.GetFileNameWithoutExtension(k), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
            if (key == null || !File.Exists(files[key])) return null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(Path.GetFileNameWithoutExtension(key), File.ReadAllBytes(files[key]));
            if (type == typeof(GameObject))
                return LoadGameObject(Path.GetFileNameWithoutExtension(key), JObject.Parse(File.ReadAllText(files[key])), null);
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(key);
            var settings = new JsonSerializerSettings { Converters = { new AssetReference(this) } };
            JsonConvert.PopulateObject(File.ReadAllText(files[key]), asset, settings);
            EngineLoop.Call(asset, "Awake");
            EngineLoop.Call(asset, "OnEnable");
            return asset;
        }

        /// <summary>A GameObject of that name with the components and children the JSON gives.</summary>
        private GameObject LoadGameObject(string name, JObject json, Transform parent)
        {
            var go = new GameObject(name);
            if (parent == null) EngineLoop.MakePrefab(go);
            else go.transform.SetParent(parent, false);
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new AssetReference(this) } });
            foreach (var c in (json["components"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var componentType = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Component).Assembly).Assemblies.SelectMany(a => a.GetTypes())
                    .First(t => typeof(Component).IsAssignableFrom(t) && (t.Name == c.Name || t.FullName == c.Name));
                serializer.Populate(c.Value.CreateReader(), go.AddComponent(componentType));
            }
            foreach (var child in (json["children"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                LoadGameObject(child.Name, (JObject)child.Value, go.transform);
            return go;
        }

        /// <summary>Reads a field holding an engine object from the name of an asset in the bundle.</summary>
        private sealed class AssetReference : JsonConverter
        {
            private readonly AssetBundle bundle;

            public AssetReference(AssetBundle bundle) => this.bundle = bundle;

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
                reader.Value is string assetName ? bundle.LoadAsset(assetName, objectType) : null;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest { asset = LoadAsset(name, type) };
            request.Complete();
            return request;
        }

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
