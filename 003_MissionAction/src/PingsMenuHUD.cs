/*
 * Handles the radio-ping keys. When the HUD is idle, each bound radio key sends its numbered ping
 * at once, and the radio-menu key opens a listening mode whose hint object follows IsListening.
 * While listening, the first number key pressed sends that ping, and any key press closes the mode
 * on the next frame.
 */
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using System.Collections.Generic;
using CombatHelicopters;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Pings;

public class PingsMenuHUD : ModernBehaviour
{
    [SerializeField] private GameObject HintObject;

    /// <summary>
    /// Maps game-key names to the ping numbers passed to PingFactory.NumberPing.
    /// </summary>
    private Dictionary<string, int> PingKeys = new Dictionary<string, int>()
    {
        {"Radio Yes",       1},
        {"Radio No",        2},
        {"Radio Attack",    3},
        {"Radio Cover",     4},
        {"Radio Follow",    5},
        {"Radio Help",      6},
        {"Radio Backing",   7}
    };

    private bool _IsListening;
    public bool IsListening
    {
        get { return _IsListening; }
        private set
        {
            _IsListening = value;
            HintObject.SetActiveWithTest(_IsListening);
        }
    }

    /// <summary>
    /// Set by CheckPingPressing and consumed at the start of the next Update. Listening therefore
    /// ends one frame after the key press.
    /// </summary>
    private bool DisableOnNextUpdate;

    void OnEnable()
    {
        IsListening = false;
    }

    void OnDisable()
    {
        IsListening = false;
    }

	void Update ()
    {
	    if(DisableOnNextUpdate)
        {
            IsListening = false;
            DisableOnNextUpdate = false;
        }
        if (IsListening)
        {
            CheckPingPressing();
        }
        else if(IngameHUD.Ref.CanListenKeys())
        {
            if(GameKey.IsDown("Radio Menu"))
            {
                // This branch runs only while IsListening is false, so the toggle always opens the
                // menu.
                IsListening = !IsListening;
            }

            foreach (var ping in PingKeys)
            {
                if(GameKey.IsDown(ping.Key))
                {
                    PingData data = PingFactory.NumberPing(ping.Value);
                    PingsManager.Instance.SendPing(data);
                }
            }
        }
	}

    private void CheckPingPressing()
    {
        if(Input.anyKeyDown)
        {
            // Runs from 1 to PING_INDEX_MAX inclusive and stops at the first number key pressed.
            // When NumberPing returns null, nothing is sent, but the menu still closes.
            for (int i = 1; i <= PingFactory.PING_INDEX_MAX; i++)
            {
                if (GameKey.Nums[i].IsDown)
                {
                    var data = PingFactory.NumberPing(i);
                    if (data != null)
                    {
                        PingsManager.Instance.SendPing(data);
                    }
                    break;
                }
            }
            DisableOnNextUpdate = true;
        }
    }
}
