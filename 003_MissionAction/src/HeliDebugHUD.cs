/*
 * Shows the helicopter's four control channels (forward, lateral, collective, torque) as a debug
 * text readout. Each channel gets one line with its value, a count and a first element. Awake
 * registers the static Instance and caches the Text, so callers reach the readout through Instance
 * after Awake has run.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[RequireComponent(typeof(Text))]
public class HeliDebugHUD : MonoBehaviour
{
    private Text Text;

    /// <summary>
    /// Set in Awake; with several HUDs, the last one to wake is the one held here.
    /// </summary>
    public static HeliDebugHUD Instance;

    /// <summary>
    /// Rebuilds the whole text on each call, replacing the previous readout rather than appending
    /// to it.
    /// </summary>
    public void UpdateAdvancedInput(float forwardValue, int forwardCount, string forwardElement,
        float lateralValue, int lateralCount, string lateralElement,
        float collectiveValue, int collectiveCount, string collectiveElement,
        float torqueValue, int torqueCount, string torqueElement)
    {
        StringBuilder builder = new StringBuilder();
                  
        builder.Append("forward: ").Append(forwardValue).Append(" count = ").Append(forwardCount).Append(" first = ").Append(forwardElement).Append("\n");
        builder.Append("lateral: ").Append(lateralValue).Append(" count = ").Append(lateralCount).Append(" first = ").Append(lateralElement).Append("\n");
        builder.Append("collective full: ").Append(collectiveValue).Append(" count = ").Append(collectiveCount).Append(" first = ").Append(collectiveElement).Append("\n");
        builder.Append("torque: ").Append(torqueValue).Append(" count = ").Append(torqueCount).Append(" first = ").Append(torqueElement).Append("\n");
        
        Text.text = builder.ToString();
    }

    private void Awake()
    {
        Instance = this;
        // RequireComponent guarantees a Text on this object, so this lookup finds one.
        Text = GetComponent<Text>();
    }
}
