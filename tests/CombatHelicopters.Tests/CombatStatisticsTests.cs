using CombatHelicopters.Common;
using Xunit;

public class CombatStatisticsTests : System.IDisposable
{
    /// <summary>
    /// The statistics are static, so each test wipes them on the way out as well as in.
    /// </summary>
    public void Dispose() => CombatStatistics.Wipe();

    /// <summary>
    /// Players 1 and 3 fly for TeamA, player 2 for TeamB.
    /// </summary>
    private static void ThreePlayersInTheAir()
    {
        CombatStatistics.Wipe();
        CombatStatistics.PlayerJoined(1, "a");
        CombatStatistics.PlayerJoined(2, "b");
        CombatStatistics.PlayerJoined(3, "c");
        CombatStatistics.PlayerSortie(1, "Mi-24", (int) EnhancedNationTeam.TeamA, "mi24");
        CombatStatistics.PlayerSortie(2, "AH-1", (int) EnhancedNationTeam.TeamB, "ah1");
        CombatStatistics.PlayerSortie(3, "Mi-8", (int) EnhancedNationTeam.TeamA, "mi8");
    }

    [Fact]
    public void MatchRecordsSortiesKillsAndCaptures()
    {
        ThreePlayersInTheAir();
        CombatStatistics.PlayerFrag(2, new KillerData {KillerID = 1});
        CombatStatistics.PlayerDead(2);
        CombatStatistics.PlayerCapture(1);
        CombatStatistics.PlayerSortie(1, "Mi-24", (int) EnhancedNationTeam.TeamA, "mi24");

        var a = CombatStatistics.GetRecord(1);
        // A second sortie of the same model counts twice in sortieAmount.
        Assert.Equal((1, 1, 2, 2), (a.Frag, a.Capture, a.Sortie, a.sortieAmount["mi24"]));
        // A dead player has no model, and TeamB is left with no one alive.
        Assert.Equal("", CombatStatistics.GetModel(2));
        Assert.Equal(2, CombatStatistics.TeamSize((int) EnhancedNationTeam.TeamA));
        Assert.Equal(0, CombatStatistics.TeamAlive((int) EnhancedNationTeam.TeamB));
    }

    [Fact]
    public void TeamKillsCostAFragUnlessShotFromTheGroundAndSuicidesCountNothing()
    {
        ThreePlayersInTheAir();
        CombatStatistics.PlayerFrag(3, new KillerData {KillerID = 1});
        Assert.Equal(-1, CombatStatistics.GetRecord(1).Frag);
        // Shot from the ground, a team kill costs nothing; a suicide, killer 0 and an unknown
        // killer change no frag.
        CombatStatistics.PlayerFrag(1, new KillerData {KillerID = 3, ShotFromGround = true});
        CombatStatistics.PlayerFrag(3, new KillerData {KillerID = 3});
        CombatStatistics.PlayerFrag(3, new KillerData {KillerID = 0});
        CombatStatistics.PlayerFrag(3, new KillerData {KillerID = 9});
        Assert.Equal(0, CombatStatistics.GetRecord(3).Frag);
        Assert.Equal(-1, CombatStatistics.GetRecord(1).Frag);
    }

    [Fact]
    public void PlayersWhoLeaveKeepTheirRecordAndARejoinStartsAfresh()
    {
        ThreePlayersInTheAir();
        CombatStatistics.PlayerFrag(2, new KillerData {KillerID = 3});
        CombatStatistics.PlayerJoined(3, "c2");
        Assert.Equal((1, "c2"), (CombatStatistics.GetRecord(3).Frag, CombatStatistics.GetName(3)));

        // Leaving drops the live record and the team, but FullRecords keeps the frags.
        CombatStatistics.PlayerLeave(3);
        Assert.Null(CombatStatistics.GetRecord(3));
        Assert.Equal(EnhancedNationTeam.Unknown, CombatStatistics.GetLastTeam(3));
        Assert.Equal(1, CombatStatistics.TeamSize((int) EnhancedNationTeam.TeamA));
        Assert.Equal(1, CombatStatistics.FullRecords[3].Frag);

        // Joining again restarts the full record under the same id, so the count stays 3.
        CombatStatistics.PlayerJoined(3, "c");
        Assert.Equal(0, CombatStatistics.FullRecords[3].Frag);
        Assert.Equal(3, CombatStatistics.FullRecords.Count);
    }
}
