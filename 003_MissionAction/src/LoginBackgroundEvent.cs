/*
 * Chooses a login-screen background from a remotely hosted JSON list of timed image events and
 * fades it into an Image. Each enable starts a chain of coroutines. The chain downloads the list
 * once per run and caches it in a static, deserializes it and looks up the player's country once.
 * It then filters the events by time window, Steam ID and region, downloads the image of one
 * surviving event at random and cross-fades to it. A failure at any step is logged and leaves the
 * current background unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using System.Net;


[Beebyte.Obfuscator.Skip]
public class LoginBackgroundEvent : MonoBehaviour
{
    [Beebyte.Obfuscator.Skip]
    public class LoginImageEvent
    {
        public string Codename { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// A non-empty list admits the listed Steam IDs whatever their region.
        /// </summary>
        public List<string> SteamID { get; set; }
        /// <summary>
        /// An empty list admits every region.
        /// </summary>
        public List<string> Regions { get; set; }
        public string ImageURL { get; set; }
    }

    public class IpInfo
    {
        public string Country { get; set; }
    }

    /// <summary>
    /// These are static so that the downloaded list and the country survive across instances and
    /// re-enables. An empty string means nothing has been fetched yet.
    /// </summary>
    private static string LastGatheredJson = string.Empty;
    private static string CountryCode = string.Empty;
    private static string CountryCodeAPI = "http://ipinfo.io";
    public Image backgroundImage;

    /// <summary>
    /// OnEnable runs before Start on the first enable, so this flag makes Start do the first check
    /// and OnEnable handle only later re-enables.
    /// </summary>
    private bool startedOnce = false;

    private List<LoginImageEvent> Events = new List<LoginImageEvent>();

    private void Start()
    {
        StartCoroutine(CheckBackgroundEvents());
        startedOnce = true;
    }

    private void OnEnable()
    {
        if (startedOnce)
        {
            StartCoroutine(CheckBackgroundEvents());
        }
    }

    private IEnumerator CheckBackgroundEvents(float timeout = 0.1f)
    {
        
        yield return new WaitForSeconds(timeout);

        // The list is downloaded only when nothing is cached. A failed download leaves the cache
        // empty, so the next enable tries again.
        if (LastGatheredJson == string.Empty)
        {
            Debug.Log("LoginBackgroundEvent.CheckBackgroundEvents trying to load new background events");
            var www = new WWW("http://media.publisher.example/heliborne/data/login_image.json");
            yield return www;
            if (www.error == null)
            {
                var backgroundEventsJson = www.text;
                LastGatheredJson = backgroundEventsJson;
                ProcessBackgroundEvents(LastGatheredJson);
            }
            else
            {
                Debug.LogError("LoginBackgroundEvent.CheckBackgroundEvents: error happened: '" + www.error + "'");
                LastGatheredJson = string.Empty;
            }
        }
        else
        {
            ProcessBackgroundEvents(LastGatheredJson);
        }
    }

    private void ProcessBackgroundEvents(string raw)
    {
        // This tests the cached static rather than raw; on the calls made here, the two hold the
        // same text.
        if (LastGatheredJson != string.Empty)
        {
            try
            {
                // The list is rebuilt on every call, because CheckIfHaveAnythingToShow removes
                // entries from it.
                Events = JsonConvert.DeserializeObject<List<LoginImageEvent>>(raw);
                if (Events.Count > 0)
                {
                    GetCountryCodeThenCheckIfhaveAnythingToShow();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("LoginBackgroundEvent.ProcessBackgroundEvents DeserializeObject error: " + e.ToString());
            }
        }
    }

    private void GetCountryCodeThenCheckIfhaveAnythingToShow()
    {
        // The country is fetched once per run, and later checks reuse it.
        if (CountryCode == string.Empty)
        {
            StartCoroutine(LookupCountryCode());
        }
        else
        {
            CheckIfHaveAnythingToShow();
        }
    }

    private IEnumerator LookupCountryCode()
    {
        {
            var ipInfo = new IpInfo();
            var ipInfoJson = string.Empty;
            // Downloaded in a coroutine, so frames keep running while the lookup is pending.
            var www = new WWW(CountryCodeAPI);
            yield return www;
            if (www.error == null)
            {
                ipInfoJson = www.text;
            }
            else
            {
                Debug.LogError("LoginBackgroundEvent.GetCountryCodeThenCheckIfhaveAnythingToShow caught: " + www.error);
            }
            // Disposed once the text has been copied out.
            www.Dispose();
            if (ipInfoJson != string.Empty)
            {
                var json = ipInfoJson;
                ipInfo = JsonConvert.DeserializeObject<IpInfo>(json);
                CountryCode = ipInfo.Country;
                CheckIfHaveAnythingToShow();
            }
            else
            {
                Debug.Log("LoginBackgroundEvent.GetCountryCodeThenCheckIfhaveAnythingToShow: error happened");
            }
        }
    }

    private void CheckIfHaveAnythingToShow()
    {
        Debug.Log("LoginBackgroundEvent.CheckIfHaveAnythingToShow before amount: " + Events.Count);
        var now = DateTime.UtcNow;
        // Together with the next line, keeps only events where StartTime <= now <= EndTime. For a
        // window of 10:00 to 12:00 UTC, a check at 11:00 keeps the event and a check at 12:30
        // removes it.
        Events.RemoveAll(e => e.StartTime > now);
        Events.RemoveAll(e => e.EndTime < now);

        var steamIdString = PhotonLauncher.Ref.GetSteamIdString();

        Debug.Log("Checking against steamId " + steamIdString + " and region '" + CountryCode + "'");

        // An event survives if the player's Steam ID is listed, or the country is listed, or the
        // region list is empty. With SteamID ["123"] and Regions ["DE"], player 123 in FR is kept
        // and player 456 in FR is removed.
        Events.RemoveAll(e =>
        {
            if (e.SteamID.Count > 0 && e.SteamID.Contains(steamIdString))
            {
                Debug.Log("Login image event " + e.Codename + " approved by Steam ID");
                return false;
            }
            else if (e.Regions.Count > 0 && e.Regions.Contains(CountryCode))
            {
                Debug.Log("Login image event " + e.Codename + " approved by region");
                return false;
            }
            else if (e.Regions.Count == 0)
            {
                Debug.Log("Login image event " + e.Codename + " approved for all regions");
                return false;
            }
            else
            {
                return true;
            }
        });

        if (Events.Count > 0)
        {
            // The int overload of Random.Range excludes the upper bound, so any index from 0 to
            // Count-1 can be picked.
            StartCoroutine(LoadLoginImage(Events[UnityEngine.Random.Range(0, Events.Count)].ImageURL, backgroundImage));
        }
        else
        {
            Debug.Log("No appropriate login image events to show");
        }
    }

    IEnumerator LoadLoginImage(string url, Image image)
    {
        var www = new WWW(url);
        var startTime = Time.time;
        // Polls every 0.05 s for at most 7 s, after which the request is treated as timed out.
        while (false == www.isDone && Time.time - startTime < 7f)
        {
            yield return new WaitForSeconds(0.05f);
        }
        if (www.isDone && www.error == null)
        {
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            var newSprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0, 0));
            StartCoroutine(FadeInImage(newSprite, image));
        }
        else
        {
            Debug.LogError("LoadLoginImage got error '" + www.error + "' or timed out after '" + (Time.time - startTime) + "' seconds while loading '" + url + "' image");
        }
    }

    IEnumerator FadeInImage(Sprite newSprite, Image image)
    {
        var fadeoutPeriod = 0.5f;
        var fadeoutTime = Time.time + fadeoutPeriod;

        while (Time.time < fadeoutTime)
        {
            var color = image.color;
            // Alpha moves by deltaTime/0.5 each frame, so a full fade from 1 to 0 takes about 0.5
            // s.
            color.a = Mathf.MoveTowards(color.a, 0f, 1f * Time.deltaTime / fadeoutPeriod);
            image.color = color;
            yield return null;
        }

        // overrideSprite shows the new image without replacing the Image's assigned sprite. Alpha
        // is then raised back toward 1 over the next 0.5 s.
        image.overrideSprite = newSprite;
        var fadeinTime = Time.time + fadeoutPeriod;

        while (Time.time < fadeinTime)
        {
            var color = image.color;
            color.a = Mathf.MoveTowards(color.a, 1f, 1f * Time.deltaTime / fadeoutPeriod);
            image.color = color;
            yield return null;
        }
    }
}
