/// <summary>
/// The later sandbox mission type codes of MissionMaster.SandboxMission, as an enum.
/// </summary>
public enum SandboxMissionTypes
{
	MISSION_EXFIL_UNDER_FIRE_TO_LZ = MissionMaster.SandboxMission.MISSION_EXFIL_UNDER_FIRE_TO_LZ,
	MISSION_PREVENT_NAVAL_LANDING = MissionMaster.SandboxMission.MISSION_PREVENT_NAVAL_LANDING,
	MISSION_SUPPORT_NAVAL_LANDING = MissionMaster.SandboxMission.MISSION_SUPPORT_NAVAL_LANDING,
	MISSION_ARTILLERY_HUNT = MissionMaster.SandboxMission.MISSION_ARTILLERY_HUNT,
	MISSION_STOP_TANK_ATTACK = MissionMaster.SandboxMission.MISSION_STOP_TANK_ATTACK
}
