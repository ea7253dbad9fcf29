/*
 * Byte matchmaking modes: FillRoom (0), SerialMatching, RandomMatching.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum MatchmakingMode : byte
	{
		FillRoom,
		SerialMatching,
		RandomMatching
	}
}
