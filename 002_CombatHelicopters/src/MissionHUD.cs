/*
 * Drives a mission overlay with a countdown timer and a numbered objectives list. Other code
 * reaches it through static methods that act on the one live instance, which Awake sets and
 * OnDestroy clears; each static call does nothing while no instance exists. SetTimer restarts a
 * per-frame coroutine that rewrites the label until the time runs out, and HideTimer stops it.
 * Objective states are kept by index in a dictionary, and ChangeObjectiveState and ShowObjectives
 * both rebuild the whole label from the objective names held by GameModeManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.HUD;

public class MissionHUD : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Last instance to run Awake; every static method goes through it.
    /// </summary>
    public static MissionHUD Instance;

    [Header("Timer")]
    [SerializeField]
    GameObject TimerHolder;
    [SerializeField]
    Text TimerLabel;
    /// <summary>
    /// Handle of the running countdown, kept so that a new SetTimer or a HideTimer can stop it;
    /// null while none runs.
    /// </summary>
    Coroutine TimerCoroutine;

    [Header("Objectives")]
    [SerializeField]
    GameObject ObjectivesHolder;
    [SerializeField]
    Text ObjectivesLabel;

    public enum ObjectiveStates
    {
        None,
        Success,
        Failed,
        /// <summary>
        /// Alias of Success, so a state set as Complete shows and switches exactly like Success.
        /// </summary>
        Complete = Success
    }
    /// <summary>
    /// Objective states keyed by objective index; an index that was never set reads as None.
    /// </summary>
    Dictionary<int, ObjectiveStates> ObjectivesStatesList = new Dictionary<int, ObjectiveStates>();

    #endregion

    #region Public methods
    //-------------------------------------------------------------------------------
    public static void SetTimer(float value)
    {
        if (Instance != null)
        {
            Instance.TimerHolder.SetActive(true);
            // Stopping the old countdown first leaves only one coroutine writing the label.
            if (Instance.TimerCoroutine != null)
            {
                Instance.StopCoroutine(Instance.TimerCoroutine);
            }
            Instance.TimerCoroutine = Instance.StartCoroutine(Instance.UpdateTimer(value));
        }
    }

    public static void HideTimer()
    {
        if (Instance != null)
        {
            Instance.TimerHolder.SetActive(false);
            if (Instance.TimerCoroutine != null)
            {
                Instance.StopCoroutine(Instance.TimerCoroutine);
                Instance.TimerCoroutine = null;
            }
        }
    }

    //-------------------------------------------------------------------------------
    public static void ChangeObjectiveState(int index, ObjectiveStates state)
    {
        if (Instance != null)
        {
            // The indexer adds or overwrites, so repeated calls for one index keep only the latest
            // state.
            Instance.ObjectivesStatesList[index] = state;
            Instance.UpdateObjectives();
        }
    }

    public static void ShowObjectives()
    {
        if (Instance != null)
        {
            // The label is rebuilt before the holder is shown, so its first visible frame already
            // has current states.
            Instance.UpdateObjectives();
            Instance.ObjectivesHolder.SetActive(true);
        }
    }

    public static void HideObjectives()
    {
        if (Instance != null)
        {
            Instance.ObjectivesHolder.SetActive(false);
        }
    }
    #endregion

    #region Private methods

    //-------------------------------------------------------------------------------
    void Awake()
    {
        Instance = GetComponent<MissionHUD>();
        // Outside single-player missions the whole HUD object is deactivated.
        SetVisible(GameModeManager.IsSinglePlayerMission);
        HideTimer();
    }

    //-------------------------------------------------------------------------------
    void OnDestroy()
    {
        Debug.Log("MissionHUD.OnDestroy");
        Instance = null;
    }

    //-------------------------------------------------------------------------------
    IEnumerator UpdateTimer(float value)
    {
        while (0f <= value)
        {
            // Format "00.00" pads to two whole digits and two decimals: 7.256 shows as "07.26".
            TimerLabel.text = value.ToString("00.00");
            yield return null;
            // Time is subtracted after the yield, so the first frame shows the full value; once
            // the value drops below zero the loop ends.
            value -= Time.deltaTime;
        }
        // The final text is "0", not "00.00".
        TimerLabel.text = "0";
        Instance.TimerCoroutine = null;
    }

    //-------------------------------------------------------------------------------
    void UpdateObjectives()
    {
        var text = string.Empty;
        var names = GameModeManager.Instance.Objectives;
        for (int i = 0, n = names.Length; i < n; i++)
        {
            // The integer addition runs before the string concatenation, so i = 0 writes "1. ".
            text += i + 1 + ". ";
            text += Localization.Get(names[i]);
            ObjectiveStates state;
            if (!ObjectivesStatesList.TryGetValue(i, out state))
            {
                state = ObjectiveStates.None;
                // A missing index is stored as None, so later lookups find it.
                ObjectivesStatesList[i] = state;
            }
            text += " : ";
            // Each line ends in "?", "+" or "X" for None, Success/Complete or Failed, for example
            // "2. <name> : X".
            switch (state)
            {
                case ObjectiveStates.None:
                    text += "?";
                    break;
                case ObjectiveStates.Success:
                    text += "+";
                    break;
                case ObjectiveStates.Failed:
                    text += "X";
                    break;
                default:
                    Debug.LogError("MissionHUD.UpdateObjectives state=" + state);
                    break;
            }
            text += "\n";
        }
        // Dictionary entries at indexes past the names array are kept but not shown.
        ObjectivesLabel.text = text;
    }
    #endregion

    //-------------------------------------------------------------------------------
    public static void SetVisible(bool value)
    {
        if (Instance != null)
        {
            Instance.gameObject.SetActive(value);
        }
    }
}
