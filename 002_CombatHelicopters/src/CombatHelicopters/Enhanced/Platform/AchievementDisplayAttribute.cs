/*
 * Selects which achievement text to read: its name or its description.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public enum AchievementDisplayAttribute
    {
        Name,
        Description
    }
}
