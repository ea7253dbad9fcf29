/*
 * Shows a background-task panel with a label and a fill bar. Callers set a task name and a
 * progress fraction, and each frame the bar eases toward that fraction while the panel is shown.
 */
using System;
using JEM.Unity.Common;
using JEM.Unity.UI.Animation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI
{
    public sealed class EnhancedGUIStreamingReporter : JEMSingletonBehaviour<EnhancedGUIStreamingReporter>
    {
        public UIFadeAnimation reporterPanel;
        public TextMeshProUGUI reporterText;
        public Image reporterFillImage;

        private float _progress;
        
        public bool IsShown { get; private set; }
        
        protected override void OnAwake()
        {
            reporterPanel.SetActive(false);
        }

        void Update()
        {
            if (IsShown)
            {
                // Lerp with t = deltaTime * 5 closes about 5 * deltaTime of the remaining gap per
                // frame; at 60 fps that is about 8%, so easing from 0 toward 0.5 gives about 0.04
                // after the first frame.
                reporterFillImage.fillAmount = Mathf.Lerp(reporterFillImage.fillAmount, _progress, Time.deltaTime * 5.0f);
            }
        }

        public void AdjustStatus(in bool activeState)
        {
            IsShown = activeState;
            reporterPanel.SetActive(IsShown);
            // Showing or hiding the panel always resets it to the N/A text and an empty bar.
            AdjustProgress(true, null, 0f);
        }

        public void AdjustProgress(in bool error, in string task, in float progress)
        {
            if (error)
            {
                reporterText.text = "BACKGROUND TASK: N/A";
                // On the error path the bar snaps to zero instead of easing there.
                reporterFillImage.fillAmount = 0f;
                _progress = 0f;
            }
            else
            {
                // progress is a 0..1 fraction, so 0.425 shows as 42.5%; task must not be null
                // here, because ToUpper is called on it.
                reporterText.text = $"BACKGROUND TASK: {task.ToUpper()} {progress * 100:0.0}%";
                _progress = progress;
            }
        }
    }
}
