/// <summary>
/// Soldier kinds: the WarriorController.type values a mission may evacuate, and the special
/// soldiers a squad's helicopter carries, numbered as squad soldier types (0 is the regular soldier).
/// </summary>
public static class SoldierType
{
	public const int DismountedInfantry = (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER;
	public const int Crew = (int)WarriorController.WarriorType.WARRIOR_TYPE_CONFU;

	public enum Type
	{
		commander = 1,
		diversant = 2,
		medic = 3
	}
}
