/// <summary>
/// Names for Vehicle.state, the Vehicle.STATE_ codes: waiting, moving along the path, halted on
/// it, fortifying, and dead (when the crew gets out).
/// </summary>
public static class VehicleState
{
	public const int Idle = Vehicle.STATE_WAIT;
	public const int Alert = Vehicle.STATE_PATH;
	public const int Move = Vehicle.STATE_PATH;
	public const int MovingAlongThePath = Vehicle.STATE_PATH;
	public const int Go = Vehicle.STATE_PATH_HALT;
	public const int Stop = Vehicle.STATE_PATH_HALT;
	public const int Fortify = Vehicle.STATE_FORTIFY;
	public const int Dead = Vehicle.STATE_DEAD;
	public const int GetOut = Vehicle.STATE_DEAD;
}
