/*
 * Shows the local player's killer profile, or any player's profile, with a countdown. A kill
 * notification stores the killer's profile and sets a need-to-show flag. Show then displays the
 * screen only when that flag is set, and otherwise hides it. The timer coroutine hides the screen
 * after the delay or a key press. Hide clears the flags and tells IngameHUD the profile was
 * closed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Photon;

public class KilledByScreen : MonoBehaviour
{
    [SerializeField] Text TimeRemainLabel;

    private PlayerProfile PlayerProfile;
    public RectTransform body;
    [SerializeField] private float KilledYPosition;
    [SerializeField] private float InfoYPosition;
    [SerializeField] private GameObject killReasonPanel;

    private Coroutine TimerUpdaterCoroutine;

    public bool IsShow { get { return gameObject.activeSelf; } }

    /// <summary>
    /// Set by OnPlayerWasKilled or ShowProfile; Show reads it to decide between showing and hiding.
    /// </summary>
    private bool IsNeedToShowValue = false;
    private bool IsNeedToShow
    {
        get { return IsNeedToShowValue; }
        set { IsNeedToShowValue = value; }
    }

    private int CurrentPlayerID { get { return PhotonStarter.Ref.LocalPlayer.ID; } }

    /// <summary>
    /// Static flag other code can read; true only between a kill of the local player and Hide.
    /// </summary>
    public static bool ShowingKillingScreen = false;

    public void Show(float delay, bool hideImmediatelyAfterDelay = false, bool showKillReason = false)
    {
        if (IsNeedToShow)
        {
            killReasonPanel.SetActiveWithTest(showKillReason);
            gameObject.SetActive(true);
            // Stops any earlier timer, so only one countdown drives the label and Hide.
            if (TimerUpdaterCoroutine != null)
            {
                StopCoroutine(TimerUpdaterCoroutine);
            }
            TimerUpdaterCoroutine = StartCoroutine(RefreshTimer(delay, hideImmediatelyAfterDelay));
        }
        else
        {
            Hide();
        }
    }

    public void Hide()
    {
        ShowingKillingScreen = false;
        gameObject.SetActive(false);
        IsNeedToShowValue = false;
        IngameHUD.Ref.ProfileDetailsWereClosed();
    }

    private IEnumerator RefreshTimer(float delay, bool hideImmediatelyAfter = false)
    {
        while (0 < delay)
        {
            // Shows whole seconds rounded up; 2.3 s remaining displays "3".
            TimeRemainLabel.text = ((int)delay + 1).ToString();
            yield return null;
            delay -= Time.deltaTime;

            // In auto-hide mode, any key press ends the countdown early.
            if (hideImmediatelyAfter && Input.anyKeyDown) { break; }
        }

        TimerUpdaterCoroutine = null;
        TimeRemainLabel.text = Localization.Get("Lobby.Loading.Complete");

        // Otherwise, after the countdown the screen waits for a key press before hiding.
        if (!hideImmediatelyAfter)
        {
            while (!Input.anyKeyDown)
            {
                yield return null;
            }
        }

        Hide();
    }

    private void OnPlayerWasKilled(int victimID, KillerData killerData)
    {
        int killerID = killerData.KillerID;
	    // Reacts only when the local player is the victim and the killer ID is positive; the
	    // screen itself appears only when Show is called later.
	    if ((CurrentPlayerID == victimID) && (0 < killerID))
        {
            var record = CombatStatistics.GetRecord(killerID);
            if (record != null)
            {
            	body.anchoredPosition = new Vector2(body.anchoredPosition.x, KilledYPosition);
                // Team numbers are converted to zero-based IDs, so team 1 becomes 0.
                var killerTeamID = record.team - 1;
                PlayerProfile.InitByActorID(killerID, killerTeamID, false);
                PlayerProfile.HelmetRotator.IsAutoRotation = true;
                PlayerProfile.gameObject.SetActive(true);
                IsNeedToShowValue = true;
                ShowingKillingScreen = true;
            }
            else
            {
                Debug.LogErrorFormat("KilledByScreen.OnPlayerWasKilled killer not found by id={0}", killerID);
            }
        }
        else
        {
            // Any other kill clears the flag, so a following Show hides the screen.
            IsNeedToShowValue = false;
        }
    }

    public void ShowProfile(int playerId, float showProfilePeriod)
    {
        var record = CombatStatistics.GetRecord(playerId);
        if (record != null)
        {
            // Set before Show so Show displays the screen instead of hiding it.
            IsNeedToShowValue = true;
            body.anchoredPosition = new Vector2(body.anchoredPosition.x, InfoYPosition);
            // Auto-hide mode: the screen closes after showProfilePeriod or on any key, and the
            // reason panel is hidden.
            Show(showProfilePeriod, true);
            var killerTeamID = record.team - 1;
            PlayerProfile.InitByActorID(playerId, killerTeamID, false);
            PlayerProfile.HelmetRotator.ForceAutoRotation();
            PlayerProfile.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogErrorFormat("KilledByScreen.ShowProfile player not found by id={0}", playerId);
            IsNeedToShowValue = false;
        }
    }

    private void Start()
    {
        BattlefieldNotificationCenter.Instance.PlayerWasKilled.AddListener(OnPlayerWasKilled);
        PlayerProfile = GetComponentInChildren<PlayerProfile>();

        IsNeedToShowValue = false;

        // Starts hidden; the kill listener stays attached through the notification center while
        // the object is inactive.
        gameObject.SetActive(false);
        ShowingKillingScreen = false;
    }

    private void OnDestroy()
    {
        if (BattlefieldNotificationCenter.Instance != null)
        {
            BattlefieldNotificationCenter.Instance.PlayerWasKilled.RemoveListener(OnPlayerWasKilled);
        }
    }
}
