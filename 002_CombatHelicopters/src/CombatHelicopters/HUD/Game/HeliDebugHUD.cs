/*
 * Writes a four-line readout of the helicopter input axes (forward, lateral, collective, torque)
 * into the Text on the same object, each line with a value, a count and a first element.
 */
namespace CombatHelicopters.HUD.Game
{
    using System.Text;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent (typeof (Text))]
    public class HeliDebugHUD : MonoBehaviour
    {
        private Text Text;

        /// <summary>
        /// Assigned in Awake, so it holds the most recently awakened instance and stays null until
        /// one awakes.
        /// </summary>
        public static HeliDebugHUD Instance;

        public void UpdateAdvancedInput (float forwardValue, int forwardCount, string forwardElement,
                                         float lateralValue, int lateralCount, string lateralElement,
                                         float collectiveValue, int collectiveCount, string collectiveElement,
                                         float torqueValue, int torqueCount, string torqueElement)
        {
            // Rebuilds the whole text on every call, e.g. 'forward: 0.5 count = 2 first = X' plus
            // a newline. Text is cached in Awake, so this needs Awake to have run.
            var sb = new StringBuilder ();
            sb.Append ("forward: ").Append (forwardValue).Append (" count = ").Append (forwardCount).Append (" first = ").Append (forwardElement).Append ("\n");
            sb.Append ("lateral: ").Append (lateralValue).Append (" count = ").Append (lateralCount).Append (" first = ").Append (lateralElement).Append ("\n");
            sb.Append ("collective full: ").Append (collectiveValue).Append (" count = ").Append (collectiveCount).Append (" first = ").Append (collectiveElement).Append ("\n");
            sb.Append ("torque: ").Append (torqueValue).Append (" count = ").Append (torqueCount).Append (" first = ").Append (torqueElement).Append ("\n");

            Text.text = sb.ToString ();
        }

        private void Awake ()
        {
            HeliDebugHUD.Instance = this;
            Text = GetComponent<Text> ();
        }
    }
}
