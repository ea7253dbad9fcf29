using System;
using System.Collections.Generic;
using Cypher;
using UnityEngine;

// MissionObjectiveManual goes on behaviour which also has ControlAreaSpawn so it activates off those effects.
[Beebyte.Obfuscator.Skip]
public class MissionObjectiveManual : MonoBehaviour {

    /// <summary>
    /// Objective settings set up in the Inspector; only the executed flag changes at runtime.
    /// </summary>
    public int missionType;
    // Duration after which the missionObjective comes live
    public float activateAt;

    // A village would be one such activatearea,
    // if any living soldier in one of these areas, and this is a sandboxmission type, spawn
    public List<ControlAreaSpawn> activateAreas;

    // Objective Areas are tied to a mission type
    public List<ControlAreaSpawn> objectiveAreas;

    public List<MissionMaster.ChatterAtTime> timedChatter;

    // specific missions need a deadline
    public float deadlineAfterMinutes = 5f;

    // strike availabilities to add or remove when this AO is activated / deactivated ("unlock different weapons available")
    public List<StrikeAllowance> allowedStrikes;

    /// <summary>
    /// One strike type made available for a time window while this objective is active, with radio
    /// chatter when it is added and removed.
    /// </summary>
    [Serializable]
    [Beebyte.Obfuscator.Skip]
    public class StrikeAllowance {
        public SquadFeatures.StrikeAbility type;
        public int amount;
        public float timeToAdd;
        public float timeToRemove;
        public List<MissionMaster.ChatterAtTime> chatterOnAdd;
        public List<MissionMaster.ChatterAtTime> chatterOnRemove;
    }

    /// <summary>
    /// Once set, this flag is never cleared, so Execute has a lasting effect.
    /// </summary>
    private bool executed = false;
    public void Execute() {
        executed = true;
    }
    public bool IsExecuted() {
        return executed;
    }

}
