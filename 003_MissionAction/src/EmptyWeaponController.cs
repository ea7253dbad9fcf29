/*
 * Armament controller for a helicopter with no weapon: Shoot always returns false, and no short
 * name matches.
 */
using UnityEngine;
using Helicopters;

public class EmptyWeaponController : ArmamentController {

	protected override void PostAwake()
	{
	}

	#region implemented abstract members of ArmamentController

	public override bool Shoot ()
	{
		return false;
	}

	protected override int GetShortnameIndex (string shortName)
	{
		return -1;
	}

	#endregion
}
