using System;
using UnityEngine.SceneManagement;
using CombatHelicopters.Photon;

/// <summary>
/// Only the room boss reports battle results, so each battle is sent once; everyone leaves the
/// battle.
/// </summary>
public class EndBattleAnalytics : Singleton<EndBattleAnalytics>
{
	public void OnBattleEnded()
	{
		if (PhotonLauncher.Instance.IsRoomBoss())
		{
			string name = SceneManager.GetActiveScene().name;
			bool flag = Battlefield.IsTimerExpired();
			TimeSpan timeSpan = Battlefield.BattleEndTime - DateTime.Now;
			// Elapsed seconds are the max duration minus the time still remaining before the end
			// time.
			int num = Convert.ToInt32((float)Battlefield.MaxRoundDuration - Convert.ToSingle(timeSpan.TotalSeconds));
			int num2 = Convert.ToInt32(Battlefield.GetTeam1Percent());
			int num3 = Convert.ToInt32(Battlefield.GetTeam2Percent());
			// Team 1 also wins ties.
			int winner = (num2 < num3) ? 2 : 1;
			HeliborneAnalitics.SendBattleResults(name, flag, num, winner, num2, num3);
		}
		Singleton<LeaveBattle>.Instance.ByBattleOver();
	}
}
