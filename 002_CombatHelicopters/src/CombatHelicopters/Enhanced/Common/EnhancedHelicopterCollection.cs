/*
 * Asset holding an array of helicopter prefabs. Its constants give the asset's name and the name
 * of its bundle.
 */
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common
{
    [CreateAssetMenu(fileName = "newHelicopterCollection", menuName = "Heliborne/Helicopter Collection", order = -100)]
    public sealed class EnhancedHelicopterCollection : ScriptableObject
    {
        public const string AssetName = "HelicopterCollection";
        public const string BundleName = "content2";

        public GameObject[] Helicopters;
    }
}
