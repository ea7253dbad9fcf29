/*
 * Reports where the local player died. On each PlayerWasKilled event for the player's own ID, it
 * classifies the cause and sends the map name, team, horizontal position and cause code as an HTTP
 * GET query to BaseUrl. Reports are throttled to one per MinRepeatPause seconds.
 */
using System.Collections;
using System.Net;
using UnityEngine;
using UnityEngine.SceneManagement;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;

public class DeathMapperAnalytics : Singleton<DeathMapperAnalytics>
{
	/// <summary>
	/// Sent as its integer: Unknown -1, Collision 0, Helicopter 1, Ground 2, GroundNetural 3.
	/// </summary>
	private enum Reason
	{
		Unknown = -1,
		Collision,
		Helicopter,
		Ground,
		GroundNetural
	}

	[SerializeField]
	private string BaseUrl = "http://deathstats.example/heliborne/logdeath";

	[SerializeField]
	private float MinRepeatPause = 5f;

	private float NextReportTime;

	private void OnEnable()
	{
		BattlefieldNotificationCenter.PlayerWasKilled += DeathHappened;
	}

	private void OnDisable()
	{
		if (BattlefieldNotificationCenter.Instance != null)
		{
			BattlefieldNotificationCenter.PlayerWasKilled -= DeathHappened;
		}
	}

	private void DeathHappened(int playerID, KillerData killData)
	{
		if (playerID == FragsHUD.PlayerID && NextReportTime < Time.time)
		{
			// Example with a pause of 5: a report at 100 s drops further deaths until after 105 s.
			NextReportTime = Time.time + MinRepeatPause;
			string name = SceneManager.GetActiveScene().name;
			int currentTeam = (int)PlayerData.CurrentTeam;
			Vector3 position = PhotonLauncher.Instance.CurrentLocalHelicopter.transform.position;
			Reason reason = Reason.Unknown;
			// Collision takes priority over ground forces, which split on whether a killer ID
			// above 0 is known. A killer ID alone means Helicopter; otherwise the cause is
			// Unknown.
			if (killData.KilledByCollision)
			{
				reason = Reason.Collision;
			}
			else if (killData.KilledByGroundForces)
			{
				reason = ((killData.KillerID > 0) ? Reason.Ground : Reason.GroundNetural);
			}
			else if (killData.KillerID > 0)
			{
				reason = Reason.Helicopter;
			}
			StartCoroutine(SendStatistics(name, currentTeam, position, reason));
		}
	}

	private IEnumerator SendStatistics(string map, int team, Vector3 position, Reason reason)
	{
		Debug.Log(string.Format("Death log: {0}, {1}, {2}, {3}", map, team, position, reason));
		WebAsync webAsync = new WebAsync();
		// The y parameter carries world z, giving a position on the map plane.
		string url = string.Format("{0}?map={1}&team={2}&x={3}&y={4}&reason={5}", BaseUrl, map, team, position.x, position.z, (int)reason);
		WebRequest request = WebRequest.Create(url);
		request.Method = "GET";
		request.ContentType = "text/xml; encoding='utf-8'";
		IEnumerator wait = webAsync.GetResponse(request);
		// Steps the response enumerator by hand, passing each yielded value on to Unity.
		while (wait.MoveNext())
		{
			yield return wait.Current;
		}
		Debug.Log("Completed: " + webAsync.isResponseCompleted);
		Debug.Log("Data: " + ((webAsync.requestState.webResponse != null) ? new global::System.IO.StreamReader(webAsync.requestState.webResponse.GetResponseStream()).ReadToEnd() : "null"));
	}
}
