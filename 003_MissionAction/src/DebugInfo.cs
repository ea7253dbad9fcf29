/*
 * Every RefreshRate seconds after Start, builds a one-line status string and writes it into the
 * Text on the same object. The string carries the build, server, ping, state, loading progress and
 * a smoothed FPS from the PhotonLauncher singleton. When the label should not show, it is disabled
 * instead.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.Client;
using CombatHelicopters.Photon;

namespace CombatHelicopters.GUI;

/// <summary>
/// Display info like FPS and Ping
/// Shown if GameSettings.ShowBuildAndFPSAlways = true, or while neither in game nor in the lobby
/// </summary>
[RequireComponent(typeof(Text))]
public class DebugInfo : MonoBehaviour
{
    private Text Label;
    private float DeltaFPS;
    [SerializeField]
    private float RefreshRate = 0.5f;

    private StringBuilder StringBuilder = new StringBuilder();

    void Refresh()
    {
        PhotonLauncher launcher = PhotonLauncher.Instance;
        if (launcher == null)
        {
            // While no launcher exists, the label shows this text whatever the settings say, and
            // FPS averaging is skipped.
            Label.text = "Loading";
            return;
        }

        bool on = false;
        if (GameSettings.ShowBuildAndFpsAlways)
        {
            on = true;
        }
        else if (!launcher.IsInGame() && !PhotonLauncher.IsLobbyJoined)
        {
            on = true;
        }
        // Exponential moving average that keeps 90% of the old value and adds 10% of the current
        // rate. For example, 60 and a 0.02 s frame (50) gives 59. It is sampled once per refresh,
        // not every frame.
        DeltaFPS = DeltaFPS * 0.9f + (1f / Time.deltaTime) * 0.1f;
        if (on)
        {
            StringBuilder.Clear();
            StringBuilder.Append("Build: ").Append(launcher.BuildVersion).Append(" Server: ").Append(launcher.MasterName)
                .Append(" Ping: ").Append(launcher.RoundTripTime).Append(" State: ").Append(launcher.State);
            // The loading part appears only below 100 and is truncated to an int.
            if (launcher.loadingProgress < 100)
                StringBuilder.Append(" Loading: ").Append((int)launcher.loadingProgress);
            StringBuilder.Append(" dFPS: ").Append((int)DeltaFPS);

            Label.text = StringBuilder.ToString();
            Label.enabled = true;
        }
        else
        {
            Label.enabled = false;
        }
    }
	
	void Start ()
    {
        Label = GetComponent<Text>();
        // Label is fetched before scheduling because Refresh uses it. RefreshRate is read only
        // here, so later edits don't change the interval.
        InvokeRepeating("Refresh", 0, RefreshRate);
	}
}
