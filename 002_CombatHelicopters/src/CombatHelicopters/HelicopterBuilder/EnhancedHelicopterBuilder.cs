using UnityEngine;

// ReSharper disable once CheckNamespace

namespace CombatHelicopters.HelicopterBuilder
{
    // ReSharper disable once InconsistentNaming
    public sealed class EnhancedHelicopterBuilder : MonoBehaviour
    {
    }
}
