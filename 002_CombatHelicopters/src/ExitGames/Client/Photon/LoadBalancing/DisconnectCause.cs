/*
 * Reasons a Photon client disconnected; None is 0, the value an unset field gets.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum DisconnectCause
	{
		None,
		DisconnectByServerUserLimit,
		ExceptionOnConnect,
		DisconnectByServer,
		TimeoutDisconnect,
		Exception,
		InvalidAuthentication,
		MaxCcuReached,
		InvalidRegion,
		OperationNotAllowedInCurrentState,
		CustomAuthenticationFailed
	}
}
