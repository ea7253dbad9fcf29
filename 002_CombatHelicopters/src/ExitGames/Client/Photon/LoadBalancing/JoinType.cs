/*
 * Ways to enter a room: create, join, join random, or join-or-create.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum JoinType
	{
		CreateRoom,
		JoinRoom,
		JoinRandomRoom,
		JoinOrCreateRoom
	}
}
