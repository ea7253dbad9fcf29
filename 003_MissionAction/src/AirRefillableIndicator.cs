/*
 * Extends the weapon indicator. While airRefilling is set, it hides the number and uses
 * airRefillProgress as the fill. Otherwise the fill comes from amount over maxAmount.
 */
using UnityEngine;

public class AirRefillableIndicator : WeaponIndicator
{
    public void SetAmount(int amount, int maxAmount, bool airRefilling, float airRefillProgress)
    {
        ShowAmount = !airRefilling;
        if (airRefilling == false)
        {
            SetAmount(amount);
            SetFillAmount(amount, maxAmount);
        }
        else
        {
            SetFillAmount(airRefillProgress);
        }
    }
}
