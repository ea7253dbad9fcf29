/*
 * Keeps a list of timed mission tasks and shows each one as a spawned row under taskRoot. Callers
 * use the static UpdateTask, UpdateTaskComplete and UpdateTaskFailed, which reach the last started
 * instance and do nothing if there is none. A task's timeTill is an absolute Time.time deadline,
 * and Update refreshes every row's countdown or status text at most four times a second. Rows are
 * destroyed lazily, at the next UpdateTaskLocal call, once Time.time passes timeTill plus
 * failedTaskCooldown, whatever the task's state.
 */
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//--------------------------------
// Description: Script for the Task indicator in the HUD
//--------------------------------

public class TaskHUD: MonoBehaviour
{
	#region PrefabLinks
	public List<RectTransform> layoutsToRebuild;
	public GameObject background;
	public Transform taskRoot;
	public GameObject taskPrefab;
	#endregion

	#region Internals
	/// <summary>
	/// Assigned in Start; the static wrappers go through it and skip their work while it is null.
	/// </summary>
	public static TaskHUD Instance;
	/// <summary>
	/// Time.time after which Update refreshes the rows again, which limits redraws to one every
	/// 0.25 seconds.
	/// </summary>
	private float nextUpdate = 0f;

	public const int OBJECTIVE_TYPE_REGULAR = 0;
	public const int OBJECTIVE_TYPE_PRIMARY = 1;
	public const int OBJECTIVE_TYPE_SECONDARY = 2;

	/// <summary>
	/// Seconds a row stays after its deadline before it is pruned. It is also the default lifetime
	/// of completed or failed tasks.
	/// </summary>
	public float failedTaskCooldown = 5f;

	private List<TaskInfo> tasks = new List<TaskInfo>();
	private class TaskInfo
	{
		public int id;
		public string text;
		/// <summary>
		/// Absolute Time.time at which the countdown reaches zero, not a duration.
		/// </summary>
		public float timeTill;

		public GameObject ui;
		public Text timerUI;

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
	#endregion

	#region Functions
	private void Start()
	{
		Instance = this;
		// Clears the list and destroys any rows already under taskRoot, so the list and the
		// hierarchy start out matching.
		tasks.Clear();
		foreach (Transform child in taskRoot)
		{
			Destroy(child.gameObject);
		}
	}
	private void Update()
	{
		if (Time.time > nextUpdate)
		{
			nextUpdate = Time.time + 0.25f;
			foreach (TaskInfo task in tasks)
			{
				UpdateTask(task);
			}
		}
	}

	public void UpdateTaskLocal(int uniqueId, string text, float timer, int type = 0, string gridText = "")
	{
		// Prunes expired rows first. For example, with timeTill 100 and a cooldown of 5, a call at
		// Time.time 105.1 destroys that row and drops it from the list.
		tasks.RemoveAll(t => { if (Time.time > t.timeTill + failedTaskCooldown) { RemoveTask(t); return true; } return false; });

		// gridText is appended after a space only when it is non-empty.
		if (gridText != string.Empty)
		{
			text += " " + gridText;
		}

		// A known id gets its text and deadline replaced in place, keeping its type and its
		// complete and failed flags; the row shows the new text at the next refresh. An unknown id
		// spawns a new row.
		if (tasks.Exists(t => t.id == uniqueId))
		{
			TaskInfo task = tasks.Find(t => t.id == uniqueId);
			task.text = text;
			task.timeTill = timer;
		}
		else
		{
			TaskInfo task = new TaskInfo(uniqueId, text, timer);
			// A type other than 1 or 2 leaves both flags false, so the row is treated as regular.
			if(type != OBJECTIVE_TYPE_REGULAR)
			{
				task.isPrimary = type == OBJECTIVE_TYPE_PRIMARY;
				task.isSecondary = type == OBJECTIVE_TYPE_SECONDARY;
			}
			tasks.Add(task);
			AddTask(task);
		}
	}

	public void UpdateTaskCompleteLocal(int uniqueId, float disappearTime = 0f)
	{
		if (tasks.Exists(t => t.id == uniqueId))
		{
			TaskInfo task = tasks.Find(t => t.id == uniqueId);
			// A zero disappearTime keeps the row for failedTaskCooldown seconds from now; any
			// other value is used as an absolute Time.time deadline. Unknown ids are ignored.
			if (disappearTime == 0f)
			{
				task.timeTill = Time.time + failedTaskCooldown;
			}
			else
			{
				task.timeTill = disappearTime;
			}
			task.complete = true;
		}
	}

