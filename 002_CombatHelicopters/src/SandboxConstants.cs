/// <summary>
/// Sandbox mission type codes of MissionMaster.SandboxMission under their short names.
/// </summary>
public static class SandboxConstants
{
	/// <summary>
	/// These are the same numbers as the SandboxMission codes, so each can be compared directly
	/// with a mission's MissionType.
	/// </summary>
	public const int MISSION_RECON_LZ_AND_DEFENSE = MissionMaster.SandboxMission.MISSION_RECON_LZ_AND_DEFENSES;
	public const int MISSION_CAPTURE_LZ_UNDER_FIRE = MissionMaster.SandboxMission.MISSION_CAPTURE_UNDER_FIRE;
	public const int MISSION_DESTROY_INFANTRY_BUILDUP = MissionMaster.SandboxMission.MISSION_DESTROY_INFANTRY_BUILDUP;
	public const int MISSION_DESTROY_VEHICLE_BUILDUP = MissionMaster.SandboxMission.MISSION_DESTROY_VEHICLE_BUILDUP;
	public const int MISSION_ESTABLISH_TEMPORARY_LZ = MissionMaster.SandboxMission.MISSION_ESTABLISH_TEMP_LZ;
	public const int MISSION_RECON_VEHICLE_OUTPOST = MissionMaster.SandboxMission.MISSION_RECON_VEHICLE_OUTPOST;
}
