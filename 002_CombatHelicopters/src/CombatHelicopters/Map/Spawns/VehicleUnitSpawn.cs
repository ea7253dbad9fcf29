/*
 * Adds the route name and unit-selection settings that vehicle spawns share. Subclasses look up
 * their vehicles by specialPath.
 */
using System.Collections.Generic;
using CombatHelicopters.Common;

namespace CombatHelicopters.Map.Spawns
{
    [Beebyte.Obfuscator.Skip]
    public class VehicleUnitSpawn : UnitSpawn
    {
        public string specialPath = "";
        public bool useSpecialPreference;
        public List<MissionMaster.UnitChoice> units;
    }
}
