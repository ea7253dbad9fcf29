/*
 * Shows the localized reason for the last kill while the panel is enabled and clears it when
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillReasonPanelScript : MonoBehaviour {
	public Text reasonText;

	void OnEnable (){
		if (HitDetector.LastKillReason != KillReason.Unknown) {
			// The key is built from the KillReason value's name.
			reasonText.text = Localization.Get("Armament.KillReason." + HitDetector.LastKillReason, string.Empty);
		}
		else {
			reasonText.text = string.Empty;
		}
	}

	void OnDisable (){
		reasonText.text = string.Empty;
	}
}
