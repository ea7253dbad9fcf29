// Stand-in for JEM's build information (JEM.Unity.VersionManagement): an asset holding the build's version.
using UnityEngine;

namespace JEM.Unity.VersionManagement
{
    public class JEMBuildAsset : ScriptableObject
    {
        public string Version = "0.0.0";
        public int Build;
    }

    public static class JEMBuildInformation
    {
        /// <summary>The version and build number of the asset; null without an asset.</summary>
        public static string GetFullString(JEMBuildAsset asset) =>
            asset == null ? null : asset.Version + " (build " + asset.Build + ")";
    }
}
