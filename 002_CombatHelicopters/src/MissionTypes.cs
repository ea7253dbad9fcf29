/// <summary>
/// The earlier sandbox mission type codes of MissionMaster.SandboxMission, as an enum.
/// </summary>
public enum MissionTypes
{
	/// <summary>
	/// Members equal the SandboxMission codes, so an int code round-trips through this enum. Codes
	/// not listed still cast but match no member.
	/// </summary>
	StopVehicleAttack = MissionMaster.SandboxMission.MISSION_STOP_SINGLE_ATTACK,
	SupportVehicleAttack = MissionMaster.SandboxMission.MISSION_SUPPORT_VEHICLE_ATTACK,
	StopConvoy = MissionMaster.SandboxMission.MISSION_STOP_CONVOY,
	DestroyVehicles = MissionMaster.SandboxMission.MISSION_DESTROY_VEHICLES,
	SearchAndDestroyInfantry = MissionMaster.SandboxMission.MISSION_SEARCH_AND_DESTROY_INFANTRY,
	EvacuateInfantry = MissionMaster.SandboxMission.MISSION_EVACUATE_INFANTRY,
	EscortHelo = MissionMaster.SandboxMission.MISSION_ESCORT_HELO,
	DestroyEquipment = MissionMaster.SandboxMission.MISSION_DESTROY_EQUIPMENT,
	EvacCasualties = MissionMaster.SandboxMission.MISSION_EVAC_CASUALTIES,
	ExfilUnderFire = MissionMaster.SandboxMission.MISSION_EXFIL_UNDER_FIRE
}
