/*
 * Shows either the ammo count with a proportional fill or, while refilling in the air, only the
 * refill progress bar.
 */
namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
	public class AirRefillableIndicator : WeaponIndicator
	{
		public void SetAmount(int amount, int maxAmount, bool airRefilling, float airRefillProgress)
		{
			ShowAmount = !airRefilling;

			if (!airRefilling)
			{
				SetAmount(amount);
				//индикация количества
				SetFillAmount(amount, maxAmount);
			} //или индикация времени
			else
			{
				SetFillAmount(airRefillProgress);
			}
		}
	}
}
