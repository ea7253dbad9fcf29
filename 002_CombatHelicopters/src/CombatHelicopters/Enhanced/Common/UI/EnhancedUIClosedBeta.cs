/*
 * Shows a build-information panel that jumps to a random spot inside the canvas every
 * MovementFrequency seconds. On enable it makes the panel visible and writes the build string with
 * "/RELEASE" appended. Pressing keypad 8 while keypad 2 is held toggles the panel on or off.
 */
using System;
using CombatHelicopters.HUD;
using JEM.Unity.Extension;
using JEM.Unity.VersionManagement;
using TMPro;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Common.UI
{
    public class EnhancedUIClosedBeta : MonoBehaviour
    {
        public RectTransform CanvasTransform;
        public RectTransform PanelTransform;

        [Space]
        public JEMBuildAsset BuildAsset;
        public TextMeshProUGUI BuildText;

        public float MovementFrequency = 1.0f;
        
        /// <summary>
        /// Time of the last move. It starts at 0, so the first move happens once Time.time goes
        /// past MovementFrequency.
        /// </summary>
        private float _time = 0.0f;

        private void OnEnable()
        {
            PanelTransform.SetActive(true);

            BuildText.text = JEMBuildInformation.GetFullString(BuildAsset) + "";
            BuildText.text += "/RELEASE";
        }

        private void Update()
        {
            if (Time.time - _time > MovementFrequency)
            {
                _time = Time.time;
                MovePanelRandomly();
            }

            // GetKeyDown is true only on the frame of the press, so holding both keys toggles once
            // and does not flicker.
            if ((Input.GetKeyDown(KeyCode.Keypad8)) && (Input.GetKey(KeyCode.Keypad2)))
            {
                // This only hides the panel. Update keeps moving it while it is hidden.
                PanelTransform.gameObject.SetActive(!PanelTransform.gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Each axis is shrunk by half the panel size so that a panel with a centred pivot stays
        /// inside the canvas. For example, a 1920x1080 canvas with a 400x200 panel gives x in
        /// [-760, 760] and y in [-440, 440].
        /// </summary>
        private void MovePanelRandomly()
        {
            Vector2 panelSize = PanelTransform.sizeDelta / 2.0f;
            Vector2 canvasSize = CanvasTransform.sizeDelta / 2.0f;

            canvasSize.x -= panelSize.x;
            canvasSize.y -= panelSize.y;
            
            var position = new Vector2(UnityEngine.Random.Range(-canvasSize.x, canvasSize.x), UnityEngine.Random.Range(-canvasSize.y, canvasSize.y));
            PanelTransform.anchoredPosition = position;
        }
    }
}
