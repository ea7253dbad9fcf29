/*
 * Shows a player's profile with a countdown, either as the killer of the local player or as plain
 * info for a set period. OnPlayerWasKilled prepares the profile and raises the show flag. Show
 * must come after it: if the flag is not set, Show hides instead. Hide resets the flag and the
 * static ShowingKillingScreen and tells IngameHUD that the profile was closed.
 */
using System.Collections;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.WorldCommon.Managers;
using UnityEngine;
using UnityEngine.UI;

public class KilledByScreen : MonoBehaviour
{
	[SerializeField] private Text TimeRemainLabel;
	public RectTransform body;

	[SerializeField] private float KilledYPosition;
	[SerializeField] private float InfoYPosition;
	[SerializeField] private GameObject killReasonPanel;

	private PlayerProfile PlayerProfile;

	private Coroutine TimerUpdaterCoroutine;

	/// <summary>
	/// Raised by OnPlayerWasKilled or ShowProfile, and cleared by Hide or by a kill that does not
	/// concern the local player.
	/// </summary>
	private bool IsNeedToShowValue;
	public static bool ShowingKillingScreen;

	public bool IsShow
	{
		get { return this.gameObject.activeSelf; }
	}

	private bool IsNeedToShow
	{
		get { return this.IsNeedToShowValue; }
		set { this.IsNeedToShowValue = value; }
	}

	private int CurrentPlayerID
	{
		get
		{
			return CombatHelicopters.Photon.PhotonStarter.Ref.LocalPlayer.ID;
		}
	}

	public void Show(float delay, bool hideImmediatelyAfterDelay = false, bool showKillReason = false)
	{
		// Calling Show without a prepared profile closes the screen instead of opening it empty.
		if (this.IsNeedToShow)
		{
			killReasonPanel.SetActive(showKillReason);
			this.gameObject.SetActive(true);
			// A new Show restarts the countdown and does not run two timers at once.
			if (this.TimerUpdaterCoroutine != null)
				this.StopCoroutine(this.TimerUpdaterCoroutine);
			this.TimerUpdaterCoroutine = this.StartCoroutine(this.RefreshTimer(delay, hideImmediatelyAfterDelay));
		}
		else
			Hide();
	}

	public void Hide()
	{
		ShowingKillingScreen = false;
		this.gameObject.SetActive(false);
		this.IsNeedToShowValue = false;
		IngameHUD.Ref.ProfileDetailsWereClosed();
	}

	private IEnumerator RefreshTimer(float delay, bool hideImmediatelyAfter = false)
	{
		while (0.0f < delay)
		{
			// Remaining time is shown as whole seconds rounded up: 2.3 shows "3" and 0.4 shows
			// "1".
			this.TimeRemainLabel.text = ((int) delay + 1).ToString();
			yield return null;
			delay -= Time.deltaTime;
			// Only in the auto-hide mode can a key press cut the countdown short.
			if (hideImmediatelyAfter && Input.anyKeyDown)
				break;
		}
		this.TimerUpdaterCoroutine = null;
		this.TimeRemainLabel.text = Localization.Get("Lobby.Loading.Complete");
		// Otherwise the screen stays after the countdown until a key is pressed.
		if (!hideImmediatelyAfter)
		{
			while (!Input.anyKeyDown)
				yield return null;
		}
		this.Hide();
	}

	private void OnPlayerWasKilled(int victimID, KillerData killerData)
	{
		int killerID = killerData.KillerID;
		// Only a kill of the local player by a positive killer ID prepares the screen. Any other
		// kill clears the flag, so a later Show would hide.
		if (this.CurrentPlayerID == victimID && 0 < killerID)
		{
			var killer = CombatStatistics.GetRecord(killerID);
			if (killer != null)
			{
				body.anchoredPosition = new Vector2(body.anchoredPosition.x, KilledYPosition);
				// The record's team value is shifted down by one to get the group index, so team
				// value 2 becomes group 1.
				var group = (CombatHelicopters.Common.EnhancedNationTeam) ((int) killer.Team - 1);
				this.PlayerProfile.InitByActorID(killerID, (int) group, false);
				this.PlayerProfile.HelmetRotator.IsAutoRotation = true;
				this.PlayerProfile.gameObject.SetActive(true);
				this.IsNeedToShowValue = true;
				ShowingKillingScreen = true;
			}
			else
				Debug.LogErrorFormat("KilledByScreen.OnPlayerWasKilled killer not found by id={0}", killerID);
		}
		else
			this.IsNeedToShowValue = false;
	}

	public void ShowProfile(int playerId, float showProfilePeriod)
	{
		CombatStatistics.PlayerRecord killer = CombatStatistics.GetRecord(playerId);
		if (killer != null)
		{
			// The flag is raised before Show, which otherwise would hide. Show also runs before
			// the profile is filled, within the same call.
			this.IsNeedToShowValue = true;
			body.anchoredPosition = new Vector2(body.anchoredPosition.x, InfoYPosition);
			// With auto-hide, the screen closes when the period ends or a key is pressed, and the
			// kill reason panel is off.
			this.Show(showProfilePeriod, true);
			var group = (CombatHelicopters.Common.EnhancedNationTeam) ((int) killer.Team - 1);
			this.PlayerProfile.InitByActorID(playerId, (int) group, false);
			this.PlayerProfile.HelmetRotator.ForceAutoRotation();
			this.PlayerProfile.gameObject.SetActive(true);
		}
		else
		{
			Debug.LogErrorFormat("KilledByScreen.ShowProfile player not found by id={0}", playerId);
			this.IsNeedToShowValue = false;
		}
	}

	private void Start()
	{
		// The handler is subscribed before the object deactivates itself, so kills are still
		// recorded while the screen is hidden.
		BattlefieldNotificationCenter.PlayerWasKilled += OnPlayerWasKilled;
		PlayerProfile = GetComponentInChildren<PlayerProfile>();
		this.IsNeedToShowValue = false;
		this.gameObject.SetActive(false);
		ShowingKillingScreen = false;
	}

	private void OnDestroy()
	{
		BattlefieldNotificationCenter.PlayerWasKilled -= OnPlayerWasKilled;
	}
}
