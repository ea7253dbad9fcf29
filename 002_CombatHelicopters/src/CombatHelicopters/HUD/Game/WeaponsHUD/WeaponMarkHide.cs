/*
 * When enabled, hides AimObject if the current weapon asks to hide the meters HUD except the
 * compass; weapons without ISpecialViewArmament only log an error.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
	public class WeaponMarkHide : ModernBehaviour
	{
		[SerializeField]
		private GameObject AimObject;

		private void OnEnable()
		{
			var wpn = IngameHUD.Ref.LocalHelicopter.GetCurrentWeaponComponent() as ISpecialViewArmament;
			if (wpn != null)
			{
				AimObject.SetActive(!wpn.HideMetersHUDExceptCompass);
			}
			else
			{
				Debug.LogError("Can't get current ISpecialViewArmament for WeaponMarkHide");
			}
		}
	}
}
