/*
 * Byte codes for room event caching. The obsolete members still hold 1 to 3, and taking them out
 * would renumber the rest; the slice codes start at 10.
 */
using System;

namespace ExitGames.Client.Photon.LoadBalancing
{
	public enum EventCaching : byte
	{
		DoNotCache,
		[Obsolete] MergeCache,
		[Obsolete] ReplaceCache,
		[Obsolete] RemoveCache,
		AddToRoomCache,
		AddToRoomCacheGlobal,
		RemoveFromRoomCache,
		RemoveFromRoomCacheForActorsLeft,
		SliceIncreaseIndex = 0xa,
		SliceSetIndex,
		SlicePurgeIndex,
		SlicePurgeUpToIndex
	}
}
