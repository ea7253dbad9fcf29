/*
 * Shows soldier totals per type for a whole squad, in a panel that the toggle button opens and
 * closes and that starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

//T small gui displaying information about how much soldiers are in whole squadron
public class SoldiersInSquadronGUI : MonoBehaviour
{
	public GameObject setupPanel;
    public Transform soldierAmountRoot;
    public Button toggleSetup;
    public Text priceText;

	private void Start()
	{
		setupPanel.SetActive(false);

		toggleSetup.onClick.RemoveAllListeners();
		toggleSetup.onClick.AddListener (() => TogglePanel ());
	}

	void TogglePanel()
	{
		setupPanel.SetActive(!setupPanel.activeSelf);
	}

    public void UpdateSquadInfo(SquadData squad)
    {
        // Types 0 to 3 are each summed over every helicopter and written to the child named by the
        // index, so an empty squad shows "x 0".
        for (int i = 0; i < 4; i++)
        {
            int amount = 0;
            squad.Helicopters.ForEach(h => amount += h.GetSoldierTypeAmount(i));
            soldierAmountRoot.Find("" + i).Find("Text").GetComponent<Text>().text = "x " + amount;
        }
    }
}
