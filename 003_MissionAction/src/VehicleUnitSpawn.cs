using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Для порождения вражеского отряда независимо от указанного subteam-а
/// </summary>
[Beebyte.Obfuscator.Skip]
public class VehicleUnitSpawn : UnitSpawn {
	
	/// <summary>
	/// Route name handed to spawned vehicles; an empty value means no special route.
	/// </summary>
	public string specialPath = string.Empty;
	public bool useSpecialPreference;
	public List<MissionMaster.UnitChoice> units;
}
