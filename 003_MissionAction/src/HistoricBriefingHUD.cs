using UnityEngine;
using UnityEngine.UI;
using System.Text;

/// <summary>
/// Read briefing info and set it into text panels
/// </summary>
public class HistoricBriefingHUD : MonoBehaviour
{
    /// <summary>
    /// Mission title, taken from the mission localization
    /// </summary>
	public Text titleText;

    /// <summary>
    /// Mission briefing with optional note, taken from the mission localization
    /// </summary>
    public Text briefingText;

	/// <summary>
	/// Main objective text, taken from the mission localization
	/// </summary>
	public Text mainObjectiveText;

	/// <summary>
	/// Timer count, from the mission's timer minutes
	/// </summary>
	public Text timerText;

	/// <summary>
	/// Victory conditions, taken from the mission localization
	/// </summary>
	public Text criteriaText;

    /// <summary>
    /// Text required mission callsigns, taken from the Mission Localization.
    /// </summary>
    public Text callsignText;

    void Start()
	{
		if (PlayerData.HistoricSettings != null)
		{
			// Every mission key shares the prefix "campaign codename.Scenario.Mission.mission
			// number".
			var locPath = string.Empty + PlayerData.HistoricSettings.campaign.codename + ".Scenario.Mission." + PlayerData.HistoricSettings.mission.num;

			titleText.text = Localization.Get(locPath + ".Title");
		    var briefing = Localization.Get(locPath + ".Briefing");
		    // The optional note comes after a blank line beneath the briefing.
		    if (Localization.Exists(locPath + ".Briefing.Note"))
		    {
		        StringBuilder builder = new StringBuilder();
		        builder.Append(briefing);
		        builder.AppendLine();
		        builder.AppendLine();
		        builder.AppendLine(Localization.Get(locPath + ".Briefing.Note"));
                briefing = builder.ToString();

                Debug.Log("Briefing note exist for " + locPath);
		    }
			briefingText.text = briefing;
			mainObjectiveText.text = Localization.Get(locPath + ".GameTask");
			// Only whole minutes are configured, so seconds are always shown as 00.
			timerText.text = PlayerData.HistoricSettings.mission.timerMinutes + ":00";

            callsignText.text = Localization.Get(locPath + ".Callsigns");

		    StringBuilder criteriaSb = new StringBuilder();
            // Up to three win criteria, one per line; missing or empty entries are skipped.
            string win1 = Localization.GetWithFallbackText(locPath + ".WinCriteria.1", string.Empty);
		    string win2 = Localization.GetWithFallbackText(locPath + ".WinCriteria.2", string.Empty);
		    string win3 = Localization.GetWithFallbackText(locPath + ".WinCriteria.3", string.Empty);
		    if (win1 != string.Empty)
		    {
                criteriaSb.AppendLine(win1);
		    }
		    if (win2 != string.Empty)
		    {
                criteriaSb.AppendLine(win2);
		    }
		    if (win3 != string.Empty)
		    {
		        criteriaSb.AppendLine(win3);
		    }
            criteriaText.text = criteriaSb.ToString();
        }
	}
}
