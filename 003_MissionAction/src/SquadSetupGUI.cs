/*
 * Drives a squad setup panel that edits a SquadConstructor. ShowSetup stores the constructor and
 * three callbacks, picks a button layout, fills the name field, rebuilds the nation and generation
 * choice buttons and then shows the panel. Nation and generation choices can only change while the
 * constructor's squad is empty; each accepted click updates the constructor, redraws its list and
 * calls the changes callback. The confirm button's visibility follows whether Generation is not 0.
 * Confirming or cancelling hides the panel before calling the matching callback, and ShowSetup
 * must run before any click handler because they all use the stored constructor and callbacks.
 */
using UnityEngine;
using UnityEngine.UI;

public class SquadSetupGUI : MonoBehaviour
{
    public InputField squadName;
    public GameObject nationList;
    public GameObject generationList;
    public Button doneButton;
    public Button createButton;
    public Button notCreateButton;

    public delegate void ActionDone();

    ActionDone WhenDone;
    ActionDone WhenChangesMade;
    ActionDone WhenCanceled;

    SquadConstructor squadConstructor;

    /// <summary>
    /// A non-null whenCanceled selects the create/not-create button pair; null selects the single
    /// done button. squaco is taken by ref, but only its reference is stored in the field.
    /// </summary>
    public void ShowSetup(ref SquadConstructor squaco, ActionDone whenDone, ActionDone whenChanges, ActionDone whenCanceled = null)
    {
        squadConstructor = squaco;
        WhenDone = whenDone;
        WhenChangesMade = whenChanges;
        WhenCanceled = whenCanceled;
        // This null test is repeated in GenerationClicked to choose which confirm button to
        // update, so both places must use the same rule.
        if (WhenCanceled != null) {
            createButton.gameObject.SetActive(true);
            notCreateButton.gameObject.SetActive(true);
            doneButton.gameObject.SetActive(false);
            // Existing listeners are cleared first so that calling ShowSetup again does not stack
            // handlers on the same button.
            createButton.onClick.RemoveAllListeners();
            createButton.onClick.AddListener(() => { EditingDone(); });
            createButton.gameObject.SetActiveWithTest(squadConstructor.Generation != 0);
            notCreateButton.onClick.RemoveAllListeners();
            notCreateButton.onClick.AddListener(() => { CreationCanceled(); });
        } else {
            createButton.gameObject.SetActive(false);
            notCreateButton.gameObject.SetActive(false);
            doneButton.gameObject.SetActive(true);
            doneButton.onClick.RemoveAllListeners();
            doneButton.onClick.AddListener(() => { EditingDone(); });
            doneButton.gameObject.SetActiveWithTest(squadConstructor.Generation != 0);
        }
        squadName.text = squadConstructor.GetSquadName();
        squadName.onEndEdit.AddListener((string newname) => { NameEditMade(newname); });
        SetupNations();
        SetupGenerations();
        gameObject.SetActive(true);
    }

    void NameEditMade(string newname)
    {
        squadConstructor.NewSquadName(newname);
    }

    /// <summary>
    /// Each nation entry is found as a child named after the enum value and needs "Choosen" and
    /// "Impossible" children. Choosen is lit only when the restriction holds exactly that one
    /// nation, so a restriction of {Red, Blue} lights neither.
    /// </summary>
    void SetupNations()
    {
        var SquadIsEmpty = (squadConstructor.GetSquad()).IsEmpty;

        nationList.transform.Find(Nation.Red.ToString()).Find("Choosen").gameObject.SetActive(squadConstructor.NationRestriction.Count == 1 && squadConstructor.NationRestriction.Contains(Nation.Red));
        nationList.transform.Find(Nation.Red.ToString()).Find("Impossible").gameObject.SetActive(!SquadIsEmpty);
        nationList.transform.Find(Nation.Red.ToString()).GetComponent<Button>().onClick.RemoveAllListeners();

        nationList.transform.Find(Nation.Blue.ToString()).Find("Choosen").gameObject.SetActive(squadConstructor.NationRestriction.Count == 1 && squadConstructor.NationRestriction.Contains(Nation.Blue));
        nationList.transform.Find(Nation.Blue.ToString()).Find("Impossible").gameObject.SetActive(!SquadIsEmpty);
        nationList.transform.Find(Nation.Blue.ToString()).GetComponent<Button>().onClick.RemoveAllListeners();

        // Handlers are re-added only for an empty squad, so a non-empty squad leaves both buttons
        // non-interactable and without listeners.
        if (SquadIsEmpty) {
            nationList.transform.Find(Nation.Red.ToString()).GetComponent<Button>().interactable = true;
            nationList.transform.Find(Nation.Blue.ToString()).GetComponent<Button>().interactable = true;
            nationList.transform.Find(Nation.Red.ToString()).GetComponent<Button>().onClick.AddListener(() => { ChooseNation(Nation.Red); });
            nationList.transform.Find(Nation.Blue.ToString()).GetComponent<Button>().onClick.AddListener(() => { ChooseNation(Nation.Blue); });
        } else {
            nationList.transform.Find(Nation.Red.ToString()).GetComponent<Button>().interactable = false;
            nationList.transform.Find(Nation.Blue.ToString()).GetComponent<Button>().interactable = false;
        }
    }

