/// <summary>
/// The WarriorController.type values of foot soldiers and of snipers.
/// </summary>
public static class MilitaryRoleInHelicopterGame
{
	public const int INFANTRY = (int)WarriorController.WarriorType.WARRIOR_TYPE_REGULAR_SOLDIER;
	public const int SNIPER = (int)WarriorController.WarriorType.WARRIOR_TYPE_SNIPER;
}
