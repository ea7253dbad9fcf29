/*
 * Contract for a platform's achievements and statistics, built on IPlatformSubSystem.
 * LoadStatistics is an enumerator that the caller steps through, for example as a coroutine,
 * before reading values. Most getters return a bool and pass the value out through an out
 * parameter.
 */
using JetBrains.Annotations;
using System.Collections;

namespace CombatHelicopters.Enhanced.Platform
{
    public interface IPlatformAchievementsResolver : IPlatformSubSystem
    {
        IEnumerator LoadStatistics();
        bool IsAchievementAchieved([NotNull] in string achievementName, out bool achieved);
        [NotNull]
        string GetAchievementDisplayAttribute([NotNull] in string achievementName, in AchievementDisplayAttribute displayAttribute);
        bool UnlockAchievement([NotNull] in string achievementName);
        /// <summary>
        /// isInt chooses whether the value is read as an integer; the result still comes back as a
        /// float.
        /// </summary>
        bool GetStatistic([NotNull] in string statisticName, in bool isInt, out float value);
        bool SetStatistic([NotNull] in string statisticName, in int value);
        void SaveStatistics();
        void ResetStatistics(in bool achievementsAsWell);
    }
}
