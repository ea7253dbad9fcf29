using CombatHelicopters.Common;

/// <summary>
/// Team numbers as ints: no team, team A and team B of EnhancedNationTeam.
/// </summary>
public static class NationTeam
{
	public const int TEAM0 = (int)EnhancedNationTeam.Unknown;
	public const int TEAM1 = (int)EnhancedNationTeam.TeamA;
	public const int TEAM2 = (int)EnhancedNationTeam.TeamB;
}
