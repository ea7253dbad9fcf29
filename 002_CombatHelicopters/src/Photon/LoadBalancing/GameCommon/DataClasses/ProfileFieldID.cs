namespace Photon.LoadBalancing.GameCommon.DataClasses
{
    /// <summary>
    /// The PregameProfileField keys of a pregame player profile table, under the names
    /// PregameProfile reads them by.
    /// </summary>
    public enum ProfileFieldID : short
    {
        SteamID = PregameProfileField.STEAM_ID,
        Rank = PregameProfileField.RANK,
        GamesPlayed = PregameProfileField.PLAYED,
        GamesWon = PregameProfileField.WON,
        AwardId = PregameProfileField.AWARD_ID_ARRAY,
        AwardNum = PregameProfileField.AWARD_NUM_ARRAY,
        Helmet = PregameProfileField.HELMET_ID,
        Patch = PregameProfileField.PATCH_ID,
        Name = PregameProfileField.PLAYER_NAME,
        Helicopters = PregameProfileField.HELICOPTERS
    }
}
