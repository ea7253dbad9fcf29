// Stand-in for the Unity engine (TextAsset, AssetBundle, Resources): a bundle is a text file listing its assets (or a folder of them); a text asset is a file, a ScriptableObject or a prefab a JSON file, other engine assets blank placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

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
    /// field holding an engine object is written as the name of an asset in the same bundle (a component-typed field
    /// naming a prefab gets the prefab's component of that type). A GameObject asset (a prefab, named as the asset) is
    /// JSON of "components" (by type name, each JSON of its fields), "children" (by name, each of the same form) and, where
    /// they are not the defaults, the object's "tag", "layer" (by name) and "active" (false). In a
    /// prefab, such a field may also name an object of the same prefab by its path from the prefab's root: "." is the
    /// root, "./Body/Renderer" the object Renderer under Body; the field gets that object, or its component of the
    /// field's type. The fields filled are the public ones and the [SerializeField] ones (also of base classes); a value
    /// type that converts implicitly from a number or bool (the obscured types) is read from a plain number or bool. Any
    /// other engine asset (texture, material, sprite, audio clip, ...) loads as a blank placeholder of the asset's name;
    /// its file is not read and need not exist (a line "name=" will do). An asset loaded twice is the same object.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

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
        /// ScriptableObject of that type filled from the file's JSON, or a prefab (asked as a component type, the prefab's
        /// component of that type), or a blank placeholder of another engine asset type.
        /// </summary>
        private Object LoadAsset(string name, Type type)
        {
            var key = files.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                      ?? files.Keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)
                                                        || string.Equals(Path.GetFileNameWithoutExtension(k), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
            if (key == null) return null;
            if (loaded.TryGetValue(key, out var known) && known && type.IsInstanceOfType(known)) return known;
            if (known is GameObject loadedPrefab && loadedPrefab && typeof(Component).IsAssignableFrom(type)) return loadedPrefab.GetComponent(type);
            var assetName = Path.GetFileNameWithoutExtension(key);
            if (IsPlaceholder(type))
                return loaded[key] = Placeholder(assetName, type);
            if (!File.Exists(files[key])) return null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                return loaded[key] = new TextAsset(assetName, File.ReadAllBytes(files[key]));
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = LoadGameObject(key, assetName, JObject.Parse(File.ReadAllText(files[key])));
                return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
            }
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            asset.name = assetName;
            loaded[key] = asset;
            JsonConvert.PopulateObject(File.ReadAllText(files[key]), asset, Settings(null));
            EngineLoop.Call(asset, "Awake");
            EngineLoop.Call(asset, "OnEnable");
            return asset;
        }

        /// <summary>An engine asset type that is neither text, prefab, component nor ScriptableObject: textures, materials, sprites, clips, ...</summary>
        private static bool IsPlaceholder(Type type) =>
            typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && type.Assembly == typeof(Object).Assembly
            && !typeof(TextAsset).IsAssignableFrom(type) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)
            && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(AssetBundle);

        /// <summary>A blank asset of that type (a texture asked as Texture is a Texture2D, of 1 by 1 pixel).</summary>
        private static Object Placeholder(string name, Type type)
        {
            var asset = type.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        /// <summary>A prefab of that name with the components and children the JSON gives; the fields are filled once all objects exist.</summary>
        private GameObject LoadGameObject(string key, string name, JObject json)
        {
            var root = new GameObject(name);
            EngineLoop.MakePrefab(root);
            loaded[key] = root;
            var fields = new List<KeyValuePair<Component, JToken>>();
            AddComponentsAndChildren(root, json, fields);
            var serializer = JsonSerializer.Create(Settings(root));
            foreach (var f in fields) serializer.Populate(f.Value.CreateReader(), f.Key);
            return root;
        }

        private static void AddComponentsAndChildren(GameObject go, JObject json, List<KeyValuePair<Component, JToken>> fields)
        {
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (json["layer"] != null) go.layer = LayerMask.NameToLayer((string)json["layer"]);
            if (json["active"] != null) go.SetActive((bool)json["active"]);
            foreach (var c in (json["components"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var componentType = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Component).Assembly).Assemblies.SelectMany(a => a.GetTypes())
                    .First(t => typeof(Component).IsAssignableFrom(t) && (t.Name == c.Name || t.FullName == c.Name));
                fields.Add(new KeyValuePair<Component, JToken>(go.AddComponent(componentType), c.Value));
            }
            foreach (var child in (json["children"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var childObject = new GameObject(child.Name);
                childObject.transform.SetParent(go.transform, false);
                AddComponentsAndChildren(childObject, (JObject)child.Value, fields);
            }
        }

        private JsonSerializerSettings Settings(GameObject prefab) => new JsonSerializerSettings
        {
            ContractResolver = SerializedFields.Instance,
            Converters = { new AssetReference(this, prefab), new ImplicitValue() }
        };

        /// <summary>
        /// Reads a field holding an engine object from the name of an asset in the bundle, or in a prefab from the path of
        /// one of its objects ("." the root, "./A/B" below it): the object, or its component of the field's type.
        /// </summary>
        private sealed class AssetReference : JsonConverter
        {
            private readonly AssetBundle bundle;
            private readonly GameObject prefab;

            public AssetReference(AssetBundle bundle, GameObject prefab)
            {
                this.bundle = bundle;
                this.prefab = prefab;
            }

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (!(reader.Value is string name)) return null;
                if (name != "." && !name.StartsWith("./")) return bundle.LoadAsset(name, objectType);
                var t = prefab == null ? null : name == "." ? prefab.transform : prefab.transform.Find(name.Substring(2));
                if (t == null) return null;
                if (objectType.IsAssignableFrom(typeof(GameObject))) return t.gameObject;
                return typeof(Component).IsAssignableFrom(objectType) ? t.gameObject.GetComponent(objectType) : null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        /// <summary>
        /// The fields the engine serializes: besides the public members, the [SerializeField] ones, also those a base class
        /// declares privately. An engine object is read as an object even when it is enumerable (a Transform, an Animation).
        /// </summary>
        private sealed class SerializedFields : DefaultContractResolver
        {
            internal static readonly SerializedFields Instance = new SerializedFields();

            protected override JsonContract CreateContract(Type objectType) =>
                typeof(Object).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsDefined(typeof(SerializeField), false) && properties.All(p => p.PropertyName != f.Name))
                        {
                            var property = CreateProperty(f, memberSerialization);
                            property.Readable = property.Writable = true;
                            properties.Add(property);
                        }
                return properties;
            }
        }

        /// <summary>Reads a value type that converts implicitly from a bool or number (ObscuredInt, ObscuredFloat, ObscuredBool) from a plain JSON bool or number.</summary>
        private sealed class ImplicitValue : JsonConverter
        {
            private static readonly Type[] fromInteger = { typeof(int), typeof(long), typeof(float), typeof(double) };
            private static readonly Type[] fromFloat = { typeof(float), typeof(double) };
            private static readonly Type[] fromBool = { typeof(bool) };

            private static MethodInfo Operator(Type type, Type from) =>
                type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                    && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == from);

            public override bool CanConvert(Type objectType) =>
                objectType.IsValueType && !objectType.IsPrimitive && !objectType.IsEnum && fromInteger.Concat(fromBool).Any(t => Operator(objectType, t) != null);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var from = reader.TokenType == JsonToken.Integer ? fromInteger
                    : reader.TokenType == JsonToken.Float ? fromFloat
                    : reader.TokenType == JsonToken.Boolean ? fromBool : Type.EmptyTypes;
                foreach (var t in from)
                {
                    var op = Operator(objectType, t);
                    if (op != null) return op.Invoke(null, new[] { Convert.ChangeType(reader.Value, t, CultureInfo.InvariantCulture) });
                }
                throw new JsonSerializationException($"Error converting value {reader.Value} to type '{objectType}'.");
            }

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
