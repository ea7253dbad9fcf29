/*
 * Controls the spectator overlay for a player watching the match. A toggle button switches full
 * spectating on and off, showing or hiding the helicopter-switch buttons, the screen click area
 * and the mode label. The spectator manager taken in Awake does the actual camera work. The mode
 * label is kept in step with the camera's spectate mode every frame once the level has loaded.
 * Disabling the HUD stops spectating and resets the toggle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SpectatorHUD : ModernBehaviour
{
    [SerializeField] private GUILocalizeText SpectateButtonText;
    [SerializeField] private GameObject SwitchHelicopterButtonsRoot;
    [SerializeField] private GameObject ScreenButton;
    [SerializeField] private GUILocalizeText CurrentModeText;

    private CameraController.SpectateMode SpectateMode;

    public bool IsSpectatingFully { get; private set; }

    [SerializeField]
    private string ButtonSpectateStartTag = string.Empty;
    [SerializeField]
    private string ButtonSpectateStopTag = string.Empty;
    [Space(10)]
    private float SpectatingAfterDeathPause = 20.0f;

    private bool IsFirstLaunch = true;
    private SpectatorManager SpectatorManager;

    private void Awake()
    {
        SpectatorManager = MatchLogic.Instance.SpectatorManager;
        UpdateButtonsState();
    }

    void OnEnable()
    {
        StartCoroutine(OnEnableCoroutine());
    }

    /// <summary>
    /// Waits for the level to finish loading before the first label update, since the label reads
    /// the camera controller's mode. The forced update happens only on the first enable.
    /// </summary>
    private IEnumerator OnEnableCoroutine()
    {
        while (PhotonLauncher.Ref.levelIsLoading)
        {
            yield return null;
        }

        if (IsFirstLaunch)
        {
            UpdateSpectateModeText(true);
        }
        IsFirstLaunch = false;
    }

    void OnDisable()
    {
        SpectatorManager.StopSpectating();
        // Toggles back through the button handler so the button text and controls return to the
        // off state together.
        if (IsSpectatingFully)
            SpectateButtonPressed();
    }

    private void Update()
    {
        if (!PhotonLauncher.Ref.levelIsLoading)
            UpdateSpectateModeText();

    }

    public void SpectateButtonPressed()
    {
        IsSpectatingFully = !IsSpectatingFully;

        // Entering full mode starts the manager only if it is not already spectating. Leaving full
        // mode does not stop it.
        if (IsSpectatingFully && !SpectatorManager.IsSpectating)
            SpectatorManager.StartSpectating();

        SpectateButtonText.SetTagForce(IsSpectatingFully ? ButtonSpectateStopTag : ButtonSpectateStartTag);

        UpdateButtonsState();
    }

    private void UpdateButtonsState()
    {
        SwitchHelicopterButtonsRoot.SetActiveWithTest(IsSpectatingFully);
        ScreenButton.SetActiveWithTest(IsSpectatingFully);
        CurrentModeText.gameObject.SetActiveWithTest(IsSpectatingFully);
    }

    public void ScreenClicked(PointerEventData data)
    {
        // The left button selects the next helicopter. Any other button, such as right or middle,
        // selects the previous one.
        if (data.button == PointerEventData.InputButton.Left)
        {
            NextHeliButtonPressed();
        }
        else
        {
            PreviousHeliButtonPressed();
        }
    }

    public void NextHeliButtonPressed()
    {
        SpectatorManager.ChooseNextHeli();
    }

    public void PreviousHeliButtonPressed()
    {
        SpectatorManager.ChoosePreviousHeli();
    }

    private IEnumerator StartSpectatingAfterDeath()
    {
        yield return new WaitForSeconds(SpectatingAfterDeathPause);
        SpectatorManager.StartSpectating();
    }

    private void UpdateSpectateModeText(bool force = false)
    {
        // Rebuilds the label only when the camera's mode differs from the cached one, unless
        // forced. The key is the mode's enum name appended to the prefix, and the bound key for
        // Spectate Mode is passed as a parameter.
        if (force || SpectateMode != SpectatorManager.CameraController.CurrentSpecteMode)
        {
            SpectateMode = SpectatorManager.CameraController.CurrentSpecteMode;
            var nameLoc = "Combat.Spectator.Mode." + SpectateMode;

            string key = GameKey.GetButtonKey("Spectate Mode");
            CurrentModeText.SetTagForce(nameLoc, key);
        }
    }
}
