/*
 * Runs the main-menu login screen. On start it runs separate coroutines that fetch the build
 * version, the server list and the tutorial links from web endpoints, and it listens to
 * PhotonLauncher and the aerodrome initializer for connection and hangar state.
 * UpdateDefaultLoginFields reveals the login controls only once the version check has passed or
 * given up and the hangar is loaded. Whichever of these finishes last opens that gate, and the
 * first time it opens, any command-line or Discord join request is forwarded. The chosen server is
 * kept in PlayerPrefs and in the static ServerNameToAddress map, which is rebuilt from a
 * comma-separated list of name-address pairs. The screen switches between login, lobby and loading
 * on the launcher's disconnect, loading and lobby-joined events, together with the hangar-loaded
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main menu login screen: version check, server list and connection status.
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class GUIControl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; a second instance replaces the first after logging an
    /// error.
    /// </summary>
    public static GUIControl Instance { get; private set; }
    public bool IsDeveloperServer = false;
#pragma warning disable 414
    GameObject HangarMapObject;
#pragma warning restore 414

    [Space(10)]
    public GameObject loginScreen;
    public GameObject lobbyScreen;

    [Header("Фоны, которые надо включать-выключать при переходе в ангар")]
    public GameObject[] backgrounds;

    public GameObject loginButton;
    public GameObject localLoginButton;
    public InputField loginField;
    public InputField passField;
    public UnityEngine.UI.Text onlineAmount;
    public UnityEngine.UI.Text roomsAmount;

    #region Login/Registration

    public GameObject authenticateFailedPanel;
    public GameObject wrongPassword;
    public GameObject retrievingInfoPanel;
    public Text retrievingInfoText;
    public GameObject versionCheckFailedPanel;
    public GameObject versionIsFinePanel;
    public GameObject versionIsWrongPanel;
    public GameObject cannotConnectToSteam;

    #endregion
    public GameObject controllersNote;
    public UnityEngine.UI.Text controllersNoteText;
    public EventPanel EventPanel;
    public PatchPanel PatchPanel;

    public GameObject tillPlaytest;
    public UnityEngine.UI.Text tillPlaytestText;

    [SerializeField]
    private GameObject LoadingScreenPrefab;
    [SerializeField]
    private TutorialGUI TutorialScreen;

    [SerializeField]
    private GameObject[] NewLinksIcons;

    /// <summary>
    /// Static, so it outlives this screen; RebuildServerList clears and refills it from
    /// serverRawInfo on each rebuild that has data.
    /// </summary>
    public static Dictionary<string, string> ServerNameToAddress = new Dictionary<string, string>();

    //----------------
    [Header("ПАРАМЕТРЫ БИЛДА")]
    public string current_version = "0.44.1";

    string PlayerName;
    /// <summary>
    /// Static, so the join requests in ReadyToConnect are forwarded only once per process, even if
    /// this screen is created again.
    /// </summary>
    static bool firstLaunch = false;

    /// <summary>
    /// Counts failed version requests; it is reset to zero when retries run out or when the server
    /// answers with an HTML page.
    /// </summary>
    int versionCheckTries = 0;
    bool versionOk = false;//used so we cant get through login if our version does not meet server requirements
    DateTime playtestDate;

    /// <summary>
    /// Saved login hash read from PlayerPrefs; only whether it is empty decides how the password
    /// field is filled.
    /// </summary>
    string hash = string.Empty;
    //Related to current server version check
    int maxVersionChecks = 4; // number of connections to web-server

    /// <summary>
    /// True only after UpdateDefaultLoginFields has passed all its gates and shown the login
    /// button; false while no instance exists.
    /// </summary>
    public static bool IsLoginPossible { get { return Instance != null && Instance.loginButton.activeSelf; } }

    //----------------
    #region Servers List

    public GameObject serverButtonPrefab;
    public GameObject serverButtonPanel;
    
    //How much times GUIControl tries to reach required file at the server
    int serverTries = 0;

    //Raw info about servers (also need to store this text when user selects different server)
    public string serverRawInfo = string.Empty;

    //Please note: Servers, once have been built into game, cannot be added/removed or being renamed. Only IPs can be changed.

    [HideInInspector]
    public string CurrentServerName;

    [HideInInspector]
    public string CurrentServerAddress;

    /// <summary>
    /// Set when the aerodrome reports Loaded; it gates the local-login button, the login fields and
    /// the switch to the lobby screen.
    /// </summary>
    bool hangarLoaded = false;

    bool serverChoosed = true;

    #endregion

    void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("Multiple GUIControl objects!");
        }

        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;

        // The launcher may already be gone during teardown, so listeners are removed only if it
        // still exists; left in place, its events would keep calling this destroyed component.
        if (PhotonLauncher.Ref != null)
        {
            PhotonLauncher.Ref.GameWasDisconnected.RemoveListener(OnGameWasDisconnected);
            PhotonLauncher.Ref.LoadingWasStarted.RemoveListener(OnLoadingWasStarted);
            PhotonLauncher.Ref.LobbyWasJoined.RemoveListener(OnLobbyWasJoined);
        }
    }

    void Start()
    {
        //hide cannot connect to steam
        cannotConnectToSteam.SetActive(false);
        // The status area starts in the retrieving state until CheckVersionCoroutine picks the
        // final panel.
        retrievingInfoPanel.SetActive(true);
        versionCheckFailedPanel.SetActive(false);
        wrongPassword.SetActive(false);

        // New-link badges stay hidden until GatherTutorialLinks decides whether any link is new.
        for (int i = 0, imax = NewLinksIcons.N(); i < imax; ++i)
        {
            NewLinksIcons[i].SetActiveWithTest(false);
        }

        if (PhotonLauncher.Ref.AreControllersConnected())
        {
            controllersNote.SetActive(true);
            controllersNoteText.text = string.Format(Localization.Get("Menu.ControllerDetected"), GameKey.GetButtonStartingWithJoystick("Open Menu"));
        }
        else
        {
            controllersNote.SetActive(false);
        }

        // Invoke finds the method by its name string, so renaming CheckVersion requires changing
        // this string too.
        this.Invoke("CheckVersion", 0.15f);

        Debug.Log("GUIControl started");

        this.StartCoroutine(GatherTutorialLinks());
        // Runs alongside the version check; both end in UpdateDefaultLoginFields, which only acts
        // once versionOk and hangarLoaded are both set.
        this.StartCoroutine(LoadServerList(0.1f));

        Debug.Log("Steam language = " + PhotonLauncher.Ref.GetSteamLanguage());

        // Also called by name, so the string must match the method name.
        this.Invoke("LoadLanguageList", 0.5f);

        //hangar loading notifier
        Singleton<AerodromeInitializator>.Instance.SubscribeOnAerodromeStateChanged(OnAerodromeStateChanged);

        //setup connection status callbacks
        PhotonLauncher.Ref.GameWasDisconnected.AddListener(OnGameWasDisconnected);
        PhotonLauncher.Ref.LoadingWasStarted.AddListener(OnLoadingWasStarted);
        PhotonLauncher.Ref.LobbyWasJoined.AddListener(OnLobbyWasJoined);

        // Launcher events may have fired before this object subscribed, so the current state is
        // replayed here with the same priority: disconnected first, then loading, then lobby
        // joined with the hangar loaded.
        if (PhotonLauncher.Ref.IsDisconnected)
        {
            OnGameWasDisconnected();
        }
        else if (PhotonLauncher.Ref.IsLevelLoading)
        {
            OnLoadingWasStarted();
        }
        else if (PhotonLauncher.Ref.IsLobbyJoined && IsHangarLoaded())
        {
            OnHangarWasLoaded();
        }
    }

    void OnGameWasDisconnected()
    {
        ShowLoginScreen();
    }

    void OnLoadingWasStarted()
    {
        ShowLoading();
    }

    void OnLobbyWasJoined()
    {
        // Lobby and hangar can finish in either order; this covers the lobby finishing last, and
        // OnAerodromeStateChanged covers the hangar finishing last.
        if (IsHangarLoaded())
        {
            OnHangarWasLoaded();
        }
    }

    void OnHangarWasLoaded()
    {
        Singleton<GeforceHighlightsManager>.Instance.RequestPermissions();
        ShowLobbyScreen();
    }

    /// <summary>
    /// Loads fresh copy of Localization languages and displays them for testing
    /// </summary>
    void LoadLanguageList()
    {
        // Debug only: without GameSettings.TestLanguages the test panel is left untouched.
        if (GameSettings.TestLanguages)
        {
            // Old buttons are removed first so a repeated call does not duplicate entries.
            foreach (Transform child in testLanguagePanel.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (var langCode in Localization.GetAvailableLanguages())
            {
                //instantiate language pref and turn it into variable
                GameObject g = (GameObject)Instantiate(testLanguagePrefab, Vector3.zero, Quaternion.identity);
                //set it's parent to our panel
                g.transform.SetParent(testLanguagePanel.transform, false);
                // A per-iteration copy, so each button's listener switches to its own language
                // code.
                string langcode = langCode;
                g.transform.Find("Text").GetComponent<Text>().text = "" + langcode;
                //set button's message to button itself
                g.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Debug.Log("lang button clicked, switching to " + langcode);
                        SwitchLanguage(langcode);
                    });
            }
        }
    }

    //Call Coroutine version check on the web version
    void CheckVersion()
    {
        StartCoroutine(CheckVersionCoroutine(current_version, 0.1f));
    }

    private IEnumerator CheckVersionCoroutine(string version, float timeout = 0.1f)
    {
        // The first call waits 0.1 s; retries pass 1 s.
        yield return new WaitForSeconds(timeout);
        Debug.Log("CheckVersionCoroutine trying to check version");
        WWW www = new WWW("http://media.selvolor.com/heliborne/alpha_version.php"); // get file .php with version
        yield return www; // waiting file load

        //check for www error

        //www.text -- получение строки с файла

        if (www.error == null)
        {
            //check if we get something from wev server in www.text

            string serverVersion = www.text;
            Debug.Log("Got version text = '" + serverVersion + "'");

            Debug.Log("Compare build '" + version + "' to web '" + serverVersion + "'");
            //compare vertions
            if (serverVersion.StartsWith("<!DOCTYPE html>"))
            {
                // An HTML page instead of a version string is treated as a broken endpoint rather
                // than a version mismatch, so login is let through with the failure panel shown.
                versionCheckTries = 0;
                Debug.LogError("Server response is failed!");
                versionCheckFailedPanel.SetActive(true);
                versionOk = true; // so player won't be stuck
                UpdateDefaultLoginFields();
            }
            else if (!CheckBuildVersion(version, serverVersion))
            {
                // On a mismatch versionOk stays false, so UpdateDefaultLoginFields keeps returning
                // early, the login button stays hidden and only the wrong-version panel shows.
                Debug.Log("Compare failed");
                cannotConnectToSteam.SetActive(false);
                retrievingInfoPanel.SetActive(false);
                versionCheckFailedPanel.SetActive(false);
                versionIsFinePanel.SetActive(false);
                versionIsWrongPanel.SetActive(true);
            }
            else
            {
                Debug.Log("Compare succeed");
                versionOk = true; // yep!
                UpdateDefaultLoginFields();
                cannotConnectToSteam.SetActive(false);
                retrievingInfoPanel.SetActive(false);
                versionCheckFailedPanel.SetActive(false);
                versionIsFinePanel.SetActive(true);
                versionIsWrongPanel.SetActive(false);
            }
        }
        else
        {
            cannotConnectToSteam.SetActive(false);
            versionCheckFailedPanel.SetActive(false);
            retrievingInfoPanel.SetActive(false);
            versionIsFinePanel.SetActive(false);
            versionIsWrongPanel.SetActive(false);
            // With maxVersionChecks at 4, failures 1 to 3 schedule a retry and the fourth gives
            // up, so at most four requests are made per cycle.
            ++versionCheckTries;

            if (versionCheckTries < maxVersionChecks) //if less than max tries, try again after second on coroutine
            {
                Debug.LogError("CheckVersionCoroutine: try #" + versionCheckTries + ", cant retrieve version number! Error: '" + www.error + "' Trying again in 1 second!");
                retrievingInfoPanel.SetActive(true);
                // Each retry adds one dot to the status text as a visible progress hint.
                retrievingInfoText.text += ".";
                // A new coroutine with a 1 second delay is started instead of looping in this one.
                StartCoroutine(CheckVersionCoroutine(version, 1f));
            }
            else //else allow player to login anyway with warning message
            {
                versionCheckTries = 0;
                Debug.LogError("CheckVersionCoroutine: try #" + versionCheckTries + ", all checks failed, stopping");
                // After the last failure the check is skipped: versionOk is forced to true and the
                // failure panel is shown.
                versionCheckFailedPanel.SetActive(true);
                versionOk = true;// so player won't be stuck
                UpdateDefaultLoginFields();
            }
        }
    }

    //True if server version is bigger or equal than ours
    public static bool CheckBuildVersion(string ourVersion, string serverVersion)
    {
        var ourNumerals = ourVersion.Split('.');
        var serverNumerals = serverVersion.Split('.');

        // Stays true when every compared part is equal.
        bool result = true;

        for (int i = 0, imax = serverNumerals.Length; i < imax; ++i)
        {
            if (i >= ourNumerals.Length)
            {//our lenght is less than server lenght, failed
                Debug.LogError("Error while comparing '" + ourVersion + "' to '" + serverVersion + "', second version lenght is " +
                    imax + " while first version length is " + ourNumerals.Length);

                result = false;
                break;
            }

            int ourNumeral = 0;

            if (!int.TryParse(ourNumerals[i], out ourNumeral))
            {
                Debug.LogError("Error while parsing our version '" + ourVersion + "', numeral #" + i);
                result = false;
                break;
            }

            int serverNumeral = 1;

            if (!int.TryParse(serverNumerals[i], out serverNumeral))
            {
                Debug.LogError("Error while parsing server version '" + serverVersion + "', numeral #" + i);
                result = false;
                break;
            }
            if (ourNumeral > serverNumeral)
            {//our main version is greater than server -- we are definitely newer
                result = true;
                break;
            }
            else if (serverNumeral > ourNumeral)
            {//our main version is less than server -- we are definitely oldify
                result = false;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Expects six comma-separated integers in DateTime constructor order (year, month, day, hour,
    /// minute, second) and stores them as a UTC time in playtestDate. An empty reply or any
    /// non-integer part leaves playtestDate unchanged.
    /// </summary>
    IEnumerator CheckPlaytestDateCoroutine()
    {
        WWW www = new WWW("http://media.selvolor.com/heliborne/alpha_playtest.php"); // get file .php with time

        yield return www; // waiting file load

        if (www.error == null)
        {
            string playTestDate = www.text;
            Debug.Log("Got playtest text = '" + playTestDate + "'");

            if (playTestDate != string.Empty)
            {
                var timeparts = playTestDate.Split(',');
                int[] codedTimeParts = new int[6];
                bool failed = false;

                for (int i = 0, imax = 6; i < imax; ++i)
                {
                    int timepart;
                    if (!int.TryParse(timeparts[i], out timepart))
                    {
                        timepart = 7;
                        failed = true;
                        Debug.Log("failed to decode timepart " + timeparts[i] + "");
                        break;
                    }
                    else
                    {
                        codedTimeParts[i] = timepart;
                    }
                }

                if (!failed)
                {
                    playtestDate = new DateTime(codedTimeParts[0], codedTimeParts[1], codedTimeParts[2],
                        codedTimeParts[3], codedTimeParts[4], codedTimeParts[5], DateTimeKind.Utc);

                    Debug.Log("playtest date time UTC: " + playtestDate);
                }
            }
        }
        else
        {
            Debug.Log("No playtests designated");
        }
    }

    //Loads server list from web and updates login fields
    IEnumerator LoadServerList(float waitTime = 0.1f)
    {
        yield return new WaitForSeconds(waitTime);
        Debug.Log("LoadServerList trying to load server list");
        WWW www = new WWW("http://media.selvolor.com/heliborne/alpha_servers.php"); // get file .php with server list
        yield return www; // waiting file load

        // The saved choice is restored and pushed to the launcher before the response is examined,
        // so even a failed download keeps the last-used server.
        CurrentServerName = PlayerPrefs.GetString("Login.ServerName", string.Empty);
        CurrentServerAddress = PlayerPrefs.GetString("Login.ServerAddress", string.Empty);

        PhotonLauncher.SetServerAddress(CurrentServerAddress, CurrentServerName);


        //check for www error
        if (www.error == null)
        {
            Debug.Log("LoadServerList: Got servers text = '" + www.text + "'");

            //check is server send us an error html page
            if (www.text != null && www.text.StartsWith("<!DOCTYPE html>"))
            {
                // On an error page the list is rebuilt from whatever serverRawInfo already holds,
                // which is empty unless a value was serialized with the scene.
                RebuildServerList();
                UpdateDefaultLoginFields();
            }

            else//not 404 page from servresolver
            {
                serverRawInfo = www.text;

                if (serverRawInfo != string.Empty)
                {
                    RebuildServerList();
                    UpdateDefaultLoginFields();
                }
                else
                {
                    // An empty reply has already overwritten serverRawInfo, but the buttons and
                    // the current server are left as they are.
                    Debug.LogError("LoadServerList: server list is empty!");
                    //leave as is
                }
            }
        }
        else // failed
        {
            // Shares maxVersionChecks with the version check, so the list is requested at most
            // four times before falling back.
            ++serverTries;

            if (serverTries < maxVersionChecks) //if was less than max version check times, try again after second on coroutine
            {
                Debug.LogError("LoadServerList: Cant retrieve server list! Trying again in 1 second!");
                StartCoroutine(LoadServerList(1f));
            }
            else //else allow player to login anyway with warning message
            {
                Debug.LogError("LoadServerList: Stopping retrieving server list, lets try process default servers");

                serverTries = 0;

                //apply default version
                if (serverRawInfo != string.Empty)
                {
                    RebuildServerList();
                    UpdateDefaultLoginFields();
                }
                else
                {
                    Debug.LogError("LoadServerList: server list is empty!");
                    //leave as is
                }
            }
        }
    }

    /// <summary>
    /// Persists the choice so LoadServerList restores it on the next launch, then rebuilds the
    /// buttons so the '* ' marker moves to the chosen server.
    /// </summary>
    public void SelectServer(string name, string ipAddress)
    {
        CurrentServerName = name;
        CurrentServerAddress = ipAddress;

        PlayerPrefs.SetString("Login.ServerName", CurrentServerName);
        PlayerPrefs.SetString("Login.ServerAddress", CurrentServerAddress);

        PhotonLauncher.SetServerAddress(CurrentServerAddress, CurrentServerName);

        RebuildServerList();
    }

    /// <summary>
    /// sets up serverlist elements and adjusts IP addresses
    /// </summary>
    void RebuildServerList()
    {
        //destroy all previous objects of serverlist

        foreach (Transform child in serverButtonPanel.transform)
        {
            // Destroy takes effect at the end of the frame, so the old buttons are still children
            // for the rest of this call.
            Destroy(child.gameObject);
        }

        // An empty raw list leaves the panel empty and keeps the current selection and the name
        // map untouched.
        if (serverRawInfo != string.Empty)
        {
            bool isOldServerPresent = false;
            ServerNameToAddress.Clear();

            //split up data by ,
            var servers = serverRawInfo.Split(',');

            // Entries are separated by ',' and name from address by '-': for 'A-hostA,B-hostB' two
            // buttons, labelled A and B, are made. Only the first two '-' pieces are read, so a
            // name or address containing '-' gets cut.
            foreach (var serverInfo in servers)
            {
                //split by -

                var servInfo = serverInfo.Split('-');

                var servername = servInfo[0];
                var serveraddress = servInfo[1];

                Debug.Log("RebuildServerList: server " + servername + " to " + serveraddress);
                ServerNameToAddress.Add(servername, serveraddress);

                // With no saved server the first entry becomes current; isOldServerPresent stays
                // false, so the fallback below picks that same first entry again.
                if (CurrentServerName == string.Empty) //if invalid last server name, choose first in row
                {
                    CurrentServerName = servername;
                    CurrentServerAddress = serveraddress;

                    PhotonLauncher.SetServerAddress(CurrentServerAddress, CurrentServerName);

                }
                else if (CurrentServerName == servername)//if server from our last server name presents in the list
                {
                    isOldServerPresent = true;
                    // The saved name is kept, but a changed address from the list replaces the
                    // stored one, so players follow a known server to its new address.
                    if (CurrentServerAddress != serveraddress)//if addresses are different?
                    {
                        //if they are differrent, need to save that to disk, so player will update his current host name
                        CurrentServerAddress = serveraddress;
                        PlayerPrefs.SetString("Login.ServerAddress", CurrentServerAddress);
                        Debug.Log("RebuildServerList: server address for default server '" + CurrentServerName + "' changed to '" + CurrentServerAddress + "'");
                        PhotonLauncher.SetServerAddress(CurrentServerAddress, CurrentServerName);
                    }
                }

                //instantiate serverbutton pref and turn it into variable
                GameObject g = (GameObject)Instantiate(serverButtonPrefab, Vector3.zero, Quaternion.identity);
                //set it's parent to our panel
                g.transform.SetParent(serverButtonPanel.transform, false);
                // The current server's label gets a '* ' prefix; SelectServer rebuilds the list to
                // move it.
                g.transform.Find("Text").GetComponent<Text>().text = "" + (CurrentServerName == servername ? "* " : string.Empty) + servername;
                //set button's message to button itself
                g.GetComponent<Button>().onClick.AddListener(() => { SelectServer(servername, serveraddress); });
            }

            // The saved name is missing from the list, so the first entry is taken. This fallback
            // is not written to PlayerPrefs; only SelectServer saves a choice.
            if (!isOldServerPresent)//if server was not present in the list
            {
                //change to first server
                var servers2 = serverRawInfo.Split(',');
                var firstServer = servers2[0];
                var servInfo2 = firstServer.Split('-');
                var servername2 = servInfo2[0];
                var serveraddress2 = servInfo2[1];

                Debug.Log("RebuildServerList: old server name '" + CurrentServerName + "' was not present, selecting new server name " + servername2);

                CurrentServerName = servername2;
                CurrentServerAddress = serveraddress2;
                PhotonLauncher.SetServerAddress(CurrentServerAddress, CurrentServerName);

                foreach (Transform child in serverButtonPanel.transform)
                {
                    // Only exact unprefixed labels match, so a button already marked does not get
                    // a second prefix.
                    if (child.Find("Text").GetComponent<Text>().text == CurrentServerName)
                    {
                        child.Find("Text").GetComponent<Text>().text = "* " + CurrentServerName;
                    }
                }
            }
        }
    }

    [Beebyte.Obfuscator.Skip]
    public class TutorialLinks
    {
        public List<TutorialLink> Links;
    }

    [Beebyte.Obfuscator.Skip]
    public class TutorialLink
    {
        public string LangCode { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public DateTime AvailableFrom { get; set; }

        public bool IsAvailable()
        {
            // Compares against UTC now, so AvailableFrom is read as a UTC time.
            return AvailableFrom < DateTime.UtcNow;
        }

        public bool IsNew(DateTime lastTime)
        {
            // Strictly later than lastTime, so a link that became available exactly at lastTime is
            // not new.
            return lastTime < AvailableFrom;
        }
    }

    public TutorialLinks tutorialLinks { get; private set; }

    IEnumerator GatherTutorialLinks()
    {
        WWW www = new WWW("http://media.selvolor.com/heliborne/data/tutorial_links.json");
        yield return www;

        // Cleared first, so a network error or an empty body leaves null, and the badges below are
        // set from that.
        tutorialLinks = null;
        if (www.error == null)
        {
            var jsonString = www.text;
            if (!string.IsNullOrEmpty(jsonString))
            {
                tutorialLinks = Newtonsoft.Json.JsonConvert.DeserializeObject<TutorialLinks>(jsonString);
            }
        }
        else
        {
            Debug.Log("GatherTutorialLinks got www.error: " + www.error);
        }

        bool exist = TutorialsGUI.AreNewLinksExist(tutorialLinks);
        for (int i = 0, imax = NewLinksIcons.N(); i < imax; ++i)
        {
            NewLinksIcons[i].SetActiveWithTest(exist);
        }
    }

    /// <summary>
    /// playtestDate defaults to DateTime.MinValue, so the countdown stays hidden until a date has
    /// been loaded.
    /// </summary>
    void UpdateTillPlayTest()
    {
        var now = System.DateTime.UtcNow;

        if (now < playtestDate)
        {
            tillPlaytest.SetActive(true);
            var timespan = playtestDate.Subtract(System.DateTime.UtcNow);
            // Whole days come first, then the remainder: 1 day 2 h 3 min 4 s shows as 01, the
            // short day label, then 02:03:04. Day counts above 99 print with more digits.
            var txt = string.Format("{0:00} " + Localization.Get("Lobby.DayShort") + " {1:00}:{2:00}:{3:00}", (int)timespan.TotalDays, timespan.Hours, timespan.Minutes, timespan.Seconds);
            tillPlaytestText.text = txt;
        }
        else
        {
            tillPlaytest.SetActive(false);
        }
    }

    //Called after we load objectives from web or the timer has ended, updates current server name, parameters on screen etc
    void UpdateDefaultLoginFields()
    {
        // The local-login button follows hangarLoaded alone, before the other gates are checked.
        localLoginButton.SetActiveWithTest(hangarLoaded);

        if (!hangarLoaded)
        {//ввод в ангар еще не прогружен, так что нет смысла что либо масштабировать
            return;
        }
        //если мы прошли версию и уже выбрали сервер или время вышло

        if (!versionOk || !serverChoosed)
        {
            // Both a settled version check and a chosen server are needed before the login button
            // appears.
            return;
        }

        if (!PhotonLauncher.Ref.steamMode)
        {
            loginField.gameObject.SetActive(true);
            passField.gameObject.SetActive(true);

            hash = PlayerPrefs.GetString("Login.Hash", string.Empty);

            // Only whether a hash is saved matters: with one, the password field gets filler text
            // instead of being left empty.
            if (hash == string.Empty)
            {
                passField.text = string.Empty;
            }
            else
            {
                passField.text = "737";
            }

            //if we started game using steam, try login using steam
            if (PhotonLauncher.Ref != null && PhotonLauncher.Ref.steamMode)
            {
                UpdateSteamLoginFields();
            }
            else
            {
                // Restores the last typed name from PlayerPrefs.
                PlayerName = PlayerPrefs.GetString("Login.Name", string.Empty);
                loginField.text = PlayerName;
            }
        }

        loginButton.SetActiveWithTest(true);

        //auto connect
        ReadyToConnect();
    }

    /// <summary>
    /// Runs once per process because of the static flag. A '+connect_lobby &lt;id&gt;' pair joins
    /// that lobby. Otherwise a single '+connect&lt;secret&gt;' token passes the text after
    /// '+connect' as a join secret, so '+connectabc' gives 'abc'. Otherwise a non-empty secret
    /// popped from DiscordRichPresence is used.
    /// </summary>
    void ReadyToConnect()
    {
        if (!firstLaunch)
        {
            firstLaunch = true;

            //+connect_lobby 109775241993858036
            //+connect 203.0.113.33:1111
            //steam://joinLobby/287270/109775241993858036
            //joinLobby/287270/109775241993858036

            var args = System.Environment.GetCommandLineArgs();

            var steamconnect = string.Empty;
            var heliconnect = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                // Checked before the StartsWith test because '+connect_lobby' also starts with
                // '+connect'; the lobby id is the next argument, and a later match overwrites an
                // earlier one.
                if (args[i] == "+connect_lobby") // Есть аргумент
                {
                    steamconnect = args[i + 1];
                }
                else if (args[i].StartsWith("+connect"))
                {
                    heliconnect = args[i];
                }
            }

            if (steamconnect != string.Empty)
            {
                PhotonLauncher.Ref.ExternalRequestToJoinSteamLobby(steamconnect);
            }
            else if (heliconnect != string.Empty)
            {
                var secret = heliconnect.Substring("+connect".Length);
                PhotonLauncher.Ref.ExternalRequestToJoinSecret(secret);
            }
            else
            {
                var secret = DiscordRichPresence.Instance.PopSecret();
                if (secret != string.Empty)
                {
                    PhotonLauncher.Ref.ExternalRequestToJoinSecret(secret);
                }
            }
        }
    }

    void UpdateSteamLoginFields()
    {
        PlayerName = PhotonLauncher.Ref.GetSteamName(); // имя из стим
        loginField.text = PlayerName;
    }

    public void ShowLoading()
    {
        // An existing loading screen is reused, so repeated loading events do not spawn a second
        // one; the login and lobby screens are hidden while it shows.
        if (null == LoadingScreen)
        {
            lobbyScreen.SetActiveWithTest(false);
            loginScreen.SetActiveWithTest(false);

            var loadingGUI = ObjectPoolExtensions.Spawn(LoadingScreenPrefab);
            LoadingScreen = loadingGUI.GetComponent<LoadingGUI>();
            LoadingScreen.Activate();
        }
    }

    // login + server GUI
    public void ShowLoginScreen()
    {
        if (lobbyScreen.activeSelf)
        {
            lobbyScreen.SetActive(false);
        }

        if (!loginScreen.activeSelf)
        {
            loginScreen.SetActive(true);
        }
    }

    // join aerodrom GUI
    public void ShowLobbyScreen()
    {
        if (loginScreen.activeSelf)
        {
            loginScreen.SetActive(false);
        }

        if (!lobbyScreen.activeSelf)
        {
            Debug.Log("Start showing lobbyScreen");
            lobbyScreen.SetActive(true);
        }
    }

    public bool IsLobbyScreen()
    {
        return lobbyScreen.activeSelf;
    }

    private LoadingGUI LoadingScreen;

    public void SwitchLanguage(string lang)
    {
        Debug.Log("switching language to " + lang);
        // Sets the language through the launcher, then refreshes the patch panel, the event panel
        // and the controller note by hand; the note's text is built here with a key name inserted,
        // not from a plain tag.
        PhotonLauncher.TrySetLanguage(lang);
        //no need to set text in dropdown, or save to file references to dropdown

        PatchPanel.LanguageSwitched();
        EventPanel.LanguageSwitched();

        controllersNoteText.text = string.Format(Localization.Get("Menu.ControllerDetected"), GameKey.GetButtonStartingWithJoystick("Open Menu"));
    }

    public GameObject testLanguagePanel;
    public GameObject testLanguagePrefab;


    [Beebyte.Obfuscator.Skip]
    public class LocalizationString
    {
        public string LangCode { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Lookup order is the requested code (the current language when null), then
        /// Localization.DefaultEnglish, then an empty string. With entries only for German and the
        /// default English, asking for French returns the English text.
        /// </summary>
        public static string LookForText(List<LocalizationString> list, string languageCode = null)
        {
            if (languageCode == null)
            {
                languageCode = Localization.CurrentLanguage;
            }

            var found = list.Find(d => d.LangCode == languageCode);

            if (found == null)
            {
                found = list.Find(d => d.LangCode == Localization.DefaultEnglish);
                if (found == null)
                {
                    return string.Empty;
                }
            }

            return found.Text;
        }
    }

    public void SetLogin(string playerName)
    {
        PlayerName = playerName;
    }

    public void SetPassword(string npass)
    {
        Debug.LogError("Not implemented");
        hash = string.Empty;
    }

    public void TryLogin()
    {
        // Login needs both a server name and an address, which LoadServerList, RebuildServerList
        // or SelectServer provide.
        if (CurrentServerName == string.Empty || CurrentServerAddress == string.Empty)
        {

            Debug.LogError("TryLogin: no server name or no server address specified! Current server name = '" + CurrentServerName + "' address = '" + CurrentServerAddress + "'");
            return;
        }

        // Only a false result shows the Steam failure panel and hides the status panels; a true
        // result leaves the panels unchanged here.
        if (!PhotonLauncher.TryLoginSteam())
        {
            cannotConnectToSteam.SetActive(true);
            versionCheckFailedPanel.SetActive(false);
            retrievingInfoPanel.SetActive(false);
            versionIsFinePanel.SetActive(false);
            versionIsWrongPanel.SetActive(false);
        }
    }

    public void TryLocalLogin()
    {
        PhotonLauncher.TryLoginLocal();
    }

    public void WrongPasswordOrLogin()
    {
        wrongPassword.SetActive(true);
    }

    public void OpenDownloadLink()
    {
        Application.OpenURL("http://nornerix.com/builds/");
    }

    public void AuthenticateFailed()
    {
        authenticateFailedPanel.SetActive(true);
    }

    public void AuthenticateVersionFailed()
    {
        Debug.Log("GUIControl AuthenticateVersionFailed");
        cannotConnectToSteam.SetActive(false);
        retrievingInfoPanel.SetActive(false);
        versionCheckFailedPanel.SetActive(false);
        versionIsFinePanel.SetActive(false);
        versionIsWrongPanel.SetActive(true);
    }

    public void AuthenticateSuccess()
    {
        cannotConnectToSteam.SetActive(false);
        retrievingInfoPanel.SetActive(false);
        versionCheckFailedPanel.SetActive(false);
        versionIsFinePanel.SetActive(false);
        versionIsWrongPanel.SetActive(false);
        authenticateFailedPanel.SetActive(false);
    }

    public void GoQuit()
    {
        PhotonLauncher.QuitGame();
    }

    public bool IsHangarLoaded()
    {//if not loaded, check was not performed
        return hangarLoaded;
    }

    /// <summary>
    /// Runs on every state change: the login fields are refreshed each time, but the flag is set,
    /// and the lobby possibly shown, only on Loaded.
    /// </summary>
    private void OnAerodromeStateChanged(AerodromeInitializator instance, AerodromeInitializator.State state)
    {
        if(state == AerodromeInitializator.State.Loaded)
        {
            hangarLoaded = true;

            Debug.Log("GUIControl hangar loaded");

            // The lobby was joined already, so the hangar finished last and the lobby screen is
            // shown now.
            if (PhotonLauncher.Ref.IsLobbyJoined)
            {
                OnHangarWasLoaded();
            }
        }

        //check for lobbyjoined, and login
        UpdateDefaultLoginFields();
    }
}
