/// <summary>
/// Keys of the stat event tables CombatLog sends and receives: the event type, the id of the other
/// player the event concerns, and the event's extra data.
/// </summary>
public static class StatKeys
{
	public const int EventType = 0;
	public const int EventData2 = 1;
	public const int EventData = 2;
}
