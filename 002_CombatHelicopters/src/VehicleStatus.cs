/// <summary>
/// The Vehicle.state code of a fortified vehicle.
/// </summary>
public static class VehicleStatus
{
	public const int Fortified = Vehicle.STATE_FORTIFY;
}
