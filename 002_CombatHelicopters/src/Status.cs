/// <summary>
/// Vehicle.state codes as a landing craft names them: waiting for a path, under way, stopping,
/// staying in port, and destroyed.
/// </summary>
public static class Status
{
	public const int WaitingForPath = Vehicle.STATE_WAIT;
	public const int EnRoute = Vehicle.STATE_PATH;
	public const int PreStop = Vehicle.STATE_PATH_HALT;
	public const int StayInPort = Vehicle.STATE_FORTIFY;
	public const int Death = Vehicle.STATE_DEAD;
}
