/*
 * Renders one squadron card. SetupSquadronVisuals stores the squad and its two callbacks, fills
 * the name, generation, nation and up to three helicopter slots, then calls RefreshActiveStatus.
 * That method compares the card's squad with PlayerData.CurrentSquad to pick the active or passive
 * look, shows the edit button only on the current squad and reapplies the blocking overlays. The
 * card listens to ProgressManagerUpdated from Start until OnDestroy so the overlays follow
 * research changes.
 */
using UnityEngine;
using UnityEngine.UI;

//T small gui displaying a single squadron in a menu where player can pick his squadron to play with
public class SquadronGUI : MonoBehaviour
{
	public delegate void CallWhenSquadSelected(SquadData squad);

    public Text squadName;
    public GameObject[] squadGeneration;
    public GameObject[] squadNationIcon;
    public Transform[] squadHelicopter; // 1 - lead, 2 - lagging, 3 - last
    public GameObject editButton;

    public GameObject passiveBack;
    public GameObject highlightedBack;
    public GameObject activeBack;
    public GameObject frontIfNotResearched;
    public GameObject frontIfNotPointValid;

    /// <summary>
    /// Set by SetupSquadronVisuals. RefreshActiveStatus, SetupPreventingFronts and the click
    /// handlers read it, so they rely on that call having run first.
    /// </summary>
    private SquadData squad; // information about squadron

    private CallWhenSquadSelected ReportWhenSelected;
    private CallWhenSquadSelected ReportWhenEditPressed;

    public SquadData GetSquad() { return squad;  }

	void Start()
	{
		ProgressManager.Instance.ProgressManagerUpdated.AddListener(SetupPreventingFronts);
	}

	void OnDestroy()
	{
		ProgressManager.Instance.ProgressManagerUpdated.RemoveListener(SetupPreventingFronts);
	}

    public void SetupSquadronVisuals(SquadData squ, CallWhenSquadSelected WhenSelected, CallWhenSquadSelected WhenEditPressed)
    {
        squad = squ;

        squadName.text = squad.Name;
        ReportWhenSelected = WhenSelected;
        ReportWhenEditPressed = WhenEditPressed;

        // Marker i stands for generation i + 1, so a generation 3 squad lights only index 2.
        for (int i = 0; i < squadGeneration.Length; i++)
        {
            if (squad.Generation == i + 1)
                squadGeneration[i].SetActive(true);
            else
                squadGeneration[i].SetActive(false);
        }

		for (int i = 0; i < squadNationIcon.Length; i++)
		{
			squadNationIcon[i].SetActive((int)squad.Nation == i);
		}

        // Slots are numbered 1 to 3 and indexed i - 1, so a squad with two helicopters fills
        // indices 0 and 1 and hides index 2. Each slot needs children named Helicopter,
        // HelicopterActive and Class, with Recon, Attack and Transport under Class.
        for (int i = 1; i <= 3; i++)
        {
            if (squad.Helicopters.Count < i)
                squadHelicopter[i-1].gameObject.SetActive(false);
            else
            {
                HelicopterInfo heli = squad.Helicopters[i-1].GetHelicopterInfo();
                SquadData.HelicopterData heliD = squad.Helicopters[i - 1];
                squadHelicopter[i-1].gameObject.SetActive(true);
                squadHelicopter[i-1].Find("Helicopter").GetComponent<Image>().overrideSprite = heli.iconActive;
                squadHelicopter[i-1].Find("HelicopterActive").GetComponent<Image>().overrideSprite = heli.iconPassive;
                squadHelicopter[i-1].Find("HelicopterActive").gameObject.SetActive(false);

                // The class shown depends on the armament chosen for this helicopter, not on the
                // model alone.
                squadHelicopter[i-1].Find("Class").Find("Recon").gameObject.SetActive(heli.GetCombatClass(squad.Helicopters[i-1].Armament) == HelicopterInfo.CombatClass.Reconnaissance);
                squadHelicopter[i-1].Find("Class").Find("Attack").gameObject.SetActive(heli.GetCombatClass(squad.Helicopters[i-1].Armament) == HelicopterInfo.CombatClass.Attack);
                squadHelicopter[i-1].Find("Class").Find("Transport").gameObject.SetActive(heli.GetCombatClass(squad.Helicopters[i-1].Armament) == HelicopterInfo.CombatClass.Transport);
            }
        }

        RefreshActiveStatus();

    }

