/*
 * An empty MonoBehaviour component with no fields or behavior.
 */
using Discord.Json;
using JEM.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Audio
{
    public class DiscordHotkeyVisualizer : MonoBehaviour
    {
    }
}
