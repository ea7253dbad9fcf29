/*
 * Raises the static OnSoldierArrived event with the soldier's destination each time the warrior
 * sits down.
 */
using UnityEngine;

[RequireComponent(typeof(WarriorController))]
public class MortarHandler : ModernBehaviour
{
	public WarriorController WarriorController
	{
		get;
		private set;
	}

	private void Awake()
	{
		WarriorController = GetComponent<WarriorController>();
		// Subscribed in Awake, never removed.
		WarriorController.OnSitChanged += this.SitChanged;
	}

	public void SitChanged(bool isSitting)
	{
		if(isSitting)
		{
			Vector3 dest = WarriorController.destination;
			OnSoldierArrived(this, dest);
			if(PhotonStarter.Ref.IsLowestActorId())
			{
			}
		}
	}
	//handler, target position
	public static System.Action<MortarHandler, Vector3> OnSoldierArrived = (_, __) => {};
}
