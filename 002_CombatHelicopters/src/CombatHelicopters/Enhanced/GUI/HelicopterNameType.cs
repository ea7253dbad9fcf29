namespace CombatHelicopters.Enhanced.GUI
{
    /// <summary>
    /// Which of a helicopter's names GameData.GetHelicopterName gives. The value goes in as its
    /// armament argument, where 0 selects the name without an armament variant.
    /// </summary>
    public static class HelicopterNameType
    {
        public const int Formal = 0;
    }
}
