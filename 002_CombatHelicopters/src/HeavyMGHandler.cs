/*
 * Links a heavy machine-gun turret to the warrior it sits on. Start wires the turret's target
 * callback and the warrior's death event, then applies the HMG profile to both. Each target the
 * local turret picks is sent to remote copies under the "h_t" key, and RemoteMessage feeds it back
 * into their turret.
 */
using UnityEngine;
using System.Collections;
using JEM.Unity.Common;

public class HeavyMGHandler : MonoBehaviour
{
	public GunTurretController turret;

	WarriorController warrior;

	void Start()
	{
		// The warrior must be fetched first, since every later step in Start uses it.
		warrior = GetComponent<WarriorController>();
		turret.RegisterTargetDecidedCallback(TurretFoundTarget);
		warrior.OnSoldierDead += WarriorBecameDead;

		turret.OperationWithTimeout((int)warrior.GetTeam(), 15f);

		ApplyHMGProfile();
	}

	void ApplyHMGProfile()
	{
		var hmgProfile = GameData.FindHMGProfile();
		if(hmgProfile == null) {
			return;
		}
		turret.ApplyGunTurretProfile(hmgProfile);		
		// Profile health is truncated to an int; for example, 350.9 becomes 350.
		warrior.health = (int)hmgProfile.health;	
	}

	public void TurretFoundTarget(int targetId)
	{
		var mes = new ExitGames.Client.Photon.Hashtable();
		mes.Add("h_t", targetId);
		warrior.SendRemoteMessage(mes);
		// Painting happens only in historic mode below difficulty 3, within 1000 units of the main
		// camera, and only for warriors not on the player's team.
		if (PlayerData.IsHistoric && PlayerData.HistoricSettings.Difficulty < 3 && Vector3.Distance(transform.position, Camera.main.transform.position) < 1000) {
			if (warrior.Team != PlayerData.CurrentTeam) {
				var paintTime = 20f;
				warrior.PaintForNext(paintTime);				
				MatchLogic.Instance.SkyScanner.SoldierSpotted(warrior.id, paintTime, false);
			}			
		}
	}

	public void RemoteMessage(ExitGames.Client.Photon.Hashtable hashtable)
	{
		// Messages without the "h_t" key are ignored, so other keys can share the same message
		// channel.
		if (hashtable.ContainsKey("h_t"))
		{
			int targetId = (int)hashtable["h_t"];
			turret.NetworkReceiveTarget(targetId);
		}
	}

	public void WarriorBecameDead()
	{
		turret.NotOperational();
	}
}
