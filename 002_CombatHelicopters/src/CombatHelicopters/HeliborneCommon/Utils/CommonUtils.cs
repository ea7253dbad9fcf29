namespace CombatHelicopters.HeliborneCommon.Utils
{
    /// <summary>
    /// Helpers shared by the loaders and components: the root that downloaded audio and helicopter
    /// files are fetched from, and wrapping an index into an array's range.
    /// </summary>
    public static class CommonUtils
    {
        public static string FileServer => Constants.DATA_SERVER_ROOT;

        /// <summary>
        /// Wraps the index into 0..length-1, so one past the end gives 0 and -1 gives length-1.
        /// </summary>
        public static int ToArrayIndex(this int index, int length)
        {
            return (index % length + length) % length;
        }
    }
}
