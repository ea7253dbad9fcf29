// Stand-in for the Unity engine (UnityEngine.Networking.UnityWebRequest, WWW): nothing is sent; a web request ends at once with a connection error.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text => null;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest
    {
        private UnityWebRequest() { }

        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            error = "Cannot connect to destination host";
            var op = new UnityWebRequestAsyncOperation();
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine
{
    /// <summary>Reads a file:// address from disk; any other address ends at once with a connection error.</summary>
    public class WWW : CustomYieldInstruction
    {
        private readonly string path;

        public WWW(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(url).LocalPath;
                if (File.Exists(path)) bytes = File.ReadAllBytes(path);
                else if (!Directory.Exists(path)) error = "Couldn't open file " + path;
            }
            else error = "Cannot connect to destination host";
        }

        public string error { get; }
        public bool isDone => true;
        public float progress => 1f;
        private readonly byte[] bytes = new byte[0];
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
        public AssetBundle assetBundle => path == null ? null : AssetBundle.LoadFromFile(path);

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>No audio decoder stands in: null.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream) => null;
        public override bool keepWaiting => false;
    }
}
