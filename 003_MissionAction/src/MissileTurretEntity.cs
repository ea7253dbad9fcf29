/*
 * Holds the editor settings of a missile turret: launch mode, turret and launcher transforms, rack
 * missiles, aim limit transforms, team and profile name. On Start it adds a
 * MissileTurretController if the object has none, and that controller reads these fields.
 */
using UnityEngine;
using System.Collections.Generic;
using Beebyte.Obfuscator;

[SkipRename]
public class MissileTurretEntity : MonoBehaviour
{
	[Header("Закрытый запуск")]
	[SkipRename]
	public bool DirectionLaunch = false;
	
	[SkipRename]
	public Transform DirectionStart;

	[SkipRename]
	public Transform RotationalTurret;
	
	[SkipRename]
	public Transform RotationalLauncher;
	
	[SkipRename]
	public List<GameObject> RotationalMissiles;
	[SkipRename]
	public Transform RotationalLaunchPoint;
	
	[Space(12)]
	[Header("Лимиты пусковой зоны")]
	[SkipRename]
	public Transform RightLimit;
	
	[SkipRename]
	public Transform LeftLimit;
	
	/// <summary>
	/// Optional. When it is null, the controller uses -70 degrees as the upper pitch limit.
	/// </summary>
	[SkipRename]
	public Transform TopLimit;
	
	[SkipRename]
	public Transform BottomLimit;
	
	[Space(12)]
	[Header("Открытый запуск, с вращением")]
	[SkipRename]
	public bool RotationalLaunch = true;

	[Space(12)]
	[SkipRename]
	public int Team = 1;
	
	[SkipRename]
	public string TurretProfile = "DefaultMissileTurret";
	
	void Start()
	{
		CreateMissileTurret();
	}
	
	private void CreateMissileTurret()
	{
		if (gameObject.GetComponent<MissileTurretController>() == null) {
			MissileTurretController script = gameObject.AddComponent<MissileTurretController>();
		}
	}
}
