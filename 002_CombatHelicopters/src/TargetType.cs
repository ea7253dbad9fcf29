/// <summary>
/// Names for the target codes GetTargetType returns (PossibleTarget.TARGET_*): a player's
/// helicopter is the air target, and the scripted aircraft count as missiles.
/// </summary>
public enum TargetType
{
	AirTarget = PossibleTarget.TARGET_HELICOPTER,
	Player = PossibleTarget.TARGET_HELICOPTER,
	Missile = PossibleTarget.TARGET_UFO_HELICOPTER
}
