/*
 * When enabled, shows the localized text for HitLocalDetector.LastKillReason, or nothing when that
 * reason is 0. It clears the text when disabled.
 */
using CombatHelicopters.HUD;
using UnityEngine;
using UnityEngine.UI;

public class KillReasonPanelScript : MonoBehaviour
{
	public Text reasonText;

	private void OnEnable()
	{
		if (HitLocalDetector.LastKillReason != 0)
			reasonText.text = Localization.Get("Armament.KillReason." + HitLocalDetector.LastKillReason, "");
		else
			reasonText.text = "";
	}

	private void OnDisable()
	{
		reasonText.text = "";
	}
}
