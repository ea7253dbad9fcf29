/*
 * When enabled, hides AimObject if the current weapon is a special-view armament that hides the
 * meters HUD except the compass. Otherwise it logs an error.
 */
using UnityEngine;

public class WeaponMarkHide : ModernBehaviour {
    [SerializeField]
    GameObject AimObject;

    void OnEnable()
    {
        var vsa = IngameHUD.Ref.plh.GetCurrentWeaponComponent() as ISpecialViewArmament;
        if (vsa != null)
        {
            AimObject.SetActiveWithTest(!vsa.HideMetersHUDExceptCompass);
        }
        else
        {
            Debug.LogError("Can't get current ISpecialViewArmament for WeaponMarkHide");
        }
    }
}
