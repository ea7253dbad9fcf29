namespace CombatHelicopters.HeliborneCommon.Utils
{
    /// <summary>
    /// Settings shared by the loaders: the root that downloaded audio and helicopter files are
    /// fetched from.
    /// </summary>
    public static class CommonUtils
    {
        public static string FileServer => Constants.DATA_SERVER_ROOT;
    }
}
