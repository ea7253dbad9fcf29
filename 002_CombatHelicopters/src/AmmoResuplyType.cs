using CombatHelicopters.Behaviours.Landing;

/// <summary>
/// Refill types a helicopter announces after resupply: a full refill at a helipad, and the
/// partial one when supplying mortars.
/// </summary>
public enum AmmoResuplyType
{
	RESUPLY_HELI = EnhancedLandingBayController.RefillFull,
	RESUPLY_SUPPLY_MORTARS = EnhancedLandingBayController.RefillPartial
}
