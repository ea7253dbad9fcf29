/*
 * Kill record: KillerID -2 counts as collision; -1, 0 or ShotFromGround count as ground forces.
 */
using CombatHelicopters.Common;

public class KillerData
{
	public int KillerID;
	public bool ShotFromGround;

	public bool VictimIsDev;

	public bool DoorGunner;

	public bool KilledByCollision => KillerID == -2;

	public bool KilledByGroundForces => KillerID == -1 || KillerID == 0 || ShotFromGround;
}
