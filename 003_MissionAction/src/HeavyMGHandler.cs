/*
 * Links a warrior to a gun turret so the turret's target choice is shared over the network, and
 * the turret stops when the warrior dies. Start wires the turret's target callback and the
 * warrior's death event, then runs the turret for the warrior's team. If an HMG profile exists, it
 * then overwrites the turret settings and the warrior's health. A chosen target travels as "h_t"
 * from TurretFoundTarget to RemoteMessage on the other copies, which hand it to the turret.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;

public class HeavyMGHandler : MonoBehaviour
{

    public GunTurretController turret;
    private WarriorController warrior;
	
	void Start () {
        warrior = GetComponent<WarriorController>();
		turret.RegisterTargetDecidedCallback (TurretFoundTarget);
		warrior.OnSoldierDead += WarriorBecameDead;
		turret.OperationWithTimeout(warrior.GetTeam(), 15.0f);
		ApplyHMGProfile();
	}

    private void ApplyHMGProfile() 
    {
        var profile = GameData.FindHMGProfile(); 
        if (profile == null) {
            return;
        }

        this.turret.ApplyGunTurretProfile(profile);
        // The profile's health is cast to int, so any fractional part is dropped.
        this.warrior.health = (int)profile.health;
    }
	
	public void TurretFoundTarget (int targetId)
	{
		ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable ();
		ht.Add ("h_t", targetId);
		warrior.SendRemoteMessage (ht);

        // In historic mode below difficulty 3, an enemy gun within 1000 units of the main camera
        // is revealed for 20 seconds each time it picks a target.
        if (PlayerData.IsHistoric && 
            PlayerData.HistoricSettings.Difficulty < 3 && 
            Vector3.Distance(transform.position, Camera.main.transform.position) < 1_000f) 
        {
            if (warrior.team != PlayerData.CurrentTeam) {
                float paintedFor = 20.0f;
                bool saved = false;
                warrior.PaintForNext(paintedFor, -1 /* -1 для указания неигрока */, saved);
                MatchLogic.Instance.SkyScanner.SoldierSpotted(warrior.id, paintedFor, false);
            }
        }
	}

	public void RemoteMessage (ExitGames.Client.Photon.Hashtable hashtable)
	{
		if (hashtable.ContainsKey("h_t")) {
			int targetId = (int)hashtable["h_t"];
			turret.NetworkReceiveTarget(targetId);
		}
	}

	public void WarriorBecameDead()
	{
		turret.NotOperational();
	}
}
