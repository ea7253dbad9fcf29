/*
 * Reports how the local player left a battle. OnBattleWasStarted records the start time, and each
 * By* method (or OnDestroy for the IsItOriginal instance) passes a fixed reason to OnBattleLeft.
 * OnBattleLeft sends only when a battle was started and the threshold time has passed, and it
 * clears the flag so each battle is reported at most once. An active-scene change also clears the
 * flag.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.SceneManagement;

using Debug = UnityEngine.Debug;
using Scene = UnityEngine.SceneManagement.Scene;

/// <summary>
/// Send info about leaving a battle.
/// </summary>
public class LeaveBattle : Singleton<LeaveBattle>
{
    private bool WasBattleStarted = false;
    /// <summary>
    /// In Time.realtimeSinceStartup seconds, so pauses and time scale do not shorten the measured
    /// duration.
    /// </summary>
    private float StartTime;

    [SerializeField]
    private float ThresholdTimeInMinutes = 15f;


    public void OnBattleWasStarted()
    {
        WasBattleStarted = true;
        StartTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Each of these four methods logs its name and forwards a fixed reason string that is sent as
    /// the "way" value.
    /// </summary>
    public void ByTeamkills()
    {
        Debug.Log("LeaveBattle.ByTeamkills");
        OnBattleLeft("teamkiller");
    }

    public void ByExitButton()
    {
        Debug.Log("LeaveBattle.ByExitButton");
        OnBattleLeft("exit_button");
    }

    public void ByDisconnect()
    {
        Debug.Log("LeaveBattle.ByDisconnect");
        OnBattleLeft("disconnect");
    }

    public void ByBattleOver()
    {
        Debug.Log("LeaveBattle.ByBattleOver");
        OnBattleLeft("battle_over");
    }

    private void Start()
    {
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// Leaving after a scene change therefore sends nothing until OnBattleWasStarted is called
    /// again.
    /// </summary>
    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        if (IsItOriginal)
        {
            WasBattleStarted = false;
        }
    }

    /// <summary>
    /// Reports an "on_destroy" leave before unsubscribing; it sends only if no earlier leave was
    /// reported for this battle.
    /// </summary>
    protected void OnDestroy()
    {
        if (IsItOriginal)
        {
            Debug.Log("LeaveBattle.OnDestroy");
            OnBattleLeft("on_destroy");
        }

        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }

    private void OnBattleLeft(string reason)
    {
        var duration = Time.realtimeSinceStartup - StartTime;
        // For example, 1000 seconds against the default threshold of 15 × 60 = 900 seconds counts
        // as reached.
        var thresholdReached = ThresholdTimeInMinutes * 60 < duration;
        Debug.Log("LeaveBattle.OnBattleLeft, WasBattleStarted=" + WasBattleStarted + ", thresholdReached=" + thresholdReached);
        if (WasBattleStarted && thresholdReached)
        {
            // Cleared first, so a later call such as OnDestroy after the exit button sends nothing
            // more.
            WasBattleStarted = false;

            var eventName = SceneManager.GetActiveScene().name;
            var myTeam = PlayerData.CurrentTeam;
            
            // Each team's percent value is divided by 100, so a value above 1 after scaling means
            // more than 100 percent.
            var myTeamPoints = (int)myTeam == NationTeam.TEAM1 ? Battlefield.GetTeam1Percent() : Battlefield.GetTeam2Percent();
            myTeamPoints /= 100;
            var otherTeamPoints = (int)myTeam == NationTeam.TEAM1 ? Battlefield.GetTeam2Percent() : Battlefield.GetTeam1Percent();
            otherTeamPoints /= 100;

            var myPlayers = 0;
            var otherPlayers = 0;
            // Records with team 0 are counted for neither side.
            foreach (var record in CombatStatistics.CombatRecords.Values)
            {
                if (myTeam == record.Team)
                {
                    ++myPlayers;
                }
                else if (0 != record.Team)
                {
                    ++otherPlayers;
                }
            }

            // A side above 1 wins; otherwise, once the timer has expired, the side with fewer
            // points loses and a tie goes to My; otherwise the winner stays None.
            Team winner = Team.None;
            if (1 < myTeamPoints)
            {
                winner = Team.My;
            }
            else if (1 < otherTeamPoints)
            {
                winner = Team.Enemy;
            }
            else if (Battlefield.IsTimerExpired())
            {
                winner = myTeamPoints < otherTeamPoints ? Team.Enemy : Team.My;
            }

            Team dominatorOnScores = Team.None;
            // A side dominates on scores only when its points are more than twice the other
            // side's; a ratio of exactly 2 does not count.
            if (2 < myTeamPoints / otherTeamPoints)
            {
                dominatorOnScores = Team.My;
            }
            else if (2 < otherTeamPoints / myTeamPoints)
            {
                dominatorOnScores = Team.Enemy;
            }

            Team dominatorOnPlayers = Team.None;
            // Needs a lead of at least three players; for example 8 against 5 gives My, and 7
            // against 5 gives None.
            if (2 < myPlayers - otherPlayers)
            {
                dominatorOnPlayers = Team.My;
            }
            else if (2 < otherPlayers - myPlayers)
            {
                dominatorOnPlayers = Team.Enemy;
            }

            // The enum names None, My and Enemy are what is sent.
            HeliborneAnalitics.SendLeaveBattle(eventName, reason, winner.ToString(), dominatorOnScores.ToString(), dominatorOnPlayers.ToString());
        }
    }

    private enum Team
    {
        None = 0,
        My = 1,
        Enemy = 2,
    }
}
