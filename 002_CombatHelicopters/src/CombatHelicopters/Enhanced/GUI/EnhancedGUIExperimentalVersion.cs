/*
 * Shows the build string for the assigned build asset in a text label when enabled, using empty
 * text on null and adding a release suffix.
 */
using JEM.Unity.VersionManagement;
using TMPro;
using UnityEngine;

namespace CombatHelicopters.Enhanced.GUI
{
    public class EnhancedGUIExperimentalVersion : MonoBehaviour
    {
        public JEMBuildAsset buildAsset;
        public TextMeshProUGUI buildText;

        private void OnEnable()
        {
            buildText.text = JEMBuildInformation.GetFullString(buildAsset) ?? "";
            buildText.text += "/RELEASE";
        }
    }
}
