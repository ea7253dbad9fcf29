/*
 * Serializable entry that pairs a name with a Button and a UIFadeAnimation panel, so it can be set
 * in the Inspector.
 */
using JEM.Unity.UI.Animation;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.Common.UI
{
    [System.Serializable]
    public struct EnhancedUINavigationItem
    {
        public string Name;
        public Button Button;
        public UIFadeAnimation Panel;
    }
}
