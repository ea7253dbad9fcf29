/// <summary>
/// The infantry kinds missions spawn, by their WarriorController type codes.
/// </summary>
public static class WarriorsPool
{
	public enum WarriorType
	{
		ManPad = WarriorController.WARRIOR_MANPAD,
		RPGMan = WarriorController.WARRIOR_RPG,
		Rifleman = WarriorController.WARRIOR_RIFLEMAN,
		MachineGunner = WarriorController.WARRIOR_HEAVY_MG
	}
}
