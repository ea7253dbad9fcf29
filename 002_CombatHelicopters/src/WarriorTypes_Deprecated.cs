/// <summary>
/// Older names of WarriorController type codes.
/// </summary>
public enum WarriorTypes_Deprecated
{
	Mortar = WarriorController.WARRIOR_MORTAR
}
