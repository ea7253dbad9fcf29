/*
 * Shows the in-match combat chat: incoming text is stripped of rich-text tags, wrapped in colour
 * markup chosen by sender type and spawned as pooled Text rows, with the oldest row recycled past
 * a history limit. Each new message shows the chat and restarts a timer that fades it out after a
 * pause unless the input is focused or the room is waiting. Ending an edit with the send key down
 * submits through the player object, otherwise the field is unfocused after 0.02 s. LocalMode must
 * be called before Start to skip input wiring and mode switching; timestamps refresh every 10
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class ChatHUD : MonoBehaviour {
    [SerializeField] private InputField ChatField;
    public GameObject ChatMessageRoot;
    [Space(10)]
    [SerializeField] private GameObject ChatMessagePrefab;
    [Space(10)]
    [SerializeField] private Color AllyNicknameColor = Color.white;
    [SerializeField] private Color EnemyNicknameColor = Color.white;
    [SerializeField] private Color DevNicknameColor = Color.white;
    [SerializeField] private Color AllMessageColor = Color.white;
    [SerializeField] private Color TeamMessageColor = Color.white;
    [Space(10)]
    [SerializeField] private GameObject ChatModeAll;
    [SerializeField] private GameObject ChatModeTeam;
    [Space(10)]
    [SerializeField] private GameObject ChatObject;
    [Space(10)]
    [SerializeField] private int ChatHistoryMax = 45;
    [SerializeField] private float ChatHideSeconds = 10f;
    [SerializeField] private float OpacityTime = 2f;
    /// <summary>
    /// Built once, on the first hide, and reused, so later changes to ChatHideSeconds are not
    /// picked up.
    /// </summary>
    WaitForSeconds ChatHidePause;
    Coroutine HideChatRoutine;
    bool IsTeamChat;
    bool IsLocalMode;
    CanvasGroup CanvasGroup;

    List<CombatChatMessage> CombatChatTextMessages = new List<CombatChatMessage>();
    /// <summary>
    /// Pairs the formatted message with its Text row and the local time it arrived.
    /// </summary>
    private class CombatChatMessage
    {
        public Text UI;
        private string Message;
        private DateTime TimeRecieved;
        public CombatChatMessage(string message, Text text)
        {
            Message = message;
            UI = text;
            TimeRecieved = DateTime.Now;
        }
        private string GetTextWithTimestamp()
        {
            var timeSinceRecieved = DateTime.Now.Subtract(TimeRecieved);
            // Shows time since arrival as hours:minutes, e.g. 1 h 5 min gives 01:05; hours come
            // from TotalHours, so 25 h shows as 25:00.
            return string.Format("{0:00}:{1:00}", (int)timeSinceRecieved.TotalHours, timeSinceRecieved.Minutes) + " " + Message;
        }
        public void UpdateText()
        {
            // The setting is read on each call, so toggling it applies at the next refresh.
            if (GameSettings.CombatChatTimestamp) UI.text = GetTextWithTimestamp();
            else UI.text = Message;
        }
    }

    public bool ChatEnabled { get; private set; }

    public void LocalMode() {
        IsLocalMode = true;
    }
    
    public void TriggerMessageAdd() {
        ShowChat();
        HideChatAfterPause();
    }
    
    public void AddMessage(string nickname, string message, bool isAlly, bool isTeam, bool isDev) {
        if (CombatChatTextMessages.Count > ChatHistoryMax)
        {
            CombatChatMessage message1 = CombatChatTextMessages[0];
            CombatChatTextMessages.RemoveAt(0);
            message1.UI.gameObject.Recycle();
        }

        string finalMessage = CreateMessage(nickname, message, isAlly, isTeam, isDev);
        GameObject gameObject = ChatMessagePrefab.Spawn(ChatMessageRoot.transform, Vector3.zero, Quaternion.identity);
        CombatChatMessage combatChatMessage = new CombatChatMessage(finalMessage, gameObject.GetComponent<Text>());
        combatChatMessage.UpdateText();
        CombatChatTextMessages.Add(combatChatMessage);
        TriggerMessageAdd();
    }
    
    /// <summary>
    /// Builds "&lt;color=#nick&gt;name&lt;/color&gt;: &lt;color=#msg&gt;text&lt;/color&gt;", with
    /// the name part wrapped in &lt;b&gt; for developers; nickname colour comes from dev or ally
    /// status, message colour from team status.
    /// </summary>
    private string CreateMessage(string nickname, string message, bool isAlly, bool isTeam, bool isDev)
    {
        // Tags are stripped before markup is added, so player text brings no rich-text tags into
        // the result; the developer parse runs after stripping.
        nickname = RemoveTags(nickname);
        message = RemoveTags(message);
        bool isDevMessage = false;
        Color nicknameColor;

        if (isDev)
        {
            isDevMessage = true;
            nicknameColor = DevNicknameColor;
            message = PhotonStarter.ParseDevMessage(message);
        }
        else nicknameColor = isAlly ? AllyNicknameColor : EnemyNicknameColor;

        Color messageColor = isTeam ? TeamMessageColor : AllMessageColor;

        StringBuilder stringBuilder = new StringBuilder();
        if (isDevMessage) stringBuilder.Append("<b>");

        stringBuilder.Append("<color=").Append(nicknameColor.ToHexString(true, true)).Append(">").Append(nickname).Append("</color>");

        if (isDevMessage) stringBuilder.Append("</b>");

        stringBuilder.Append(": <color=").Append(messageColor.ToHexString(true, true)).Append(">").Append(message).Append("</color>");

        return stringBuilder.ToString();
    }

    string RemoveTags(string text)
    {
        // Removes each run from < to the next >, e.g. a<b>c becomes ac; a < with no closing > is
        // left as is.
        var regex = new Regex("\\<[^\\>]*\\>");
        return regex.Replace(text, string.Empty);
    }
    
    private void Awake() {
        CanvasGroup = GetComponent<CanvasGroup>();
    }

    void Start () {
        if (!IsLocalMode) {
            ChatField.onEndEdit.AddListener(delegate(string val) {
                if (GameKey.IsDown("Send Chat")) SubmitChat();
                else Invoke("UnfocusChat", 0.02f);
            });

            // Chat starts in all mode, so one toggle here makes team the default.
            if (GameSettings.TeamChatByDefault.Value) SwitchChatMode();
        }
        // First timestamp refresh after 5 s, then every 10 s.
        InvokeRepeating("UpdateChatMessages", 5, 10);
    }

    private void OnEnable() {
        // Training flights start with the chat hidden; otherwise it shows and starts its hide
        // timer.
        if (PhotonLauncher.Ref.IsTrainingFlight()) HideImmediately();
        else TriggerMessageAdd();
    }

    void Update () {
        if (!IsLocalMode) {
            if (ChatEnabled && GameKey.IsDown("Switch Combat Chat")) SwitchChatMode();
        }
    }

    public void InvokeFocusChat(float pause) {
        Invoke("FocusChat", pause);
    }
    
    public void UnfocusChat() {
        // While the room is waiting the field stays interactable.
        if (!IngameHUD.Ref.pl.IsRoomWaiting()) ChatField.interactable = false; 
        
        ChatField.text = string.Empty;
        ChatField.DeactivateInputField();
        EventSystem.current.SetSelectedGameObject(null);
        ChatEnabled = false;
        HideChatAfterPause();
    }
    
    private void FocusChat() {
        ShowChat();
        ChatField.interactable = true;
        ChatField.Select();
        ChatField.ActivateInputField();
        string trimed = ChatField.text;
        ChatField.text = trimed.Trim();//Remove newline
        ChatEnabled = true;
    }
    
    private void SwitchChatMode() {
        IsTeamChat = !IsTeamChat;
        ChatModeAll.SetActive(!IsTeamChat);
        ChatModeTeam.SetActive(IsTeamChat);
    }
    
    private void UpdateChatMessages() {
        for ( int i = 0, count = CombatChatTextMessages.Count; i < count; i++ ) {
            CombatChatTextMessages[i].UpdateText();
        }
    }
    
    private void SubmitChat() {
        string rString = ChatField.text.Trim();
        if (rString != string.Empty) {
            IngameHUD.Ref.pl.SubmitCombatChat(IngameHUD.Ref.pl.GetNickname(), rString, IsTeamChat);
            ChatField.text = string.Empty;
        }
        bool waiting = IngameHUD.Ref.pl.IsRoomWaiting();
        // While the room is waiting, focus returns after 0.02 s so typing can continue.
        if (waiting) InvokeFocusChat(0.02f);
        else Invoke("UnfocusChat", 0.02f);
    }
    
    private void ShowChat() {
        // Cancels a pending fade and restores full opacity.
        if (HideChatRoutine != null) StopCoroutine(HideChatRoutine);
        ChatObject.SetActive(true);
        CanvasGroup.alpha = 1f;
    }

    public void HideImmediately()
    {
        ChatObject.SetActive(false);
    }
    
    private void HideChatAfterPause() {
        if (HideChatRoutine != null) StopCoroutine(HideChatRoutine);
        // No timer is started while this object is inactive.
        if(gameObject.activeSelf) HideChatRoutine = StartCoroutine(HideChatCoroutine());
    }
    
    IEnumerator HideChatCoroutine()
    {
        if (ChatHidePause == null) ChatHidePause = new WaitForSeconds(ChatHideSeconds);
        yield return ChatHidePause;
        // If the chat is focused or the room is waiting when the pause ends, it stays visible
        // until the next trigger. Otherwise alpha falls linearly over OpacityTime, e.g. 0.5 after
        // 1 s of a 2 s fade.
        if (!ChatEnabled && !IngameHUD.Ref.pl.IsRoomWaiting() ) {
            float t = 0f;
            while(t < OpacityTime) {
                t += Time.deltaTime;
                CanvasGroup.alpha = 1f - t / OpacityTime;
                yield return null;
            }
            CanvasGroup.alpha = 0f;
            ChatObject.SetActive(false);
        }
        HideChatRoutine = null;
    }
}
