// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest, WWW): nothing is sent; a web request ends at once with a connection error.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data => null;
        public string text => null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public string method { get; set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => error != null;
        public bool isHttpError => false;
        public long responseCode => 0;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            error = "Cannot connect to destination host";
            isDone = true;
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            op.Complete();
            return op;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine
{
    /// <summary>Reads a file:// address from disk; any other address ends at once with a connection error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string path;

        public WWW(string url)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(url).LocalPath;
                if (File.Exists(path)) bytes = File.ReadAllBytes(path);
                else if (!Directory.Exists(path)) error = "Couldn't open file " + path;
            }
            else error = "Cannot connect to destination host";
        }

        public string url { get; }
        public string error { get; }
        public bool isDone => true;
        public float progress => 1f;
        public byte[] bytes { get; } = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public AssetBundle assetBundle => path == null ? null : AssetBundle.LoadFromFile(path);

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                LoadImageIntoTexture(t);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(bytes);

        /// <summary>No audio decoder stands in: null.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) => null;
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}
