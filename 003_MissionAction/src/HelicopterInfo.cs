/*
 * Holds a helicopter's catalog data (nation, manufacturer, class, timings, view angles) and
 * derives display stats from the NewFlightPerf on the same object. Per-armament values come from
 * ArmamentGroup components among the direct children of the first child, kept in a dictionary that
 * is built on first use. Each per-armament getter falls back to the helicopter-wide field when the
 * group is missing or holds -1, an empty list or None. Other queries walk the hierarchy under the
 * first child to collect controllers, detect flares or find the highest door gunner variant, and
 * the flare and door gunner answers are cached.
 */
using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.Common;
using CombatHelicopters.WorldCommon.Managers;

public class HelicopterInfo : MonoBehaviour
{
	public enum Manufacturer
	{
		NotSpecified,
		Mil,
		Kamov,
		Yakovlev,
		Bell,
		HughesMD,
		BoeingVertol,
		Sikorsky
	}

	public enum CombatClass
	{
		None = -1,
		Reconnaissance,
		Transport,
		Attack
	}

	/// <summary>
	/// Keyed by ArmamentGroup.id; two groups with the same id would make Add throw.
	/// </summary>
	private Dictionary<int, ArmamentGroup> armamentGroups = new Dictionary<int, ArmamentGroup>();

	private NewFlightPerf flightPerformance;

	public Texture overrideTexture;

	private bool flareOptionsChecked;

	private bool flareOptions;

	/// <summary>
	/// A value of -1 means the variant count has not been computed yet.
	/// </summary>
	private int doorGunnerOptions = -1;

	public float year = 1948f;

	[Space(10f)]
	public int respawnTime = 90;

	public int repairTime = 45;

	public int armamentAmount = 2;

	public bool hidden;

	public Nation nation;

	public Manufacturer manufacturer;

	public List<int> generations;

	public CombatClass combatClass;

	public Renderer bodyRenderer;

	public Texture baseTexture;

	public Sprite iconActive;

	public Sprite iconPassive;

	public int infantryMaxAmount;

	[Header("Углы зрения")]
	[Header("Стандартный угол зрения")]
	public float SimpleFOV = 60f;

	[Space(5f)]
	[Header("Угол зрения в кабине (стандартный)")]
	public float CockpitFovFar = 35f;

	[Header("Угол зрения в кабине (зум)")]
	public float CockpitFovClose = 20f;

	[Space(5f)]
	[Header("Угол зрения в режиме ПТУР, стандартный")]
	public float SpecialFovFar = 20f;

	[Header("Угол зрения в режиме ПТУР, зум")]
	public float SpecialFovClose = 5f;

	[Header("Сила дрожи прицела в режиме ПТУР на макс скорости")]
	public float specialVibrationOnMaxSpeed = 0.5f;

	[Header("Тепловизорный эффект для прицела ПТУР-а?")]
	public bool specialInfrared;

	[Header("Разрешен ли оптический зум в кабине")]
	public bool IsCockpitZoomAllowed;

	public float armor
	{
		get
		{
			if (flightPerformance == null)
			{
				InitializeFlightPerformance();
			}
			// Health is cut to an int before being returned as a float; for example, 450.7 becomes
			// 450.
			return (int)flightPerformance.health;
		}
	}

	public float speed
	{
		get
		{
			if (flightPerformance == null)
			{
				InitializeFlightPerformance();
			}
			// For example, a forwardSpeedMax of 60 gives 80.
			return 20f + flightPerformance.forwardSpeedMax;
		}
	}

	public float agility
	{
		get
		{
			if (flightPerformance == null)
			{
				InitializeFlightPerformance();
			}
			// The two yaw speeds are averaged, clamped to 0..80 and scaled to 0..100; for example,
			// 70 and 30 average to 50, which gives 62.5.
			return 100f * Mathf.Clamp((flightPerformance.yawSpeedFull + flightPerformance.yawSpeedMin) / 2f, 0f, 80f) / 80f;
		}
	}

