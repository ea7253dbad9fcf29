/*
 * Wires the top-bar buttons to open their content menus through MainMenuGUI and marks the button
 * of each open menu. Start binds the buttons once, clearing earlier listeners first. OnEnable
 * hides the play, stats and progression buttons while PhotonLauncher reports offline play, and it
 * checks again every time the bar is shown. PaintItOrange sets each marker child named "Image" to
 * match its menu's active state.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopMenuGUI : MonoBehaviour
{
    public MainMenuGUI mainMenu;
    
    // button
    public Button playButton;
    public Button squadronsButton;
    public Button hangarButton;
    public Button statsButton;
    public Button progressionButton;
    public Button shopButton;
    public Button settingsButton;
    public Button SinglePlayerButton;
    
    // Use this for initialization
    void Start()
    {
        // Clearing first keeps exactly one handler per button, even if listeners were assigned in
        // the scene.
        playButton.onClick.RemoveAllListeners();
        playButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.playMenuScript);
        });

        squadronsButton.onClick.RemoveAllListeners();
        squadronsButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.squadronsMenuScript);
        });

        hangarButton.onClick.RemoveAllListeners();
        hangarButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.hangarMenuScript);
        });

        statsButton.onClick.RemoveAllListeners();
        statsButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.careerMenuScript);
        });

        progressionButton.onClick.RemoveAllListeners();
        progressionButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.ProgressMenuGUI);
        });

        settingsButton.onClick.RemoveAllListeners();
        settingsButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.SettingsMenuScript);
        });

        SinglePlayerButton.onClick.RemoveAllListeners();
        SinglePlayerButton.onClick.AddListener(() =>
        {
            OpenMenu(mainMenu.singlePlayerMenuScript);
        });
    }

    void OnEnable()
    {
        // This runs on every enable, so a change between online and offline play shows up the next
        // time the bar is shown.
        playButton.gameObject.SetActiveWithTest(!PhotonLauncher.Ref.IsOfflinePlay);
        statsButton.gameObject.SetActiveWithTest(!PhotonLauncher.Ref.IsOfflinePlay);
        progressionButton.gameObject.SetActiveWithTest(!PhotonLauncher.Ref.IsOfflinePlay);
    }

    private void OpenMenu(ContentMenuBase menuScript)
    {
        // An unassigned menu reference logs an error instead of throwing inside the click handler.
        if (menuScript != null)
        {
            mainMenu.OpenMenu(menuScript, true);
        }
        else
        {
            Debug.LogError("TopMenuGUI.OpenMenu argument is null!");
        }
    }

    /// <summary>
    /// Reads activeSelf, so a menu whose own object is active counts as open even under an inactive
    /// parent. Each button needs a child named "Image"; otherwise Find returns null and the call
    /// throws.
    /// </summary>
    public void PaintItOrange()
    {
        // show square near button if appopriate menu is activated
        playButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.playMenuScript.gameObject.activeSelf);
        squadronsButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.squadronsMenuScript.gameObject.activeSelf);
        hangarButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.hangarMenuScript.gameObject.activeSelf);
        statsButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.careerMenuScript.gameObject.activeSelf);
        progressionButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.ProgressMenuGUI.gameObject.activeSelf);
        SinglePlayerButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.singlePlayerMenuScript.gameObject.activeSelf);
        settingsButton.transform.Find("Image").gameObject.SetActiveWithTest(mainMenu.SettingsMenuScript.gameObject.activeSelf);
    }

    public void HideTopMenu()
    {
        // Hiding disables the object, so OnEnable runs again on ShowTopMenu and refreshes the
        // offline-play visibility.
        this.gameObject.SetActiveWithTest(false);
    }

    public void ShowTopMenu()
    {
        this.gameObject.SetActiveWithTest(true);
    }
}
