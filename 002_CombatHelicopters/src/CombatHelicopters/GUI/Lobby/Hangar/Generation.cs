namespace CombatHelicopters.GUI.Lobby.Hangar
{
    /// <summary>
    /// A squad's era. SquadSetupGUI casts the era numbers 1 to 4 straight to it, so the values are
    /// those numbers; Undefined (0) means no era is chosen yet.
    /// </summary>
    public enum Generation
    {
        Undefined = 0
    }
}
