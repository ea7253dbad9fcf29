/*
 * Keeps a team's vehicles coming back by producing them from template transforms after a delay;
 * each template spends one life per vehicle unless lives are unlimited. Start, or a later zone
 * capture, queues one initial order per template. Update runs at most every two seconds, tops up
 * the order queue and carries out due orders, all together in group mode or one per check
 * otherwise. When nothing more can be spawned and no tracked vehicle remains, OnRespawnDestroyed
 * fires once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// развертывание бронированной техники, если эта техника была уничтожена.
/// внимание! включает воспроизводство техники на старте, если working == true
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class VehicleRespawn : MonoBehaviour {
	[System.Serializable]
	[Beebyte.Obfuscator.SkipRename]
	public class Respawnee {
		public Transform example;
		public float initialDelay = 5f;
		public int life = 1;
		public float respawnTime = 120f;
		public string[] routes;
		/// <summary>
		/// Id of the vehicle most recently produced from this template; VehicleDead uses it to find
		/// which template a dying vehicle came from.
		/// </summary>
		public int lastSpawnedVehicleId;
	}


	[Beebyte.Obfuscator.SkipRename]
	public bool working = true;
	[Beebyte.Obfuscator.SkipRename]
	[Header("Для какой команды")]
	public int team = 1;

	[Beebyte.Obfuscator.SkipRename]
	public bool startOnCaptureByEnemy = false;
	[Beebyte.Obfuscator.SkipRename]
	public bool unlimitedLives = false;

	[Beebyte.Obfuscator.SkipRename]
	[Header("Оживающая техника")]
	public Respawnee[] respawnees;

	[Beebyte.Obfuscator.SkipRename]
	public bool groupDeal = false;

	[Beebyte.Obfuscator.SkipRename]
	public VehicleRespawnWasDestroyed OnRespawnDestroyed = new VehicleRespawnWasDestroyed();

	List<Vehicle> relatedVehicles = new List<Vehicle>();

	void Start() {
		if(!working) return;
		InitialOrder();
	}

	bool initialOrderDone = false;
	bool destroyed = false;

	void InitialOrder() {
		// The guard stops a later zone capture from queuing the initial orders a second time.
		if(initialOrderDone) return;
		if(respawnees == null) {
			Debug.LogError("Cannot do InitialOrder on " + name + ", respawnees == null");
			return;
		}
		foreach(var resp in respawnees) {
			respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.initialDelay));
		}
		initialOrderDone = true;
	}

	public void ControlingZoneWasLost(LandingZone lz, int byTeam) {
		if(byTeam == team) working = false;
	}

	public void ControlingZoneWasCaptured(LandingZone lz, int t) {
		// With startOnCaptureByEnemy set, the other team's capture restarts spawning: team 1 waits
		// for a capture by team 2 and the reverse.
		int subteam = startOnCaptureByEnemy ? (team == 1 ? 2 : 1) : team;
		if(subteam == t && !working) {
			working = true;
			InitialOrder();
		}
	}

	List<RespawnVehicleOrder> respawnOrders = new List<RespawnVehicleOrder>();
	float checkTime = 2;

	void Update() {
		if(respawnees == null) return;

		if(Time.time < checkTime) return;
		// Checks run at most every two seconds, the first after two seconds of game time.
		checkTime = Time.time + 2f;

		int maxVehiclesSpawnable = GetMaximumSpawnableVehicles();

		relatedVehicles.RemoveAll(v => v == null || v.state == 4);

		// орддера на новый респаун делаем, если все еще работаем
		if(working) {
			if(groupDeal) {
				if(respawnOrders.Count == 0 && relatedVehicles.Count == 0) {
					// порождающаяся техника умеет работать только как группа. значит при групповом режиме
					// добавляем в очередь сразу всю группу для респауна
					foreach(var resp in respawnees) {
						if(resp.life > 0)
							respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.respawnTime));
					}
				}
			} else {
				// порождающаяся техника - каждая независимо
				if(  maxVehiclesSpawnable > (relatedVehicles.Count + respawnOrders.Count)  ) {
					var resp = GetRespawnee();
					if(resp != null)
						respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.respawnTime));
					else
						Debug.LogError("Cant find proper respawnee on " + name);
				}
			}

		}

		// если есть ордера и не уничтожены мы пока
		if(working && respawnOrders.Count > 0) {

			if(groupDeal) {
				// возрождаем группой
				foreach(var resp in respawnOrders) {
					if(Time.time > resp.timeToRespawn) {
						ProduceVehicle(resp.resp);
					}
				}
				// Removes exactly the orders just produced, since Time.time is the same for the
				// whole frame.
				respawnOrders.RemoveAll(r => Time.time > r.timeToRespawn);
			} else {
				// по одному
				// находим уже готовый ордер
				var resporder = respawnOrders.Find(r => Time.time > r.timeToRespawn);
				if(resporder != null) {
					respawnOrders.Remove(resporder);
					ProduceVehicle(resporder.resp);
				}
			}
		} else {
			CheckSpawnDestroyed();
		}


	}

	void CheckSpawnDestroyed() {
		// или не можем больше воспроизводить, или нет ордеров и все заккончили
		if(!destroyed) {
			// While working, the respawn counts as destroyed only when no template has lives left
			// and no tracked vehicle remains.
			if(working && GetMaximumSpawnableVehicles() + relatedVehicles.Count == 0) {
				destroyed = true;
				OnRespawnDestroyed.Invoke(this);
			}
			if(!working && initialOrderDone && relatedVehicles.Count == 0) {
				destroyed = true;
				OnRespawnDestroyed.Invoke(this);
			}
		}
	}

	int GetMaximumSpawnableVehicles() {
		int maxX = 0;
		foreach(var resp in respawnees) if(resp.life > 0) {
			maxX++;
		}
		return maxX;
	}

	void ProduceVehicle(Respawnee respawn) {
		if(respawn.example == null) {
			Debug.LogError("Cant produce vehicle on " + name + " because it has no example!");
			return;
		}
		var route = respawn.routes[Random.Range(0, respawn.routes.Length)];
		var v = Battlefield.LocalIndexedPointProduceVehicle(0, respawn.example.position, respawn.example.rotation, respawn.example.name, team, route);

		relatedVehicles.Add(v);
		respawn.lastSpawnedVehicleId = v.id;

		if(!unlimitedLives)
			respawn.life--;
	}
	
	public void VehicleDead(Vehicle veh) {
		if(relatedVehicles.Contains(veh)) {
			var resp = GetRespawnee(veh.id);
			if(resp != null) {
				// In independent mode a death queues a replacement at once; in group mode Update
				// re-queues the whole group only when every vehicle is gone.
				if(!groupDeal) respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.respawnTime));
				relatedVehicles.Remove(veh);
			}
			CheckSpawnDestroyed();
		}
	}

	/// <summary>
	/// With id 0, returns the first template with lives left. Otherwise it finds the template whose
	/// last vehicle has that id and falls back to a random template when none matches. It returns
	/// null when the matched template has no lives.
	/// </summary>
	Respawnee GetRespawnee(int id = 0) {
		if(respawnees == null) return null;
		Respawnee availRespawnee = null;


		if(id == 0) {
			foreach(var resp in respawnees) {
				if(resp.life > 0) {
					availRespawnee = resp;
					break;
				}
			}

		} else {
			for (int i = 0, c=respawnees.Length; i < c; i++) {   
				if(respawnees[i].lastSpawnedVehicleId == id) {
					availRespawnee = respawnees[i];
					break;
				}
			}
			if(availRespawnee == null) {
					Debug.LogError("Cant find respawnee with lastVehicleId = " + id + " on " + name);
					availRespawnee = respawnees[Random.Range(0, respawnees.Length)];
			} else if(availRespawnee.life <= 0) {
				availRespawnee = null;
			}
						   
		}
		return availRespawnee;
	}

	class RespawnVehicleOrder {
		public Respawnee resp;
		public float timeToRespawn;

		public RespawnVehicleOrder(Respawnee ex, float when) {
			resp = ex;
			timeToRespawn = when;
		}
	}

	[System.Serializable]
	[Beebyte.Obfuscator.SkipRename]
	public class VehicleRespawnWasDestroyed: UnityEngine.Events.UnityEvent < VehicleRespawn > {}

}
