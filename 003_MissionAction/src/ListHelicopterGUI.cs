/*
 * Fills one list entry from a HelicopterInfo and keeps its look in step with the rest of the list.
 * SetupHelicopterVisuals binds the model and the click callback and resets the entry to its
 * passive look. SetupResearchable and SetupAffordable then lay the blocking overlays on top, in
 * that order, because the affordability overlay is skipped while the research overlay shows.
 * EnableCurrent and Disable switch between the selected and passive looks, and
 * ChangeHighlightState adds a hover look only while the entry is not selected.
 */
using UnityEngine;
using UnityEngine.UI;

//T this class display helicopter gui, to view them in editor and pick them
public class ListHelicopterGUI : ContentMenuBase
{
	
    public delegate void WhenHelicopterSelected(HelicopterInfo heli);

    public HelicopterInfo heli
    {
        get;
        private set;
    }
   
    public Text name;
    public Text price;

    public GameObject[] nation; // 0 - russia, 1 - usa
    public GameObject[] generation; // 0 to 6
    public GameObject[] heliclass; // 0 - transport, attack, recon

    public Image helicopterIcon;
    public Image helicopterIconSelected;

    public GameObject passiveBack;
    public GameObject highlightedBack;
    public GameObject activeBack;
    public GameObject frontNotResearched;
    public GameObject frontIfNotAffordable;
    public Button buttonAddToSquad;

    public WhenHelicopterSelected CallWhenClicked;
    private bool lastAffordable = true;

    public void SetupHelicopterVisuals(HelicopterInfo helicopter, WhenHelicopterSelected OnHeliSelect)
    {
		heli = helicopter;
		CallWhenClicked = OnHeliSelect;

	    name.text = GameData.GetHelicopterName(helicopter.name);
	    price.text = "" + GameData.PriceHelicopter(heli.name, 1);

	    for (int i = 0; i < nation.Length; i++)
		    nation[i].SetActive((int)heli.nation == i);
	    // Index i stands for generation i + 1, so a helicopter with generations 2 and 3 lights
	    // indices 1 and 2, and several markers can be on at once.
	    for (int i = 0; i < generation.Length; i++)
		    generation[i].SetActive(heli.generations.Exists(g => g == i + 1));
	    for (int i = 0; i < heliclass.Length; i++)
		    heliclass[i].SetActive((int)heli.GetCombatClass() == i);

	    helicopterIcon.overrideSprite = heli.iconActive;
	    helicopterIconSelected.overrideSprite = heli.iconPassive;

	    helicopterIconSelected.gameObject.SetActive(false);

	    // Old listeners are cleared before the new one is added, so an entry that is set up again
	    // does not stack extra calls to Clicked.
	    buttonAddToSquad.onClick.RemoveAllListeners();
        frontNotResearched.SetActiveWithTest(false);
	    buttonAddToSquad.onClick.AddListener(() => Clicked());
	    buttonAddToSquad.gameObject.SetActive(false);

	    passiveBack.SetActive(true);
	    highlightedBack.SetActive(false);
	    activeBack.SetActive(false);
    }

    public void SetupResearchable(bool canBeResearched)
    {
        frontNotResearched.SetActiveWithTest(canBeResearched);
    }

    public void SetupAffordable(bool isAffordable)
    {
		lastAffordable = isAffordable;
        // Reads the overlay that SetupResearchable set, so call that first. While the research
        // overlay shows, the affordability overlay stays hidden and only one of them blocks the
        // entry. The flag is stored either way.
        if (frontNotResearched.activeSelf == false)
        	frontIfNotAffordable.SetActiveWithTest(!isAffordable);
        else
			frontIfNotAffordable.SetActiveWithTest(false);
    }

    /// <summary>
    /// Expects the entry to sit in a content object inside a scroll view two levels up. The result
    /// is the entry's x offset from the view's centre as a share of the content width, clamped to
    /// 0..1. With content width 1000, view width 400 and x 700, (700 - 200) / 1000 gives 0.5, while
    /// x 100 gives -0.1 and clamps to 0.
    /// </summary>
    public float GetHorizontalValueInParent()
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

    public string GetHelicopterModel()
    {
        return this.heli.name;
    }

    public void Disable()
    {
        this.helicopterIcon.gameObject.SetActive(true);
        this.helicopterIconSelected.gameObject.SetActive(false);
        this.passiveBack.SetActive(true);
        this.highlightedBack.SetActive(false);
        this.activeBack.SetActive(false);
        this.buttonAddToSquad.gameObject.SetActive(false);
    }

    public void EnableCurrent(HelicopterInfo helicopter, bool isAffordableAddition = false)
    {
        // Only the entry whose model name matches shows the selected icon and active back. The add
        // button appears only there and only when isAffordableAddition is true, and every other
        // entry returns to its passive look.
        this.helicopterIcon.gameObject.SetActive(this.heli.name != helicopter.name);
        this.helicopterIconSelected.gameObject.SetActive(this.heli.name == helicopter.name);
        this.passiveBack.SetActive(this.heli.name != helicopter.name);
        this.highlightedBack.SetActive(false);
        this.activeBack.SetActive(this.heli.name == helicopter.name);
        this.buttonAddToSquad.gameObject.SetActive(this.heli.name == helicopter.name && isAffordableAddition);
    }

    public void Clicked()
    {
        // Stays silent until SetupHelicopterVisuals has bound a callback.
        if (CallWhenClicked != null)
            CallWhenClicked(heli);
    }

    public void ChangeHighlightState(bool highlight)
    {
        // A selected entry ignores hover so its active look is not replaced; otherwise the icon
        // and backdrop flip together.
        if (!activeBack.activeSelf)
        {
            this.helicopterIcon.gameObject.SetActive(!highlight);
            this.helicopterIconSelected.gameObject.SetActive(highlight);
            this.passiveBack.SetActive(!highlight);
            this.highlightedBack.SetActive(highlight);
        }
    }
}
