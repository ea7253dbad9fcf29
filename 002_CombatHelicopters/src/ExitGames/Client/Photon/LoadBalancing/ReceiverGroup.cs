/*
 * Who receives an event: others, all, or the master client.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum ReceiverGroup : byte
	{
		Others,
		All,
		MasterClient
	}
}
