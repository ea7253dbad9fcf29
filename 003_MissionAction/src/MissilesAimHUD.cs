/*
 * When enabled, activates the crosshair style chosen by the helicopter's current ATGM weapon, with
 * only one style object active at a time. If the weapon is not an ATGMController, it logs an error
 * and uses style 0; if the index is out of range, it logs an error and leaves the current style
 * on.
 */
using UnityEngine;

public class MissilesAimHUD : ModernBehaviour {
    [SerializeField]
    GameObject[] StyleObjects;

    GameObject CurrentlyEnabled;
	
	// Use this for initialization
	void Awake () {
        // Starts with every style hidden, so OnEnable only needs to switch off the previously
        // chosen one.
        foreach(var obj in StyleObjects)
        {
            obj.SetActiveWithTest(false);
        }
    }

    void OnEnable() {
        int currentIndex = 0;
        var atgm = IngameHUD.Ref.plh.GetCurrentWeaponComponent() as ATGMController;
        if (atgm != null)
        {
            currentIndex = atgm.HudStyleIndex;
        }
        else
        {
            Debug.LogError("Can't get current ATGMController for MissilesAimHUD");
        }

        if (0 <= currentIndex && currentIndex < StyleObjects.Length)
        {
            if(CurrentlyEnabled != null)
            {
                CurrentlyEnabled.SetActive(false);
            }
            CurrentlyEnabled = StyleObjects[currentIndex];
            CurrentlyEnabled.SetActive(true);
        }
        else
        {
            Debug.LogError("Wrong missile style index " + currentIndex);
        }
	}
}
