namespace CombatHelicopters.Common
{
    /// <summary>
    /// The two highest sandbox difficulty levels, as PlayerData.SandboxSettings.Difficulty holds them.
    /// </summary>
    public static class EnhancedMissionDifficulty
    {
        public const int VeryDifficult = 3;
        public const int ExtremeDifficult = 4;
    }
}
