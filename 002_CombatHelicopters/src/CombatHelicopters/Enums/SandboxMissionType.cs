namespace CombatHelicopters.Enums
{
    /// <summary>
    /// Names for the sandbox mission type codes of MissionMaster.SandboxMission.
    /// </summary>
    public static class SandboxMissionType
    {
        /// <summary>
        /// Each value is the SandboxMission code itself. Changing a code there changes the constant
        /// here, and a MissionType compares equal to either.
        /// </summary>
        public const int EvacCasualties = MissionMaster.SandboxMission.MISSION_EVAC_CASUALTIES;
        public const int ExfilUnderFire = MissionMaster.SandboxMission.MISSION_EXFIL_UNDER_FIRE;
        public const int REINFORCE_TEMPORARY_LZ = MissionMaster.SandboxMission.MISSION_REINFORCE_TEMP_LZ;
        public const int EVACUATE_TEMPORARY_LZ = MissionMaster.SandboxMission.MISSION_EVACUATE_TEMP_LZ;
        public const int RESCUE_DOWNED_PILOTS = MissionMaster.SandboxMission.MISSION_RESCUE_PILOTS;
        public const int RESCUE_VC = MissionMaster.SandboxMission.MISSION_RESCUE_VEHICLE_CONVOY;
        public const int RESCUE_PATROL = MissionMaster.SandboxMission.MISSION_RESCUE_PATROL;
    }
}
