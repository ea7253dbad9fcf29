/// <summary>
/// SandboxEventId values of the outpost and landing zone events; the event message decoder in
/// MissionMaster numbers them the same.
/// </summary>
public static class SandboxEntryType
{
	public const int AttackFromOutpost = 8;
	public const int PatrolFromOutpost = 9;
	public const int AmbushLandingZone = 10;
	public const int CoverLandingZone = 11;
}
