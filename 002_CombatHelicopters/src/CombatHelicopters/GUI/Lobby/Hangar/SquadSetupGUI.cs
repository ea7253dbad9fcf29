/*
 * Edits a squad's name, nation and generation through a SquadConstructor passed to ShowSetup.
 * Passing whenCanceled selects create mode, with create and cancel buttons; without it the panel
 * is in edit mode with a single done button. The confirming button shows only once the generation
 * is not Undefined. Nation and generation buttons are found by a child name equal to the enum's
 * integer value and can be clicked only while the squad is empty. Each click updates the
 * constructor, rebuilds the buttons and calls the changes callback. Confirming or cancelling hides
 * the panel, then calls its callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Lobby.Hangar
{
    public class SquadSetupGUI : MonoBehaviour
    {
        public InputField squadName;
        public GameObject nationList;
        public GameObject generationList;

        public Button doneButton;
        public Button createButton;
        public Button notCreateButton;

        /// <summary>
        /// Used for all three callbacks, none of which take arguments or return anything.
        /// </summary>
        public delegate void ActionDone();

        private ActionDone WhenDone;
        private ActionDone WhenChangesMade;
        private ActionDone WhenCanceled;

        private SquadConstructor squadConstructor;

        /// <summary>
        /// Only the reference is stored. Assigning a new object to the caller's variable later is
        /// not seen here, but edits to the shared object are.
        /// </summary>
        public void ShowSetup(ref SquadConstructor constructor, ActionDone whenDone, ActionDone whenChanges, ActionDone whenCanceled = null)
        {
            squadConstructor = constructor;
            WhenDone = whenDone;
            WhenChangesMade = whenChanges;
            WhenCanceled = whenCanceled;

            // A cancel callback is what separates creating a new squad from editing an existing
            // one.
            if (WhenCanceled != null) {
                createButton.gameObject.SetActive(true);
                notCreateButton.gameObject.SetActive(true);
                doneButton.gameObject.SetActive(false);

                createButton.onClick.RemoveAllListeners();
                createButton.onClick.AddListener(() => EditingDone());
                // This overrides the SetActive(true) above, so a squad without a generation cannot
                // be confirmed.
                createButton.gameObject.SetActive((Generation)squadConstructor.Generation != Generation.Undefined);

                notCreateButton.onClick.RemoveAllListeners();
                notCreateButton.onClick.AddListener(() => CreationCanceled());


            } else {
                createButton.gameObject.SetActive(false);
                notCreateButton.gameObject.SetActive(false);
                doneButton.gameObject.SetActive(true);

                doneButton.onClick.RemoveAllListeners();
                doneButton.onClick.AddListener(() => EditingDone());
                doneButton.gameObject.SetActive((Generation)squadConstructor.Generation != Generation.Undefined);
            }


            squadName.text = squadConstructor.GetSquadName();

            // Each finished edit pushes the text into the constructor right away.
            squadName.onEndEdit.AddListener((string newname) => NameEditMade(newname));

            SetupNations();
            SetupGenerations();



            gameObject.SetActive(true);
            
        }

        void NameEditMade(string newname)
        {
            squadConstructor.NewSquadName(newname);
        }

        void SetupNations()
        {
            // A squad that already has members locks nation and generation. The "Impossible"
            // overlays are shown and the buttons become non-interactive, with no listeners.
            bool isSquadEmpty = squadConstructor.GetSquad().IsEmpty;


            // Find matches by child name, so each nation child must be named with the enum's
            // integer value.
            GameObject USAChosen = nationList.transform.Find("" + (int)Nation.USA).Find("Choosen").gameObject;
            GameObject USAImpossible = nationList.transform.Find("" + (int)Nation.USA).Find("Impossible").gameObject;
            // The chosen marker shows only when the restriction holds exactly this one nation.
            USAChosen.SetActive(squadConstructor.NationRestriction.Count == 1 && squadConstructor.NationRestriction.Contains((int)Nation.USA));
            USAImpossible.SetActive(!isSquadEmpty);
            // Listeners are cleared on every rebuild, so repeated SetupNations calls do not stack
            // handlers.
            nationList.transform.Find("" + (int)Nation.USA).GetComponent<Button>().onClick.RemoveAllListeners();

            GameObject RUChosen = nationList.transform.Find("" + (int)Nation.RU).Find("Choosen").gameObject;
            GameObject RUImpossible = nationList.transform.Find("" + (int)Nation.RU).Find("Impossible").gameObject;
            RUChosen.SetActive(squadConstructor.NationRestriction.Count == 1 && squadConstructor.NationRestriction.Contains((int)Nation.RU));
            RUImpossible.SetActive(!isSquadEmpty);
            nationList.transform.Find("" + (int)Nation.RU).GetComponent<Button>().onClick.RemoveAllListeners();

            if (isSquadEmpty) {

                nationList.transform.Find("" + (int)Nation.USA).GetComponent<Button>().interactable = true;
                nationList.transform.Find("" + (int)Nation.RU).GetComponent<Button>().interactable = true;

                nationList.transform.Find("" + (int)Nation.USA).GetComponent<Button>().onClick.AddListener(() => ChooseNation(Nation.USA));
                nationList.transform.Find("" + (int)Nation.RU).GetComponent<Button>().onClick.AddListener(() => ChooseNation(Nation.RU));

            } else {

                nationList.transform.Find("" + (int)Nation.USA).GetComponent<Button>().interactable = false;
                nationList.transform.Find("" + (int)Nation.RU).GetComponent<Button>().interactable = false;
            }
        }

        void ChooseNation(Nation nation)
        {
            if (!squadConstructor.GetSquad().IsEmpty) {
                Debug.Log("NationClicked " + nation + " but squad isnt empty!");
                return;
            }

            Debug.Log("NationClicked " + nation);

            // Clicking the nation that is already chosen resets it to Undefined, so the button
            // acts as a toggle.
            if ((Nation)squadConstructor.GetInitialNation() == nation) {
                squadConstructor.SetInitialNation((int)Nation.Undefined);
            } else {
                squadConstructor.SetInitialNation((int)nation);
            }

            SetupNations();
            WhenChangesMade();
        }

        void SetupGenerations()
        {
            bool isSquadEmpty = squadConstructor.GetSquad().IsEmpty;

            Debug.Log("squadconstructor generation = " + squadConstructor.Generation);

            // Children named "1" to "4" stand for the generations. Each one gets the same chosen,
            // locked and listener handling as the nations.
            for (int gen = 1; gen <= 4; gen++) {
                GameObject chosen = generationList.transform.Find("" + gen).Find("Choosen").gameObject;
                GameObject impossible = generationList.transform.Find("" + gen).Find("Impossible").gameObject;
                chosen.SetActive((Generation)squadConstructor.Generation == (Generation)gen);
                impossible.SetActive(!isSquadEmpty);
                generationList.transform.Find("" + gen).GetComponent<Button>().onClick.RemoveAllListeners();

                if (isSquadEmpty) {
                    // A C# for-loop variable is shared across iterations. Copying it gives each
                    // lambda its own value; without the copy, every button would pass 5.
                    int generationClicked = gen;
                    generationList.transform.Find("" + gen).GetComponent<Button>().interactable = true;
                    generationList.transform.Find("" + gen).GetComponent<Button>().onClick.AddListener(() => GenerationClicked(generationClicked));
                } else {
                    generationList.transform.Find("" + gen).GetComponent<Button>().interactable = false;
                }
            }
        }

        void GenerationClicked(int gen)
        {
            if (!squadConstructor.GetSquad().IsEmpty) {
                Debug.Log("GenerationClicked " + gen + " but squad isnt empty!");
                return;
            }

            // Unlike nation, clicking the current generation sets it again instead of clearing it.
            if ((Generation)gen != Generation.Undefined) {
                squadConstructor.SetInitialGeneration((int)(Generation)gen);
            } else {
                Debug.LogError("trying to set gen == 0");
            }
            
            // Re-checks whichever confirming button the mode chosen in ShowSetup uses, now that a
            // generation may be set.
            if (WhenCanceled != null) {
                createButton.gameObject.SetActive((Generation)squadConstructor.Generation != Generation.Undefined);
            } else {
                doneButton.gameObject.SetActive((Generation)squadConstructor.Generation != Generation.Undefined);
            }
            

            SetupGenerations();
            WhenChangesMade();
        }

        void EditingDone()
        {
            // The panel is hidden first, so a callback that calls ShowSetup again leaves it
            // visible.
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
}
