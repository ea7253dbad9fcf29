// Stand-in for the Unity engine (TextAsset, AssetBundle, Resources): an asset bundle is a folder; a text asset is a file in it; there are no other assets.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] bytes_;

        public TextAsset() : this("") { }
        public TextAsset(string text) { bytes_ = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(string name, byte[] bytes) { this.name = name; bytes_ = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(bytes_);
        public byte[] bytes => bytes_;
        public override string ToString() => text;
    }

    /// <summary>A bundle is the folder at the path given (by the game, under Application.streamingAssetsPath).</summary>
    public sealed class AssetBundle : Object
    {
        private readonly string folder;

        private AssetBundle(string folder)
        {
            this.folder = folder;
            name = Path.GetFileName(folder);
        }

        /// <summary>True when the folder holds scenes: files ending in ".unity".</summary>
        public bool isStreamedSceneAssetBundle => GetAllScenePaths().Length > 0;

        /// <summary>The ".unity" files in the folder, by their path inside it (for example "Assets/Scenes/Lobby.unity").</summary>
        public string[] GetAllScenePaths() =>
            Directory.EnumerateFiles(folder, "*.unity", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        internal static AssetBundle LoadFromFile(string path) => Directory.Exists(path) ? new AssetBundle(path) : null;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.Complete();
            return request;
        }

        /// <summary>The other files in the folder, by their path inside it, in lower case.</summary>
        public string[] GetAllAssetNames() =>
            Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".unity"))
                .Select(f => Path.GetRelativePath(folder, f).Replace('\\', '/').ToLowerInvariant()).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>A TextAsset read from the file of that name (with or without its extension) in the folder; null for any other asset.</summary>
        private Object LoadAsset(string name, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            var file = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).FirstOrDefault(f =>
                string.Equals(Path.GetFileName(f), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase)
                || string.Equals(Path.GetFileNameWithoutExtension(f), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
            return file == null ? null : new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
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
