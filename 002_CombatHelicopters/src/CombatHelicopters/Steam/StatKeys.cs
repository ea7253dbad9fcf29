namespace CombatHelicopters.Steam
{
    /// <summary>
    /// Keys of the stat event tables CombatLog sends and receives: the event type, then the id of
    /// the player it concerns, then the event's extra data.
    /// </summary>
    public static class StatKeys
    {
        public const int EventType = 0;
        public const int EventData = 2;
    }
}
