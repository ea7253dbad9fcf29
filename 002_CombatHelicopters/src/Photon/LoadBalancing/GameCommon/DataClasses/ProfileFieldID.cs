namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    /// <summary>
    /// Keys of a pregame player profile table.
    /// </summary>
    public enum ProfileFieldID : short
    {
        SteamID = 0,
        Rank = 1,
        GamesPlayed = 2,
        GamesWon = 3,
        AwardId = 4,
        AwardNum = 5,
        Helmet = 6,
        Patch = 7,
        Name = 8,
        Helicopters = 9
    }
}
