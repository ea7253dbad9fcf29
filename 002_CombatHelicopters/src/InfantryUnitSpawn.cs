/// <summary>
/// Unit spawn holding per-type infantry counts and a special-preference flag.
/// </summary>
[Beebyte.Obfuscator.Skip]
public class InfantryUnitSpawn : UnitSpawn
{
    public bool useSpecialPreference;
    public int regularAmount;
    public int rpgAmount;
    public int manpadAmount;
    public int mgAmount;
}
