/*
 * Checks round and battle end conditions on a timer while the component is enabled. Every client
 * counts how long each team has had no living members, but only the room boss decides outcomes. In
 * best-of matches, a team wins a round when the other team has stayed wiped out for more than 60
 * Refresh calls or its own percent reaches 100, and three round wins end the battle. In
 * skirmishes, any full percent or an expired timer ends the battle. SetRounds applies a score and
 * resets the per-round state.
 */
using System;
using CombatHelicopters.Common;
using CombatHelicopters.HUD.Game;
using JEM.Unity.Common;
using UnityEngine;

namespace CombatHelicopters.Photon
{
    public class RoundData : MonoBehaviour
    {
        /// <summary>
        /// Seconds between Refresh calls. It is read in OnEnable, so a change takes effect on the
        /// next enable.
        /// </summary>
        [SerializeField] private float RefreshRate = 1f;

        /// <summary>
        /// These count consecutive Refresh calls with no living team member, adding 1 per call
        /// whatever RefreshRate is, and drop back to 0 as soon as anyone is alive.
        /// </summary>
        float _team1DeadTimer = 0f;
        float _team2DeadTimer = 0f;

        int _rounds1 = 0;
        int _rounds2 = 0;

        void OnEnable()
        {
            // Starts immediately and repeats every RefreshRate seconds until the component is
            // disabled or a battle ends.
            InvokeRepeating("Refresh", 0f, RefreshRate);
        }

        void OnDisable()
        {
            CancelInvoke("Refresh");
        }

        void Refresh()
        {
            var photon = PhotonLauncher.Instance;
            if (photon == null) return;

            var team1Alive = CombatStatistics.TeamAlive((int) EnhancedNationTeam.TeamA);
            var team2Alive = CombatStatistics.TeamAlive((int) EnhancedNationTeam.TeamB);

            if (team1Alive == 0)
                _team1DeadTimer = _team1DeadTimer + 1f;
            else
                _team1DeadTimer = 0f;

            if (team2Alive == 0)
                _team2DeadTimer = _team2DeadTimer + 1f;
            else
                _team2DeadTimer = 0f;

            // Clients that are not the boss keep their timers updated but never score rounds or
            // end battles.
            if (!photon.IsRoomBoss())
                return;

            if (photon.IsBestOf())
            {
                var roundEnd = false;

                // The checks run in order, and at most one team scores per call. A timer must
                // exceed 60, which takes 61 empty calls from 0 or 71 from the -10 set by
                // SetRounds.
                if (60f < _team1DeadTimer)
                {
                    _rounds2++;
                    roundEnd = true;
                }
                else
                {
                    if (60f < _team2DeadTimer)
                    {
                        _rounds1++;
                        roundEnd = true;
                    }
                    else
                    {
                        if (Battlefield.GetTeam1Percent() >= 100f)
                        {
                            _rounds1++;
                            roundEnd = true;
                        }
                        else
                        {
                            if (Battlefield.GetTeam2Percent() >= 100f)
                            {
                                _rounds2++;
                                roundEnd = true;
                            }
                        }
                    }
                }

                if (roundEnd)
                {
                    // The send and the local ClearMap both receive the updated score.
                    photon.SendClearMap(_rounds1, _rounds2);
                    photon.ClearMap(_rounds1, _rounds2);

                    // The first team to three round wins ends the battle, for example at 3-1.
                    // Refreshing then stops, so nothing more is scored.
                    if (_rounds1 >= 3 || _rounds2 >= 3)
                    {
                        photon.EndBattle(null);
                        photon.SendEndBattle();

                        CancelInvoke("Refresh");
                    }
                }
            }
            else
            {
                if (photon.IsSkirmish())
                {
                    // A skirmish ends on the first Refresh where either team is at 100 percent or
                    // the battlefield timer has run out.
                    if (Battlefield.GetTeam1Percent() >= 100f || Battlefield.GetTeam2Percent() >= 100f ||
                        Battlefield.IsTimerExpired())
                    {
                        photon.EndBattle(null);
                        photon.SendEndBattle();

                        CancelInvoke("Refresh");
                    }
                }
            }
        }

        public void SetRounds(int r1, int r2)
        {
            _rounds1 = r1;
            _rounds2 = r2;
            // The negative start gives each team 10 extra calls before a wipe-out can score, until
            // any living member resets the timer to 0.
            _team1DeadTimer = -10f;
            _team2DeadTimer = -10f;

            Battlefield.RoundStart();
            WeaponRegistry.Clear();

            // At 0-0 only the counters and registries reset. Later rounds also clear the
            // battlefield, end the local helicopter, remove the camera and warriors, and show the
            // score.
            if (_rounds1 + _rounds2 > 0)
            {
                // Each cleanup step is wrapped on its own, so a failing step logs an error and the
                // remaining steps still run.
                try
                {
                    Battlefield.ClearBattlefield();
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("RoundData.Reset - Battlefield - Exception:\n{0}", ex);
                }

                try
                {
                    var launcher = PhotonLauncher.Instance;

                    if (launcher.CurrentLocalHelicopter != null)
                    {
                        launcher.CurrentLocalHelicopter.DeadByRoundEnd();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("RoundData.Reset - CurrentLocalHelicopter - Exception:\n{0}", ex);
                }

                try
                {
                    HelicopterLoader.Instance.RemoveCamera();
                    HelicopterLoader.Instance.ClearWarriors();
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("RoundData.Reset - HelicopterLoader - Exception:\n{0}", ex);
                }

                Debug.Log("Calling show round info at " + Time.time);
                IngameHUD.Ref.ShowRoundInfo(r1, r2);
            }
        }
    }
}