	public float climb
	{
		get
		{
			if (flightPerformance == null)
			{
				InitializeFlightPerformance();
			}
			// For example, an upwardSpeedMax of 9 gives 75, and anything above 12 gives 100.
			return 100f * Mathf.Clamp(flightPerformance.upwardSpeedMax, 0f, 12f) / 12f;
		}
	}

	public bool IsHidden()
	{
		if (ProgressManager.TestModeAllResearched)
		{
			return false;
		}
		return hidden;
	}

	private void Start()
	{
		// An earlier getter call may already have built the dictionary.
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
	}

	private void Update()
	{
		// In the editor, a texture assigned during play is painted once and then cleared.
		if (Application.isEditor && overrideTexture != null && HelicopterLoader.Instance != null)
		{
			HelicopterLoader.Instance.PaintRenderersRecursive(base.transform, bodyRenderer.material.name, overrideTexture);
			overrideTexture = null;
		}
	}

	private void InitializeArmamentGroups()
	{
		// This also sets flightPerformance, which GetHealth falls back on.
		InitializeFlightPerformance();
		armamentGroups.Clear();
		// Only direct children of the first child are checked, so nested groups are not
		// registered. If none are found, the dictionary stays empty and every getter scans again.
		foreach (Transform item in base.transform.GetChild(0))
		{
			if (item.GetComponent<ArmamentGroup>() != null)
			{
				ArmamentGroup armamentGroup = item.GetComponent<ArmamentGroup>();
				armamentGroups.Add(armamentGroup.id, armamentGroup);
			}
		}
	}

	private void InitializeFlightPerformance()
	{
		flightPerformance = GetComponent<NewFlightPerf>();
	}

	public ArmamentGroup GetArmamentGroup(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		if (armamentGroups.ContainsKey(armamentGroup))
		{
			return armamentGroups[armamentGroup];
		}
		return null;
	}

	public int GetHealth(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		if (armamentGroups.ContainsKey(armamentGroup) && armamentGroups[armamentGroup].health != -1)
		{
			return armamentGroups[armamentGroup].health;
		}
		return (int)flightPerformance.health;
	}

	public int GetRespawnTime(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		if (armamentGroups.ContainsKey(armamentGroup) && armamentGroups[armamentGroup].respawnTime != -1)
		{
			return armamentGroups[armamentGroup].respawnTime;
		}
		return respawnTime;
	}

	public int GetRepairTime(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		if (armamentGroups.ContainsKey(armamentGroup) && armamentGroups[armamentGroup].repairTime != -1)
		{
			return armamentGroups[armamentGroup].repairTime;
		}
		return repairTime;
	}

	public List<int> GetGenerationList(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		if (armamentGroups.ContainsKey(armamentGroup) && armamentGroups[armamentGroup].generations != null && armamentGroups[armamentGroup].generations.Count > 0)
		{
			return armamentGroups[armamentGroup].generations;
		}
		return generations;
	}

	public CombatClass GetCombatClass(int armamentGroup)
	{
		if (armamentGroups.Count == 0)
		{
			InitializeArmamentGroups();
		}
		// A group's combatClass of None (-1) defers to the helicopter-wide class.
		if (armamentGroups.ContainsKey(armamentGroup) && (CombatClass)armamentGroups[armamentGroup].combatClass != CombatClass.None)
		{
			return (CombatClass)armamentGroups[armamentGroup].combatClass;
		}
		return combatClass;
	}

	/// <summary>
	/// Among the first child's direct children, groups with the requested id and all children
	/// without a group are searched; groups with other ids are skipped.
	/// </summary>
	public List<ArmamentController> GetArmamentControllerList(int armament)
	{
		List<ArmamentController> list = new List<ArmamentController>();
		foreach (Transform item in base.transform.GetChild(0))
		{
			if (item.GetComponent<ArmamentGroup>() != null)
			{
				if (item.GetComponent<ArmamentGroup>().id == armament)
				{
					ParseChildrenAndAddToList(item, list, true);
				}
			}
			else
			{
				ParseChildrenAndAddToList(item, list, true);
			}
		}
		return list;
	}