    /// <summary>
    /// Same mapping as in the helicopter list: the card's offset from the scroll view's centre
    /// divided by the content width, clamped to 0..1.
    /// </summary>
    public float GetPositionValueInParent()
    {
        RectTransform scrollRect = base.transform.parent.parent.GetComponent<RectTransform>();
        RectTransform content = base.transform.parent.GetComponent<RectTransform>();
        RectTransform element = base.transform.GetComponent<RectTransform>();

        float contentRight = content.sizeDelta.x;
        float scrollCentre = scrollRect.rect.width/2;
        float elementPosition = element.anchoredPosition.x - scrollCentre;
        float toReturn = Mathf.Clamp01(elementPosition / contentRight);
        return toReturn;
    }

    public void RefreshActiveStatus()
    {
        // The current squad gets the active back, while every other card falls back to passive.
        // The hover back is always cleared here.
        passiveBack.SetActive(PlayerData.CurrentSquad != squad);
        highlightedBack.SetActive(false);
        activeBack.SetActive(PlayerData.CurrentSquad == squad);

        // Runs over all three slots, hidden ones included. A hidden slot stays out of view because
        // only its children change.
        for (int i = 1; i <= 3; i++)
        {
            squadHelicopter[i-1].Find("Helicopter").gameObject.SetActive(PlayerData.CurrentSquad != squad);
            squadHelicopter[i-1].Find("HelicopterActive").gameObject.SetActive(PlayerData.CurrentSquad == squad);
        }

        SetupPreventingFronts();

        if (PlayerData.CurrentSquad == squad)
        {
            editButton.SetActive(true);
            // Listeners are cleared first so that repeated refreshes leave a single handler
            // calling EditPressed.
            editButton.GetComponent<Button>().onClick.RemoveAllListeners();
            editButton.GetComponent<Button>().onClick.AddListener(() => EditPressed());
        }
        else
            editButton.SetActive(false);
    }

    public void SetupPreventingFronts()
    {
		// Until ProgressManager is ready the squad counts as researched, so only the point check
		// can block it then. A research block takes priority: when both checks fail, only the
		// not-researched overlay shows.
		var researched = ProgressManager.Instance.IsReady() ? squad.CheckIfResearched() : true;
        var valideness = squad.CheckIfPointValid();

		if (!researched)
		{
			this.frontIfNotResearched.SetActiveWithTest(true);
			this.frontIfNotPointValid.SetActiveWithTest(false);
		}
		else if (!valideness)
		{
			this.frontIfNotResearched.SetActiveWithTest(false);
			this.frontIfNotPointValid.SetActiveWithTest(true);
		}
		else
		{
			this.frontIfNotResearched.SetActiveWithTest(false);
			this.frontIfNotPointValid.SetActiveWithTest(false);
		}
    }

    public void Clicked()
    {
        if (ReportWhenSelected != null && squad != null)
            ReportWhenSelected(squad);
    }

    private void EditPressed()
    {
        if (ReportWhenEditPressed != null && squad != null)
            ReportWhenEditPressed(squad);
    }

    public void ChangeHighlightState(bool highlight)
    {
        // Hover is ignored on the current squad so its active look survives.
        if (!activeBack.activeSelf)
        {
            passiveBack.SetActive(!highlight);
            highlightedBack.SetActive(highlight);
            for (int i = 1; i <= 3; i++)
            {
                squadHelicopter[i-1].Find("Helicopter").gameObject.SetActive(!highlight);
                squadHelicopter[i-1].Find("HelicopterActive").gameObject.SetActive(highlight);
            }
        }
    }
}
