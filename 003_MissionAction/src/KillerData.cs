public class KillerData // All the info about the killer of host.
{
	public int KillerID;
	
	public bool KilledByCollision {
		get {
			// An ID of -2 marks a death by collision, not by any player.
			return KillerID == -2;
		}
	}
	
	public bool KilledByGroundForces {
		get {
			// IDs -1 and 0, or any shot flagged as from the ground, count as a ground-forces kill.
			return KillerID == -1 || KillerID == 0 || ShotFromGround;
		}
	}
	
	public bool ShotFromGround;
	public bool VictimIsDev;
	public bool DoorGunner;
}
