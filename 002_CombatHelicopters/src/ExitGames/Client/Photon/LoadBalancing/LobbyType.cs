/*
 * Byte lobby kinds; no member takes 1, and SqlLobby is 2.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum LobbyType : byte
	{
		Default,
		SqlLobby = 2,
		AsyncRandomLobby = 3
	}
}
