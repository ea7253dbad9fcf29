/*
 * Displays one helicopter of a squad as an editable entry. SetupHelicopterVisuals binds the
 * entry's HelicopterData and its click and hover callbacks, then fills the name, price, nation,
 * generation, class and armament slots and resets to the passive look. The research overlay is set
 * at once if ProgressManager is ready; otherwise it waits for ProgressManagerUpdated, which the
 * entry listens to from Start until OnDestroy. The EnableSelectedIcon overloads and
 * EnableDeleteButton are called with the chosen helicopter, so only matching entries switch to the
 * active look or show delete.
 */
using UnityEngine;
using UnityEngine.UI;

//T small gui which displays helicopter from squad with option to modify and switch to add another helicopter
public class SquadronHelicopterGUI : MonoBehaviour
{

    public Text name;
    public Text price;

    public GameObject[] nation; // 0 - russia, 1 - usa
    public GameObject[] generation; // 0 to 6
    public GameObject[] heliclass; // 0 - transport, attack, recon
    public GameObject deleteButton;

    public Image helicopterIcon;
    public Image helicopterIconSelected;

    public GameObject passiveBack;
    public GameObject highlightedBack;
    public GameObject activeBack;

    public GameObject[] modifications;
    public GameObject frontIfNotResearched;

    private SquadData.HelicopterData heli;

    public delegate void WhenHelicopterSelected(SquadData.HelicopterData heli);
    public delegate void WhenHelicopterDelete(SquadData.HelicopterData heli);

    private WhenHelicopterSelected CallOnClick;
    private WhenHelicopterSelected CallOnMouseOver;
    private WhenHelicopterSelected CallOnMouseOut;

    void Start()
    {
        ProgressManager.Instance.ProgressManagerUpdated.AddListener(OnProgressUpdated);
    }

    void OnDestroy()
    {
        ProgressManager.Instance.ProgressManagerUpdated.RemoveListener(OnProgressUpdated);
    }

    public void SetupHelicopterVisuals(SquadData squad, SquadData.HelicopterData helicopter, WhenHelicopterSelected OnHeliSelect, WhenHelicopterSelected OnMouseOver = null, WhenHelicopterSelected OnMouseOut = null)
    {
        heli = helicopter;
        CallOnClick = OnHeliSelect;
        CallOnMouseOver = OnMouseOver;
        CallOnMouseOut = OnMouseOut;

        name.text = GameData.GetHelicopterName(heli);
        // The squad is used here only for its generation, which goes into the price calculation.
        price.text = "" + heli.GetPriceWithSoldiers(squad.Generation);

        for (int i = 0; i < nation.Length; i++)
            nation[i].SetActive(heli.GetNationRestrictions() == i);
        for (int i = 0; i < generation.Length; i++)
            generation[i].SetActive(heli.GetGenerationRestrictions().Exists(g => g == i + 1));
        for (int i = 0; i < heliclass.Length; i++)
            heliclass[i].SetActive((int)heli.GetHelicopterInfo().GetCombatClass(helicopter.Armament) == i);

        helicopterIcon.overrideSprite = heli.GetHelicopterInfo().iconActive;
        helicopterIconSelected.overrideSprite = heli.GetHelicopterInfo().iconPassive;

		// Armament slots are numbered 1 to 4, so this needs four modification entries, each with
		// Enabled and Disabled children. A slot shows when the model offers at least that many
		// armaments, and the chosen one shows Enabled. With armamentAmount 2 and Armament 2, slot
		// 1 shows Disabled, slot 2 shows Enabled, and slots 3 and 4 are hidden.
		for (int i = 1; i <= 4; i++)
		{
			var modGO = modifications[i-1];
			var enabledGO = modifications[i-1].transform.Find("Enabled").gameObject;
			var disabledGO = modifications[i-1].transform.Find("Disabled").gameObject;
			modGO.SetActiveWithTest(heli.GetHelicopterInfo().armamentAmount >= i );
			enabledGO.SetActiveWithTest(helicopter.Armament == i);
			disabledGO.SetActiveWithTest(!(helicopter.Armament == i));
		}

        passiveBack.SetActive(true);
        highlightedBack.SetActive(false);
        activeBack.SetActive(false);

		// Before progress data is ready the overlay stays hidden, and OnProgressUpdated sets it
		// once ProgressManagerUpdated fires.
		if (ProgressManager.Instance.IsReady())
			OnProgressUpdated();
		else
			frontIfNotResearched.SetActiveWithTest(false);

    }

    public void OnProgressUpdated()
	{
        frontIfNotResearched.SetActiveWithTest(!heli.IsResearched());
	}

    public void EnableDeleteButton(SquadData.HelicopterData helicopter, WhenHelicopterDelete OnHeliDelete)
    {
        // Only the matching entry shows the button. Every entry still rebinds its listener,
        // cleared first so that one handler remains, and passes its own data to the delete
        // callback.
        deleteButton.SetActive(this.heli == helicopter);
        deleteButton.GetComponent<Button>().onClick.RemoveAllListeners();
        deleteButton.GetComponent<Button>().onClick.AddListener(() => OnHeliDelete(this.heli));
    }

    /// <summary>
    /// Matches by model name, so every entry of that model lights up; the other overload matches
    /// one specific HelicopterData.
    /// </summary>
    public void EnableSelectedIcon(HelicopterInfo helicopter)
    {
        this.helicopterIconSelected.gameObject.SetActive(this.heli.Model == helicopter.name);
        this.helicopterIcon.gameObject.SetActive(this.heli.Model != helicopter.name);
        this.passiveBack.SetActive(this.heli.Model != helicopter.name);
        this.highlightedBack.SetActive(false);
        this.activeBack.SetActive(this.heli.Model == helicopter.name);
    }

    public void EnableSelectedIcon(SquadData.HelicopterData helicopter)
    {
        this.helicopterIconSelected.gameObject.SetActive(this.heli == helicopter);
        this.helicopterIcon.gameObject.SetActive(this.heli != helicopter);
        this.passiveBack.SetActive(this.heli != helicopter);
        this.highlightedBack.SetActive(false);
        this.activeBack.SetActive(this.heli == helicopter);
    }

    /// <summary>
    /// The look changes first and then the optional callback is notified; the hover callbacks are
    /// null when they were not given at setup.
    /// </summary>
    public void MouseOver()
    {
        ChangeHighlightState(true);
        if (CallOnMouseOver != null)
            CallOnMouseOver(heli);
    }
    public void MouseOut()
    {
        ChangeHighlightState(false);
        if (CallOnMouseOut != null)
            CallOnMouseOut(heli);
    }
    public void Clicked()
    {
        if (CallOnClick != null)
            CallOnClick(heli);
    }

    public void ChangeHighlightState(bool highlight)
    {
        // A selected entry keeps its active look while the pointer passes over it.
        if (!activeBack.activeSelf)
        {
            this.passiveBack.SetActive(!highlight);
            this.highlightedBack.SetActive(highlight);
            this.helicopterIconSelected.gameObject.SetActive(highlight);
            this.helicopterIcon.gameObject.SetActive(!highlight);
        }
    }
}
