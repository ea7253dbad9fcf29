namespace CombatHelicopters.Photon
{
    /// <summary>
    /// Network issue codes sent with PhotonStarter.AdjustForNetworkIssues; Default clears them.
    /// </summary>
    public static class NetworkHealth
    {
        public const int WrongAddressTable = 1;
        public const int SyncLost = 2;
        public const int TooSlow = 3;
        public const int UnrecognizedOperation = 4;
        public const int Default = 5;
    }
}
