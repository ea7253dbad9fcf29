/*
 * Plain MonoBehaviour holding mission settings in public fields: evacuation flag, control-area and
 * objective roots, extra spawns, timed chatter, timer minutes and tasks to win.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionDescriptor : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	public bool evacuationMission;

	public Transform controlAreaRoot;

	public Transform manualObjectivesRoot;

	public List<GameObject> additionalSpawns;

	public List<MissionMaster.ChatterAtTime> timedChatter;

	public float missionTimerMinutes = 10f;

	public int tasksToWin = 1;
}
