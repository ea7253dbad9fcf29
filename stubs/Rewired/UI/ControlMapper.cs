// Stands in for Rewired's ControlMapper settings screen: holds the chosen control mode; there are no maps to restore or show.
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public static int ControlModeId;

        public void OnRestoreAllDefaults() { }

        public void OnMapCategorySelected(int id, bool redraw) { }
    }
}
