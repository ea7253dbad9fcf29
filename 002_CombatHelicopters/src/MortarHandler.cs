/*
 * Announces a mortar soldier's arrival: when WarriorController reports the soldier sat down, the
 * static OnSoldierArrived event is raised with this handler and the controller's destination;
 * standing up raises nothing.
 */
using System;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(WarriorController))]
public class MortarHandler : ModernBehaviour
{
	public WarriorController WarriorController { get; private set; }

	private void Awake()
	{
		WarriorController = GetComponent<WarriorController>();
		WarriorController.OnSitChanged += SitChanged;
	}

	// CLIENTS - SERVER
	public static Action<MortarHandler, Vector3> OnSoldierArrived = delegate { };
	public void SitChanged(bool isSitting) {
		if(!isSitting) {
			return;
		}
		Vector3 destination = WarriorController.destination;
		OnSoldierArrived(this,destination);
		CombatHelicopters.Photon.PhotonStarter.Ref.IsLowestActorId();
	}
}
