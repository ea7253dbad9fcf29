/*
 * Keeps a list of timed objectives with a spawned UI row for each. Other code reports tasks
 * through the static UpdateTask, UpdateTaskComplete and UpdateTaskFailed, which forward to the
 * instance set in Start. A new id spawns a row, a known id gets new text and a new deadline, and
 * the complete or failed flags switch the row's status text. Update refreshes every row four times
 * a second, showing a mm:ss countdown, a done or fail status, or "--:--" once the deadline has
 * passed.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using CombatHelicopters.HeliborneCommon.Utils;

namespace CombatHelicopters.HUD.Game
{
    public partial class TaskHUD : MonoBehaviour
    {
        private class TaskInfo
        {
            public int id;
            public string text;
            /// <summary>
            /// The deadline is an absolute Time.time value, not a duration.
            /// </summary>
            public float timeTill;

            public GameObject ui;
            public TextMeshProUGUI timerUI;

            public bool isPrimary;
            public bool isSecondary;

            public bool complete;
            public bool failed;

            public TaskInfo(int i, string t, float l)
            {
                id = i;
                text = t;
                timeTill = l;
            }
        }

        public List<RectTransform> layoutsToRebuild;

        public GameObject background;
        public Transform taskRoot;
        public GameObject taskPrefab;

        public static TaskHUD Instance;
        private List<TaskInfo> tasks = new List<TaskInfo>();
        private float nextUpdate;

        /// <summary>
        /// Seconds after a deadline before a task can be pruned. It is also the default delay set
        /// on completion or failure.
        /// </summary>
        public float failedTaskCooldown = 5;

        public const int OBJECTIVE_TYPE_REGULAR = 0;
        public const int OBJECTIVE_TYPE_PRIMARY = 1;
        public const int OBJECTIVE_TYPE_SECONDARY = 2;

        void Start()
        {
            // Only the last started instance receives the static calls. Any rows left under
            // taskRoot are destroyed here.
            Instance = this;

            tasks.Clear();
            foreach (Transform child in taskRoot)
            {
                Destroy(child.gameObject);
            }
        }

        void Update()
        {
            if (Time.time > nextUpdate)
            {
                // Throttles refreshes to one pass every 0.25 seconds.
                nextUpdate = Time.time + 0.25f;

                foreach (TaskInfo task in tasks)
                {
                    UpdateTask(task);
                }
            }
        }

        public void UpdateTaskLocal(int uniqueId, string text, float timer, int type = OBJECTIVE_TYPE_REGULAR, string gridText = "")
        {
            // Pruning runs only here, so expired rows stay visible until some task is updated. A
            // task is removed once Time.time exceeds timeTill + failedTaskCooldown.
            tasks.RemoveAll((t) =>
            {
                if (Time.time > t.timeTill + failedTaskCooldown)
                {
                    RemoveTask(t);
                    return true;
                }
                return false;
            });

            // A non-empty grid text is appended after a single space.
            if (gridText != "")
            {
                text = text + " " + gridText;
            }

            // An existing id keeps its type and its complete and failed flags; only the text and
            // deadline are replaced.
            if (tasks.Exists((t) => (t.id == uniqueId)))
            {
                TaskInfo find = tasks.Find((t) => (t.id == uniqueId));
                find.text = text;
                find.timeTill = timer;
            }
            else
            {
                TaskInfo task = new TaskInfo(uniqueId, text, timer);
                // Type 1 marks a task as primary and type 2 as secondary. Type 0, or any other
                // value, leaves both flags false, so the row gets the regular title.
                if (type != OBJECTIVE_TYPE_REGULAR)
                {
                    task.isPrimary = type == OBJECTIVE_TYPE_PRIMARY;
                    task.isSecondary = type == OBJECTIVE_TYPE_SECONDARY;
                }
                tasks.Add(task);
                AddTask(task);
            }
        }

        public void UpdateTaskCompleteLocal(int uniqueId, float disappearTime = 0)
        {
            if (tasks.Exists((t) => (t.id == uniqueId)))
            {
                TaskInfo task = tasks.Find((t) => (t.id == uniqueId));
                // A zero disappearTime means now plus failedTaskCooldown. For example, completing
                // at Time.time 100 with a cooldown of 5 sets timeTill to 105, so the row can be
                // pruned after 110. Any other value is taken as an absolute Time.time.
                if (disappearTime == 0)
                {
                    task.timeTill = UnityEngine.Time.time + failedTaskCooldown;
                }
                else
                {
                    task.timeTill = disappearTime;
                }
                task.complete = true;
            }
        }

        public void UpdateTaskFailedLocal(int uniqueId, float disappearTime = 0)
        {
            if (tasks.Exists((t) => (t.id == uniqueId)))
            {
                // Failure mirrors completion apart from the flag. UpdateTask checks complete
                // first, so a task marked both ways shows as done.
                TaskInfo task = tasks.Find((t) => (t.id == uniqueId));
                if (disappearTime == 0)
                {
                    task.timeTill = UnityEngine.Time.time + failedTaskCooldown;
                }
                else
                {
                    task.timeTill = disappearTime;
                }
                task.failed = true;
            }
        }

        /// <summary>
        /// Static calls are dropped while no instance has started.
        /// </summary>
        public static void UpdateTask(int uniqueId, string text, float timer, int type = OBJECTIVE_TYPE_REGULAR, string gridText = "")
        {
            if (Instance != null)
                Instance.UpdateTaskLocal(uniqueId, text, timer, type, gridText);
        }

        public static void UpdateTaskComplete(int uniqueId, float disappearTime = 0)
        {
            if (Instance != null)
                Instance.UpdateTaskCompleteLocal(uniqueId, disappearTime);
        }

        public static void UpdateTaskFailed(int uniqueId, float disappearTime = 0)
        {
            if (Instance != null)
                Instance.UpdateTaskFailedLocal(uniqueId, disappearTime);
        }

        private void AddTask(TaskInfo task)
        {
            GameObject t = ObjectPoolExtensions.Spawn(taskPrefab, taskRoot);
            task.ui = t;
            // The prefab must contain Task/TimePanel/Time, Task/Title and Text children.
            // Transform.Find returns null for a missing child, and the chained call then throws.
            task.timerUI = t.transform.Find("Task").Find("TimePanel").Find("Time").GetComponent<TextMeshProUGUI>();
            t.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = task.text;
            if (task.isPrimary)
            {
                // Primary and secondary rows get a fixed localized title with the row's
                // EnhancedUILocalizedText disabled. Regular rows have it enabled instead.
                t.transform.Find("Task").Find("Title").GetComponent<TextMeshProUGUI>().text = Localization.Get("Sandbox.Mission.StatusPrimary");
                t.transform.Find("Task").Find("Title").GetComponent<EnhancedUILocalizedText>().enabled = false;
            }
            else if (task.isSecondary)
            {
                t.transform.Find("Task").Find("Title").GetComponent<TextMeshProUGUI>().text = Localization.Get("Sandbox.Mission.StatusSecondary");
                t.transform.Find("Task").Find("Title").GetComponent<EnhancedUILocalizedText>().enabled = false;
            }
            else
            {
                t.transform.Find("Task").Find("Title").GetComponent<EnhancedUILocalizedText>().enabled = true;
            }
            // The row is filled immediately and its parent layout is marked for rebuild. The
            // coroutine then appends a space 0.1 s later and forces the listed layouts to rebuild.
            StartCoroutine(AddSpaceAtTheEnd(t.transform.Find("Text").GetComponent<TextMeshProUGUI>()));
            UpdateTask(task);
            LayoutRebuilder.MarkLayoutForRebuild(taskRoot.parent.GetComponent<RectTransform>());
        }

        private static void RemoveTask(TaskInfo task)
        {
            Destroy(task.ui);
        }

        private static void UpdateTask(TaskInfo task)
        {
            // Skips tasks without a live row object.
            if (task.ui == null) return;

            if (task.complete)
            {
                task.ui.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = task.text;
                task.timerUI.text = Localization.Get("Sandbox.Mission.StatusTaskDone");
            }
            else if (task.failed)
            {
                task.ui.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = task.text;
                task.timerUI.text = Localization.Get("Sandbox.Mission.StatusTaskFail");
            }
            else if (task.timeTill - Time.time > 0)
            {
                task.ui.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = task.text;
                // Minutes and seconds come from the remaining time. For example, 125.7 s left
                // gives 2 minutes and 125 % 60 = 5 seconds, shown as "02:05".
                task.timerUI.text = string.Format("{0:00}:{1:00}", (int)((task.timeTill - Time.time) / 60), ((int)(task.timeTill - Time.time) % 60));
            }
            else
            {
                task.ui.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = task.text;
                task.timerUI.text = "--:--";
            }
        }

        IEnumerator AddSpaceAtTheEnd(TextMeshProUGUI comp)
        {
            yield return new WaitForSeconds(0.1f);
            comp.text = comp.text + " ";
            RebuildLayouts();
        }

        private void RebuildLayouts()
        {
            // Does nothing when layoutsToRebuild is not assigned.
            layoutsToRebuild?.ForEach(LayoutRebuilder.ForceRebuildLayoutImmediate);
        }

        public void Show()
        {
            background.SetActive(true);
        }
        public void Hide()
        {
            background.SetActive(false);
        }
    }
}
