/*
 * Holds inspector-configured data for a manually triggered objective, including its timing, its
 * areas, timed chatter and strike allowances. A one-way executed flag is set by Execute and read
 * by IsExecuted.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;

[Skip]
public class MissionObjectiveManual : MonoBehaviour {
    public float deadlineAfterMinutes = 5.0f;
    public int missionType;
    public float activateAt;
    public List<ControlAreaSpawn> activateAreas;
    public List<ControlAreaSpawn> objectiveAreas;
    public List<MissionMaster.ChatterAtTime> timedChatter;
    public List<StrikeAllowance> allowedStrikes;

    /// <summary>
    /// Starts false, and nothing here resets it after Execute.
    /// </summary>
    bool executed = false;
    
    public void Execute() {
        executed = true;
    }

    public bool IsExecuted() {
        return executed;
    }

    [Skip]
    [System.Serializable]
    public class StrikeAllowance {
        public SquadFeatures.StrikeAbility type;
        public int amount;
        public float timeToAdd;
        public float timeToRemove;
        public List<MissionMaster.ChatterAtTime> chatterOnAdd;
        public List<MissionMaster.ChatterAtTime> chatterOnRemove;
    }
}
