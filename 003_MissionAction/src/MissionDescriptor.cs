/*
 * Holds mission parameters set in the inspector: a timer in minutes defaulting to 10, the tasks
 * needed to win, an evacuation flag, control area and objective roots, additional spawns and timed
 * chatter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

public class MissionDescriptor : MonoBehaviour
{
	public float missionTimerMinutes = 10;
	public int tasksToWin = 1;
	public bool evacuationMission = false;
	public Transform controlAreaRoot;
	public Transform manualObjectivesRoot;
	public List<GameObject> additionalSpawns;
	public List<MissionMaster.ChatterAtTime> timedChatter;
	
	void Start ()
	{
	}

	void Update ()
	{
	}
}