	public bool HasFlaresOption()
	{
		if (!flareOptionsChecked)
		{
			flareOptions = ParseChildrenAboutDropIRCM(base.transform.GetChild(0), 0);
			flareOptionsChecked = true;
		}
		return flareOptions;
	}

	public int GetAmountOfDoorGunnerOptions()
	{
		if (doorGunnerOptions == -1)
		{
			doorGunnerOptions = ParseChildrenAboutDoorGunners(base.transform.GetChild(0), 0);
		}
		return doorGunnerOptions;
	}

	public List<DoorGunnerController> GetDoorGunnerOptionsList()
	{
		List<DoorGunnerController> list = new List<DoorGunnerController>();
		ParseChildrenAndAddToList(base.transform.GetChild(0), list);
		return list;
	}

	/// <summary>
	/// The starting node's own controller is added even if it is inactive. Inactive children are
	/// skipped, and a child that has a controller is added without descending into it.
	/// </summary>
	private void ParseChildrenAndAddToList(Transform parent, List<ArmamentController> list, bool recursive = false)
	{
		if (parent.GetComponent<ArmamentController>() != null)
		{
			list.Add(parent.GetComponent<ArmamentController>());
		}
		foreach (Transform item in parent)
		{
			if (!item.gameObject.activeSelf)
			{
				continue;
			}
			if ((bool)item.GetComponent<ArmamentController>())
			{
				list.Add(item.GetComponent<ArmamentController>());
			}
			else if (recursive)
			{
				ParseChildrenAndAddToList(item, list, true);
			}
		}
	}

	/// <summary>
	/// Each branch stops at its first DoorGunnerController, and active state is not checked.
	/// </summary>
	private void ParseChildrenAndAddToList(Transform parent, List<DoorGunnerController> list)
	{
		if (parent.GetComponent<DoorGunnerController>() != null)
		{
			list.Add(parent.GetComponent<DoorGunnerController>());
			return;
		}
		foreach (Transform item in parent)
		{
			ParseChildrenAndAddToList(item, list);
		}
	}

	/// <summary>
	/// Called with 0, so only group 0 and parts outside any group count. A group with another id
	/// cuts off its whole branch, and the search stops at the first DropIRCM found.
	/// </summary>
	private bool ParseChildrenAboutDropIRCM(Transform root, int allowedArmament)
	{
		if (root.GetComponent<ArmamentGroup>() != null && root.GetComponent<ArmamentGroup>().id != allowedArmament)
		{
			return false;
		}
		if (root.GetComponent<DropIRCM>() != null)
		{
			return true;
		}
		bool hasFlares = false;
		foreach (Transform item in root)
		{
			hasFlares = ParseChildrenAboutDropIRCM(item, allowedArmament);
			if (hasFlares)
			{
				break;
			}
		}
		return hasFlares;
	}

	/// <summary>
	/// Returns the highest doorGunnerVariant found, not descending below a controller, or 0 if
	/// there is none; for example, variants 1 and 2 give 2.
	/// </summary>
	private int ParseChildrenAboutDoorGunners(Transform root, int knownMaxVariant)
	{
		if (root.GetComponent<DoorGunnerController>() != null)
		{
			DoorGunnerController doorGunner = root.GetComponent<DoorGunnerController>();
			return Mathf.Max(doorGunner.doorGunnerVariant, knownMaxVariant);
		}
		int maxVariant = 0;
		foreach (Transform item in root)
		{
			int childVariant = ParseChildrenAboutDoorGunners(item, knownMaxVariant);
			if (childVariant > maxVariant)
			{
				maxVariant = childVariant;
			}
		}
		return Mathf.Max(maxVariant, knownMaxVariant);
	}
}
