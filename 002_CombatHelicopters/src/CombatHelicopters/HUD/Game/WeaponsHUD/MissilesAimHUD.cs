/*
 * Shows one of several missile reticle styles, chosen from the current weapon's HUD style index
 * each time the object is enabled; all styles start hidden in Awake.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
    public class MissilesAimHUD : ModernBehaviour {

        [SerializeField]
        private GameObject[] StyleObjects;

        private GameObject CurrentlyEnabled;

        private void Awake()
        {
            foreach (var go in StyleObjects)
            {
                go.SetActive(false);
            }
        }


        private void OnEnable()
        {
            // Falls back to style 0, after logging an error, when the current weapon is not an
            // ATGMController.
            int styleIndex = 0;
            var missile = IngameHUD.Ref.LocalHelicopter.GetCurrentWeaponComponent() as ATGMController;
            
            if (missile != null)
            {
                styleIndex = missile.HudStyleIndex;
            }
            else
            {
                Debug.LogError("Can't get current ATGMController for MissilesAimHUD");
            }


            // An out-of-range index is only logged and leaves the previously enabled style
            // showing.
            if (0 <= styleIndex && styleIndex < StyleObjects.Length)
            {
                if (CurrentlyEnabled != null)
                {
                    CurrentlyEnabled.SetActive(false);
                }
                CurrentlyEnabled = StyleObjects[styleIndex];
                CurrentlyEnabled.SetActive(true);
            }
            else
            {
                Debug.LogError($"Wrong missile style index {styleIndex}");
            }
        }
    }
}
