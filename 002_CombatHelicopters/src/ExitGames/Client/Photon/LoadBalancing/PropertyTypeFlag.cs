/*
 * Flags enum in which GameAndActor (3) is Game (1) OR Actor (2).
 */
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
	[Flags]
	public enum PropertyTypeFlag : byte
	{
		None = 0,
		Game = 1,
		Actor = 2,
		GameAndActor = 3
	}
}
