/*
 * Unity asset listing the text files LoadAllAsync reads: all base files first, then all mission
 * files.
 */
namespace CombatHelicopters {
    using UnityEngine;

    [CreateAssetMenu(fileName = "newLocalizationCollection", menuName = "Heliborne/Localization Collection", order = -100)]
    public sealed class LocalizationAsset : ScriptableObject
    {
        public TextAsset[] BaseFiles;
        [Space]
        public TextAsset[] MissionFiles;
    }
}