    void ChooseNation(Nation nation)
    {
        if (!squadConstructor.GetSquad().IsEmpty) {
            Debug.Log("NationClicked " + nation + " but squad isnt empty!");
            return;
        }
        Debug.Log("NationClicked " + nation);
        // Clicking the nation that is already the initial one toggles it back to Neutral.
        if (squadConstructor.GetInitialNation() == nation) {
            squadConstructor.SetInitialNation(Nation.Neutral);
        } else {
            squadConstructor.SetInitialNation(nation);
        }
        // The list is redrawn before notifying, so the callback sees the panel in its updated
        // state.
        SetupNations();
        WhenChangesMade();
    }

    void SetupGenerations()
    {
        var SquadIsEmpty = (squadConstructor.GetSquad()).IsEmpty;

        Debug.Log("squadconstructor generation = " + squadConstructor.Generation);
        // Generations 1 to 4 map to children named "1" to "4" under generationList.
        for (int g = 1; g <= 4; g++) {
            generationList.transform.Find("" + g).Find("Choosen").gameObject.SetActive(squadConstructor.Generation == g);
            generationList.transform.Find("" + g).Find("Impossible").gameObject.SetActive(!SquadIsEmpty);
            generationList.transform.Find("" + g).GetComponent<Button>().onClick.RemoveAllListeners();
            if (SquadIsEmpty) {
                // The loop variable is copied because a C# for-loop variable is shared by every
                // iteration, and capturing g directly would make every button report 5.
                var generationClicked = g;
                generationList.transform.Find("" + g).GetComponent<Button>().interactable = true;
                generationList.transform.Find("" + g).GetComponent<Button>().onClick.AddListener(() => { GenerationClicked(generationClicked); });
            } else {
                generationList.transform.Find("" + g).GetComponent<Button>().interactable = false;
            }
        }
    }

    void GenerationClicked(int gen)
    {
        if (!squadConstructor.GetSquad().IsEmpty) {
            Debug.Log("GenerationClicked " + gen + " but squad isnt empty!");
            return;
        }
        // Buttons only pass 1 to 4, so reaching 0 is logged as an error rather than stored.
        if (gen != 0) {
            squadConstructor.SetInitialGeneration(gen);
        } else {
            Debug.LogError("trying to set gen == 0");
        }
        // After a generation is set, the confirm button's visibility is re-evaluated from
        // Generation.
        if (WhenCanceled != null) {
            createButton.gameObject.SetActiveWithTest(squadConstructor.Generation != 0);
        } else {
            doneButton.gameObject.SetActiveWithTest(squadConstructor.Generation != 0);
        }
        SetupGenerations();
        WhenChangesMade();
    }

    void EditingDone()
    {
        // The panel is hidden before the callback runs, so a callback that calls ShowSetup again
        // ends with the panel visible.
        gameObject.SetActive(false);
        WhenDone();
    }

    void CreationCanceled()
    {
        gameObject.SetActive(false);
        WhenCanceled();
    }

    /// <summary>
    /// Hides the panel without calling any callback.
    /// </summary>
    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
