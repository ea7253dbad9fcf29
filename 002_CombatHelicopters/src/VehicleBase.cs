/// <summary>
/// Vehicle.state codes as a boat names them: before departure, afloat, and the three ends that
/// no longer move it.
/// </summary>
public static class VehicleBase
{
	public const int StateIntro = Vehicle.STATE_WAIT;
	public const int StateAlive = Vehicle.STATE_PATH;
	public const int StateSinking = Vehicle.STATE_PATH_HALT;
	public const int StateSunk = Vehicle.STATE_FORTIFY;
	public const int StateDead = Vehicle.STATE_DEAD;
}