	public void UpdateTaskFailedLocal(int uniqueId, float disappearTime = 0f)
	{
		if (tasks.Exists(t => t.id == uniqueId))
		{
			TaskInfo task = tasks.Find(t => t.id == uniqueId);
			// Same timing rule as for completion, but it marks the task failed.
			if (disappearTime == 0f)
			{
				task.timeTill = Time.time + failedTaskCooldown;
			}
			else
			{
				task.timeTill = disappearTime;
			}
			task.failed = true;
		}
	}

	public static void UpdateTask(int uniqueId, string text, float timer, int type = 0, string gridText = "")
	{
		if(Instance != null)
			Instance.UpdateTaskLocal(uniqueId, text, timer, type, gridText);
	}

	public static void UpdateTaskComplete(int uniqueId, float disappearTime = 0f)
	{
		if (Instance != null)
			Instance.UpdateTaskCompleteLocal(uniqueId, disappearTime);
	}

	public static void UpdateTaskFailed(int uniqueId, float disappearTime = 0f)
	{
		if(Instance != null)
			Instance.UpdateTaskFailedLocal(uniqueId, disappearTime);
	}

	private void AddTask(TaskInfo task)
	{
		GameObject ui = taskPrefab.Spawn(taskRoot);
		task.ui = ui;
		// Relies on the prefab having Task/TimePanel/Time and Text children; if one is missing,
		// the chained Find calls throw.
		task.timerUI = ui.transform.Find("Task").Find("TimePanel").Find("Time").GetComponent<Text>();
		ui.transform.Find("Text").GetComponent<Text>().text = task.text;
		// Primary and secondary rows get a fixed localized title with GUILocalizeText disabled.
		// Regular rows turn it back on and keep the prefab's title.
		if (task.isPrimary)
		{
			ui.transform.Find("Task").Find("Title").GetComponent<Text>().text = Localization.Get("Sandbox.Mission.StatusPrimary");
			ui.transform.Find("Task").Find("Title").GetComponent<GUILocalizeText>().enabled = false;
		}
		else if (task.isSecondary)
		{
			ui.transform.Find("Task").Find("Title").GetComponent<Text>().text = Localization.Get("Sandbox.Mission.StatusSecondary");
			ui.transform.Find("Task").Find("Title").GetComponent<GUILocalizeText>().enabled = false;
		}
		else
		{
			ui.transform.Find("Task").Find("Title").GetComponent<GUILocalizeText>().enabled = true;
		}
		StartCoroutine(AddSpaceAtTheEnd(ui.transform.Find("Text").GetComponent<Text>()));
		UpdateTask(task);

		// Marks the parent layout dirty so the new row is placed on the next layout pass.
		LayoutRebuilder.MarkLayoutForRebuild(taskRoot.parent.GetComponent<RectTransform>());
	}

	private void RemoveTask(TaskInfo task)
	{
		Destroy(task.ui);
	}

	/// <summary>
	/// Completed takes precedence over failed. Otherwise the remaining seconds are shown as mm:ss,
	/// so 125.7 seconds left gives 02:05. After the deadline passes, the row shows --:-- until it
	/// is pruned.
	/// </summary>
	private void UpdateTask(TaskInfo task)
	{
		if (task.ui != null)
		{
			if (task.complete)
			{
				task.ui.transform.Find("Text").GetComponent<Text>().text = task.text;
				task.timerUI.text = Localization.Get("Sandbox.Mission.StatusTaskDone");
			}
			else if (task.failed)
			{
				task.ui.transform.Find("Text").GetComponent<Text>().text = task.text;
				task.timerUI.text = Localization.Get("Sandbox.Mission.StatusTaskFail");
			}
			else if ((task.timeTill - Time.time) > 0f)
			{
				task.ui.transform.Find("Text").GetComponent<Text>().text = task.text;
				task.timerUI.text = (System.String.Format("{0:00}:{1:00}", (int)((task.timeTill - Time.time) / 60f), (int)((task.timeTill - Time.time) % 60f)));
			}
			else
			{
				task.ui.transform.Find("Text").GetComponent<Text>().text = task.text;
				task.timerUI.text = "--:--";
			}
		}
	}

	//we need to wait a moment in order to rebuild layout properly
	IEnumerator AddSpaceAtTheEnd( Text comp )
	{
		// Appends one trailing space after the delay, then force-rebuilds every layout in
		// layoutsToRebuild.
		yield return new WaitForSeconds (0.1f);
		comp.text += " ";
		RebuildLayouts();
	}

	private void RebuildLayouts()
	{
		if (layoutsToRebuild != null)
			layoutsToRebuild.ForEach(l => LayoutRebuilder.ForceRebuildLayoutImmediate(l));

	}
	#endregion
	#region Public Functions
	/// <summary>
	/// Show and Hide only set the background object's active state.
	/// </summary>
	public void Show()
	{
		background.SetActive(true);
	}

	public void Hide()
	{
		background.SetActive(false);
	}
	#endregion
}
