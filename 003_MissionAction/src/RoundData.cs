/*
 * Tracks the round score and decides when a round or battle ends. While enabled, Refresh runs
 * every RefreshRate seconds, counts how long each team has had no survivors and, only on the room
 * boss, awards rounds in best-of mode or ends skirmish battles. SetRounds applies a new score and,
 * after the opening round, clears the battlefield, local helicopter, camera and warriors before
 * showing the round info.
 */
using System;
using UnityEngine;

public class RoundData : MonoBehaviour
{
    /// <summary>
    /// Count of consecutive refreshes with no living team members, not seconds; it matches seconds
    /// only while RefreshRate is 1.
    /// </summary>
    private float Team1DeadTimer;
    private float Team2DeadTimer;
    
    [SerializeField]
    private float RefreshRate = 1f;
    
    private int Rounds1;
    private int Rounds2;
    
    public void SetRounds(int r1, int r2)
    {
        this.Rounds1 = r1;
        this.Rounds2 = r2;
        // Starting at -10 gives a grace period: a fully dead team needs 71 refreshes, not 61, to
        // pass the limit of 60.
        this.Team1DeadTimer = -10f;
        this.Team2DeadTimer = -10f;
        Battlefield.RoundStart();
        WeaponRegistry.Clear();
        // A score of 0 to 0 is the opening round, so nothing is cleared or shown.
        if(0 < Rounds1 + Rounds2)
        {
            // Each cleanup step has its own try so a failure in one still lets the others run.
            try
            {
                Battlefield.ClearBattlefield();
            }
            catch(Exception ex)
            {
                Debug.LogErrorFormat("RoundData.Reset - Battlefield - Exception:\n{0}", new object[] { ex });
            }
            try
            {
                PhotonLauncher ph = PhotonLauncher.Ref;
                if(ph.CurrentLocalHelicopter != null)
                    ph.CurrentLocalHelicopter.DeadByRoundEnd();
            }
            catch(Exception ex)
            {
                Debug.LogErrorFormat("RoundData.Reset - CurrentLocalHelicopter - Exception:\n{0}", new object[] { ex });
            }
            try
            {
                HelicopterLoader.Ref.RemoveCamera();
                HelicopterLoader.Ref.ClearWarriors();
            }
            catch(Exception ex)
            {
                Debug.LogErrorFormat("RoundData.Reset - HelicopterLoader - Exception:\n{0}", new object[] { ex });
            }
            Debug.Log("Calling show round info at " + Time.time);
            IngameHUD.Ref.ShowRoundInfo(r1, r2);
        }
    }
    
    private void Refresh()
    {
        float bestOfTreshold = 100f;
        PhotonLauncher ph = PhotonLauncher.Ref;
        int team1CountAlive = CombatStatistics.TeamAlive(1);
        int team2CountAlive = CombatStatistics.TeamAlive(2);
        if(team1CountAlive == 0)
            Team1DeadTimer++;
        else
            Team1DeadTimer = 0;
        if(team2CountAlive == 0)
            Team2DeadTimer++;
        else
            Team2DeadTimer = 0;
        if(ph.IsRoomBoss())
        {
            if(ph.IsBestOf())
            {
                bool nextround = false;
                // Checks run in order, so a dead team 1 settles the round before team 2's timer or
                // either team's percent is looked at.
                if(Team1DeadTimer > 60f)
                {
                    Rounds2++;
                    nextround = true;
                }
                else if(Team2DeadTimer > 60f)
                {
                    Rounds1++;
                    nextround = true;
                }
                else if(Battlefield.GetTeam1Percent() >= bestOfTreshold)
                {
                    Rounds1++;
                    nextround = true;
                }
                else if(Battlefield.GetTeam2Percent() >= bestOfTreshold)
                {
                    Rounds2++;
                    nextround = true;
                }
                if(nextround)
                {
                    ph.SendClearMap(Rounds1, Rounds2);
                    ph.ClearMap(Rounds1, Rounds2);
                    // The first team to 3 round wins ends the battle, and Refresh stops repeating.
                    if(Rounds1 >= 3 || Rounds2 >= 3)
                    {
                        ph.EndBattle(null);
                        ph.SendEndBattle();
                        this.CancelInvoke("Refresh");
                    }
                }
            }
            else if(ph.IsSkirmish())
            {
                if(Battlefield.GetTeam1Percent() >= bestOfTreshold ||
                   Battlefield.GetTeam2Percent() >= bestOfTreshold ||
                   Battlefield.IsTimerExpired())
                {
                    ph.EndBattle(null);
                    ph.SendEndBattle();
                    this.CancelInvoke("Refresh");
                }
            }
        }
    }
    
    private void OnEnable()
    {
        // Zero delay makes the first check run right away.
        InvokeRepeating("Refresh", 0f, RefreshRate);
    }
    
    void OnDisable()
    {
        CancelInvoke("Refresh");
    }
}
