/*
 * Shows a login background image chosen from a downloaded list of timed image events, then fades
 * it into a UI Image. CheckBackgroundEvents fetches the event JSON once and caches it in a static
 * string; ProcessBackgroundEvents parses it. GetCountryCodeThenCheckIfhaveAnythingToShow looks up
 * the country code from an IP info service when it is not yet cached. CheckIfHaveAnythingToShow
 * then filters events by time window, Steam ID and region. One survivor is picked at random, and
 * LoadLoginImage and FadeInImage swap it in.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using CombatHelicopters.Photon;
using Beebyte.Obfuscator;

[Skip]
public class LoginBackgroundEvent : MonoBehaviour
{
	/// <summary>
	/// One entry of the downloaded JSON array; each event names the image to show and the players
	/// and time span it applies to.
	/// </summary>
	[Skip]
	public class LoginImageEvent
	{
		public string Codename { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public List<string> SteamID{ get; set; }
		public List<string> Regions { get; set; }
		public string ImageURL { get; set; }
	}

	public class IpInfo
	{
		public string Country { get; set; }
	}

	List<LoginImageEvent> Events = new List<LoginImageEvent>();

	/// <summary>
	/// Static, so a successful download is shared by every instance and later enables skip the
	/// request; it stays empty after a failed download so the next run retries.
	/// </summary>
	private static string LastGatheredJson = "";
	/// <summary>
	/// Cached the same way: once filled, later checks skip the IP lookup.
	/// </summary>
	private static string CountryCode = "";
	private static string CountryCodeAPI = "http://ipinfo.io";

	public Image backgroundImage;

	private bool startedOnce = false;

	// Use this for initialization
	void Start ()
	{
		StartCoroutine(CheckBackgroundEvents());
		startedOnce = true;
	}
	
	/// <summary>
	/// OnEnable runs before Start on the first enable, so the flag set in Start keeps the first
	/// activation from starting the check twice; later re-enables re-run it.
	/// </summary>
	void OnEnable()
	{
		if(startedOnce)
		{
			StartCoroutine(CheckBackgroundEvents());
		}
	}

	/// <summary>
	/// The short wait delays the check by timeout seconds before anything is fetched or filtered.
	/// </summary>
	IEnumerator CheckBackgroundEvents(float timeout = .1f)
	{
		yield return new WaitForSeconds(timeout);
		if(LastGatheredJson == "")
		{
			Debug.Log("LoginBackgroundEvent.CheckBackgroundEvents trying to load new background events");
			// trying to load the event list
			WWW www = new WWW("http://media.example/heliborne/enhanced_tests/data/login_image.json");
			yield return www;
			if(www.error == null)
			{
				LastGatheredJson = www.text;
				ProcessBackgroundEvents(LastGatheredJson);
			}
			else
			{
				Debug.LogError("LoginBackgroundEvent.CheckBackgroundEvents: error happened: '" + www.error + "'");
				LastGatheredJson = "";
			}
		}
		else
		{
			ProcessBackgroundEvents(LastGatheredJson);
		}
	}

	void ProcessBackgroundEvents(string raw)
	{
		if(LastGatheredJson != "")
		{
			try
			{
				// Replaces the whole list on every run, since CheckIfHaveAnythingToShow removes
				// entries from it in place.
				Events = JsonConvert.DeserializeObject<List<LoginImageEvent>>(raw);
				if(Events.Count > 0)
				{
					GetCountryCodeThenCheckIfhaveAnythingToShow();
				}
			}
			catch(Exception e)
			{
				Debug.LogError("LoginBackgroundEvent.ProcessBackgroundEvents DeserializeObject error: " + e.ToString());
			}
		}
	}

	void GetCountryCodeThenCheckIfhaveAnythingToShow()
	{
		if(CountryCode == "")
		{
			StartCoroutine(LookupCountryCode());
		}
		else
		{
			CheckIfHaveAnythingToShow();
		}
	}

	IEnumerator LookupCountryCode()
	{
		{
			IpInfo ipInfo = new IpInfo();
			
			string info = "";
			// Downloaded in a coroutine, so frames keep running while the lookup is pending.
			WWW www = new WWW(CountryCodeAPI);
			yield return www;
			if(www.error == null)
			{
				info = www.text;
			}
			else
			{
				Debug.LogError("LoginBackgroundEvent.GetCountryCodeThenCheckIfhaveAnythingToShow caught: " + www.error);
			}
			
			// Only a non-empty response is parsed and stored as CountryCode; after an error
			// nothing is shown and the code stays empty, so the next run looks it up again.
			if(info != "")
			{
				ipInfo = JsonConvert.DeserializeObject<IpInfo>(info);
				CountryCode = ipInfo.Country;
				CheckIfHaveAnythingToShow();
			}
			else
			{
				Debug.Log("LoginBackgroundEvent.GetCountryCodeThenCheckIfhaveAnythingToShow: error happened");
			}
		}
	}

	void CheckIfHaveAnythingToShow()
	{
		Debug.Log("LoginBackgroundEvent.CheckIfHaveAnythingToShow before amount: " + Events.Count);
		
		DateTime date = DateTime.UtcNow;
		// These two passes keep only events where StartTime ≤ now ≤ EndTime.
		Events.RemoveAll(e => e.StartTime > date);
		Events.RemoveAll(e => e.EndTime < date);

		string steamId = PhotonLauncher.GetSteamIdString();
		
		Debug.Log("Checking against steamId " + steamId + " and region '" + CountryCode + "'");

		// check against STEAMID or country code
		Events.RemoveAll(e => {
			// Keeps an event if its Steam ID list names this player, otherwise if its region list
			// holds the country code, otherwise if it has no regions at all. For example, SteamID
			// ["A"] with Regions ["DE"] is removed for player B in FR, while an event with an
			// empty region list is kept for everyone.
			if(e.SteamID.Count > 0 && e.SteamID.Contains(steamId))
			{
				// this Steam ID must see it
				Debug.Log("Login image event " + e.Codename + " approved by Steam ID");
				return false;
			}
			else
			{
				if(e.Regions.Count > 0 && e.Regions.Contains(CountryCode))
				{
					// this country must see it
					Debug.Log("Login image event " + e.Codename + " approved by region");
					return false;
				}
				else
				{
					if(e.Regions.Count == 0)
					{
						Debug.Log("Login image event " + e.Codename + " approved for all regions");
						return false;
					}
					else
					{
						return true;
					}
				}
			}
		});

		// pick one which wasn't removed
		if(Events.Count > 0)
		{
			// The int overload of Random.Range excludes its upper bound, so the index lies in
			// 0..Count-1.
			StartCoroutine(LoadLoginImage(Events[UnityEngine.Random.Range(0, Events.Count)].ImageURL, backgroundImage));
		}
		else
		{
			Debug.Log("No appropriate login image events to show");
		}
	}

	IEnumerator LoadLoginImage(string url, Image image)
	{	
		WWW www = new WWW(url);
		float startTime = Time.time;
		// Polls every 0.05 s and gives up after 7 s; a timeout leaves isDone false and goes to the
		// error branch.
		while(www.isDone == false && Time.time - startTime < 7f)
		{
			yield return new WaitForSeconds(.05f);
		}

		if(www.isDone && string.IsNullOrEmpty(www.error))
		{
			// Uses the whole texture, with the pivot at its bottom-left corner.
			Sprite sprite = Sprite.Create(www.texture, new Rect(0f, 0f, www.texture.width, www.texture.height), new Vector2(0f, 0f));

			StartCoroutine(FadeInImage(sprite, image));
		}
		else
		{
			Debug.LogError("LoadLoginImage got error '" + www.error + "' or timed out after '" + (Time.time - startTime) + "' seconds while loading '" + url + "' image");
		}
	}

	IEnumerator FadeInImage(Sprite newSprite, Image image)
	{
		float fadeoutPeriod = .5f;
		float fadeoutTime = Time.time + fadeoutPeriod;
		while(Time.time < fadeoutTime)
		{
			Color col = image.color;
			// Moves alpha by deltaTime / 0.5 each frame, about 2 per second, so a fully opaque
			// image reaches 0 in roughly 0.5 s.
			col.a = Mathf.MoveTowards(col.a, 0f, (1f * Time.deltaTime) / fadeoutPeriod);
			image.color = col;
			yield return null;
		}

		// The sprite is swapped only once the image has faded out; overrideSprite is shown in
		// place of the Image's own sprite.
		image.overrideSprite = newSprite;

		float fadeinTime = Time.time + fadeoutPeriod;
		while(Time.time < fadeinTime)
		{
			Color col = image.color;
			col.a = Mathf.MoveTowards(col.a, 1f, (1f * Time.deltaTime) / fadeoutPeriod);
			image.color = col;
			yield return null;
		}
	}
}
