using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.TabMenu
{
	/// <summary>
	/// Fills the tab-menu briefing from localization keys built from the campaign codename and
	/// mission number; it does nothing when no historic mission is set.
	/// </summary>
	public class HistoricBriefingHUD : MonoBehaviour
	{
		private void Start()
		{
			if (PlayerData.HistoricSettings == null)
			{
				return;
			}
			string str = PlayerData.HistoricSettings.campaign.codename + ".Scenario.Mission." + PlayerData.HistoricSettings.mission.num;
			this.titleText.text = Localization.Get(str + ".Title", null);
			string text = Localization.Get(str + ".Briefing", null);
			// The optional note is appended after one blank line, so missions without a note keep
			// the plain briefing text.
			if (Localization.Exists(str + ".Briefing.Note"))
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(text);
				stringBuilder.AppendLine();
				stringBuilder.AppendLine();
				stringBuilder.AppendLine(Localization.Get(str + ".Briefing.Note", null));
				text = stringBuilder.ToString();
				Debug.Log("Briefing note exist for " + str);
			}
			this.briefingText.text = text;
			this.mainObjectiveText.text = Localization.Get(str + ".GameTask", null);
			// The timer is shown as whole minutes, for example 15 becomes "15:00".
			this.timerText.text = PlayerData.HistoricSettings.mission.timerMinutes + ":00";
			this.callsignText.text = Localization.Get(str + ".Callsigns", null);
			StringBuilder stringBuilder2 = new StringBuilder();
			// Up to three win criteria are shown one per line; missing keys fall back to empty
			// text and are skipped, so there are no blank lines.
			string withFallbackText = Localization.GetWithFallbackText(str + ".WinCriteria.1", "");
			string withFallbackText2 = Localization.GetWithFallbackText(str + ".WinCriteria.2", "");
			string withFallbackText3 = Localization.GetWithFallbackText(str + ".WinCriteria.3", "");
			if (withFallbackText != "")
			{
				stringBuilder2.AppendLine(withFallbackText);
			}
			if (withFallbackText2 != "")
			{
				stringBuilder2.AppendLine(withFallbackText2);
			}
			if (withFallbackText3 != "")
			{
				stringBuilder2.AppendLine(withFallbackText3);
			}
			this.criteriaText.text = stringBuilder2.ToString();
		}

		public Text titleText;

		public Text briefingText;

		public Text mainObjectiveText;

		public Text timerText;

		public Text criteriaText;

		public Text callsignText;
	}
}
