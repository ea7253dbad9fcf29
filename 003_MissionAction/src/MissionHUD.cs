/*
 * Drives the in-mission overlay: a countdown timer and a numbered list of objectives, each with a
 * state mark. Callers use the static methods, which all act through the Instance set in Awake and
 * do nothing while it is null. Only one countdown coroutine runs at a time; its handle is kept in
 * TimerCoroutine so that a later SetTimer or HideTimer can stop it. Objective states are stored by
 * index and merged with GameModeManager's objective keys every time the text is rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionHUD : MonoBehaviour
{
    #region Singleton

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, and every static method checks it for null
    /// first.
    /// </summary>
    public static MissionHUD Instance = null;
    #endregion

    [Header("Timer")]
    [SerializeField]
    private GameObject TimerHolder;
    [SerializeField]
    private Text TimerLabel;

    /// <summary>
    /// Handle to the running countdown, or null when none is active. SetTimer and HideTimer use it
    /// to decide whether there is a coroutine to stop.
    /// </summary>
    private Coroutine TimerCoroutine = null;

    [Header("Objectives")]
    [SerializeField]
    private GameObject ObjectivesHolder;
    [SerializeField]
    private Text ObjectivesLabel;

    /// <summary>
    /// Keyed by position in GameModeManager.Instance.Objectives; any missing index is filled with
    /// None when the list is rebuilt.
    /// </summary>
    private Dictionary<int, ObjectiveStates> ObjectivesStatesList = new Dictionary<int, ObjectiveStates>();

    #region Static API

    public static void SetTimer(float value)
    {
        if (Instance != null)
        {
            Instance.TimerHolder.SetActive(true);

            // The previous countdown is stopped first so that two coroutines never write to the
            // label at once.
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

    public static void ChangeObjectiveState(int index, ObjectiveStates state)
    {
        if(Instance != null)
        {
            // The indexer adds or overwrites, so a state can be set before the objectives list has
            // ever been built.
            Instance.ObjectivesStatesList[index] = state;
            Instance.UpdateObjectives();
        }
    }
    public static void ShowObjectives()
    {
        if(Instance != null)
        {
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

    public static void SetVisible(bool value)
    {
        if(Instance != null)
        {
            Instance.gameObject.SetActive(value);
        }
    }

    #endregion

    /// <summary>
    /// Subtracts the frame delta each frame and formats the value with two integer and two decimal
    /// digits, so 12.345 shows "12.35". Once the value drops below zero the label reads "0" and the
    /// handle is cleared.
    /// </summary>
    private IEnumerator UpdateTimer(float value)
    {
        while (0f <= value)
        {
            TimerLabel.text = (value).ToString("00.00");
            yield return null;
            value -= Time.deltaTime;
        }
        TimerLabel.text = "0";
        Instance.TimerCoroutine = null;
    }

    private void UpdateObjectives()
    {
        var text = string.Empty;

        var list = GameModeManager.Instance.Objectives;
        for (int i = 0, count = list.Length; i < count; ++i)
        {
            text += (i + 1) + ". ";
            text += Localization.Get(list[i]);
            
            ObjectiveStates state = ObjectiveStates.None;
            // An index with no stored state gets None and shows "?"; Success shows "+" and Failed
            // shows "X". For example, three objectives with only index 1 set to Success give the
            // marks ?, +, ?.
            if(!ObjectivesStatesList.TryGetValue(i, out state))
            {
                state = ObjectiveStates.None;
                ObjectivesStatesList[i] = state;
            }

            text += " : ";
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

        ObjectivesLabel.text = text;
    }

    private void Awake()
    {
        Instance = GetComponent<MissionHUD>();
        // The HUD is visible only in single-player missions. HideTimer runs last, so the timer
        // always starts hidden.
        if(GameModeManager.IsSinglePlayerMission)
        {
            SetVisible(true);
        }
        else
        {
            SetVisible(false);
        }
        HideTimer();
    }
    private void OnDestroy()
    {
        Debug.Log("MissionHUD.OnDestroy");
        Instance = null;
    }

    public enum ObjectiveStates
    {
        None,
        Success,
        Failed
    }
}
