/*
 * When a battle ends, only the room boss reports the map, whether time ran out, elapsed seconds
 * and both team percentages. Every client then leaves the battle.
 */
using System;
using UnityEngine.SceneManagement;
using CombatHelicopters.Photon;

public class EndBattleAnalytics : Singleton<EndBattleAnalytics>
{
	public void OnBattleEnded()
	{
		if (PhotonLauncher.Instance.IsRoomBoss())
		{
			string name = SceneManager.GetActiveScene().name;
			bool isTimerExpired = Battlefield.IsTimerExpired();
			TimeSpan timeSpan = Battlefield.BattleEndTime - DateTime.Now;
			// Elapsed time is MaxRoundDuration minus the seconds left, e.g. 900 − 300 = 600.
			int durationInSeconds = Convert.ToInt32(Battlefield.MaxRoundDuration - Convert.ToSingle(timeSpan.TotalSeconds));
			int team1Score = Convert.ToInt32(Battlefield.GetTeam1Percent());
			int team2Score = Convert.ToInt32(Battlefield.GetTeam2Percent());
			// Ties go to TEAM1.
			int winner = (team1Score < team2Score) ? NationTeam.TEAM2 : NationTeam.TEAM1;
			HeliborneAnalitics.SendBattleResults(name, isTimerExpired, durationInSeconds, winner, team1Score, team2Score);
		}
		Singleton<LeaveBattle>.Instance.ByBattleOver();
	}
}
