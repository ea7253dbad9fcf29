/*
 * Fills the historic-mission briefing panel once, on Start. It builds every text from localization
 * keys that share a prefix made of the current campaign codename and mission number. It does
 * nothing when PlayerData.HistoricSettings is null.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.TabMenu
{
	public class HistoricBriefingHUD : MonoBehaviour
	{
		private void Start()
		{
			if (PlayerData.HistoricSettings == null)
			{
				return;
			}
			// Every lookup below adds a suffix to this prefix. For example, codename "Alpha" and
			// mission 3 give "Alpha.Scenario.Mission.3", then "Alpha.Scenario.Mission.3.Title",
			// and so on.
			string missionKey = PlayerData.HistoricSettings.campaign.codename + ".Scenario.Mission." + PlayerData.HistoricSettings.mission.num;
			this.titleText.text = Localization.Get(missionKey + ".Title", null);
			string briefing = Localization.Get(missionKey + ".Briefing", null);
			// The optional note goes below the briefing. The first AppendLine ends the briefing
			// line and the second leaves one blank line before the note.
			if (Localization.Exists(missionKey + ".Briefing.Note"))
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(briefing);
				stringBuilder.AppendLine();
				stringBuilder.AppendLine();
				stringBuilder.AppendLine(Localization.Get(missionKey + ".Briefing.Note", null));
				briefing = stringBuilder.ToString();
				Debug.Log("Briefing note exist for " + missionKey);
			}
			this.briefingText.text = briefing;
			this.mainObjectiveText.text = Localization.Get(missionKey + ".GameTask", null);
			// The timer shows whole minutes only, so 15 becomes "15:00".
			this.timerText.text = PlayerData.HistoricSettings.mission.timerMinutes + ":00";
			this.callsignText.text = Localization.Get(missionKey + ".Callsigns", null);
			StringBuilder criteriaBuilder = new StringBuilder();
			// There are up to three win criteria. The fallback "" lets a missing key be skipped,
			// and each criterion that is present is written on its own line.
			string winCriteria1 = Localization.GetWithFallbackText(missionKey + ".WinCriteria.1", "");
			string winCriteria2 = Localization.GetWithFallbackText(missionKey + ".WinCriteria.2", "");
			string winCriteria3 = Localization.GetWithFallbackText(missionKey + ".WinCriteria.3", "");
			if (winCriteria1 != "")
			{
				criteriaBuilder.AppendLine(winCriteria1);
			}
			if (winCriteria2 != "")
			{
				criteriaBuilder.AppendLine(winCriteria2);
			}
			if (winCriteria3 != "")
			{
				criteriaBuilder.AppendLine(winCriteria3);
			}
			this.criteriaText.text = criteriaBuilder.ToString();
		}

		public Text titleText;

		public Text briefingText;

		public Text mainObjectiveText;

		public Text timerText;

		public Text criteriaText;

		public Text callsignText;
	}
}
