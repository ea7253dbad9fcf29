/*
 * Keeps a shared registry of cargo crates (ammo or repair) and the spots they spawn on. The
 * leading client, or any client in a training flight, spawns new crates on empty spots, and every
 * crate's lifecycle is mirrored to other players as Hashtable messages. Local changes such as
 * hook, unhook, landing, destroy and erase update the CargoBehaviour and then call a Send method,
 * which puts a message code at key 0 and hands the table to Battlefield.SendCargoUpdate.
 * ReceiveNetworkUpdate dispatches incoming tables by that code; each Receive method finds the
 * crate by cargoId or spawns it if the id is unknown. Spots, crates, the id counter and the
 * pending connect queue are static, so they are reset only by ClearCargo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

public class CargoSystem : Singleton<CargoSystem>
{
	public string cargoRootName = "_Cargo";
	public GameObject cargoPrefab;
	public float cargoRepairRadius = 100f;
	public float cargoReammoRadius = 100f;
	public GameObject prefabRemkom;
	public GameObject prefabAmmo;
	public GameObject prefabRemkomPlyuk;
	public GameObject prefabAmmoPlyuk;
	private static CargoSystem Instance = null;
	/// <summary>
	/// Spots added through RegisterCargoPlace, with duplicates skipped. Spawning is tried only
	/// while there are more spots than live crates.
	/// </summary>
	private static List<CargoPlace> cargoPlaces = new List<CargoPlace>();
	/// <summary>
	/// Every crate known locally, whether spawned here or created from a message. cargoId
	/// identifies the same crate on every client.
	/// </summary>
	private static List<CargoBehaviour> behaviours = new List<CargoBehaviour>();
	/// <summary>
	/// Next id for a locally spawned crate. Receivers raise it past any id they see, so a later
	/// local spawn does not reuse a remote id: receiving id 7 while the counter is 3 sets it to 8.
	/// </summary>
	private static int cargoCounter = 1;
	/// <summary>
	/// Connect messages that named a helicopter not yet found are queued here. Each new deferral
	/// pushes this time 3 seconds ahead, and the queue head is retried once Time.time passes it.
	/// </summary>
	private static float connectWaitTill = 0f;
	private static List<Hashtable> connectWaitList = new List<Hashtable>();
	public const int CARGO_TYPE_AMMO = 1;
	public const int CARGO_TYPE_REPAIR = 2;
	private GameObject cargoRoot = null;
	/// <summary>
	/// Seconds between spawn checks outside training flights; training flights check every 0.5
	/// seconds.
	/// </summary>
	private float respawnCheckCooldown = 5f;
	private float nextRespawnCheck = 0f;
	/// <summary>
	/// Message codes stored at key 0 of each cargo update. The Build and Send methods and
	/// ReceiveNetworkUpdate use the same values as literals.
	/// </summary>
	private const int NETWORK_DEPLOYED = 1;
	private const int NETWORK_CONNECTED = 2;
	private const int NETWORK_FALLING = 3;
	private const int NETWORK_DESTROYED = 4;
	private const int NETWORK_ERASED = 5;
	private const int NETWORK_REPORT = 6;
	public CargoSystem()
	{
	}

	private void Start()
	{
		// Static methods read the radii, prefabs and cargoRoot through Instance, so they depend on
		// Start having run.
		Instance = this;
		// Reuses an existing scene object with this name as the parent for spawned crates, and
		// creates one if none exists.
		cargoRoot = GameObject.Find(cargoRootName);
		if (cargoRoot == null)
		{
			cargoRoot = new GameObject(cargoRootName);
		}
	}

	private void Update()
	{
		// On the first frame this only schedules the first check instead of running it
		// immediately.
		if (nextRespawnCheck == 0.0f)
		{
			nextRespawnCheck = Time.time + (PhotonLauncher.Ref.IsTrainingFlight() ? 0.5f : respawnCheckCooldown);
		}
		if (Time.time > nextRespawnCheck)
		{
			nextRespawnCheck = Time.time + (PhotonLauncher.Ref.IsTrainingFlight() ? 0.5f : respawnCheckCooldown);
			CheckAndRespawn();
		}
	}

	private void CheckAndRespawn()
	{
		// Only the queue head is retried per check. It is retried with retry false, so a second
		// miss is logged and dropped rather than queued again.
		if (connectWaitList.Count > 0 && Time.time > connectWaitTill)
		{
			CargoSystem.ReceiveCargoConnected(connectWaitList[0], false);
			connectWaitList.RemoveAt(0);
		}
		// Only the leading client spawns crates, except in training flights; other clients learn
		// of new crates through deployed messages.
		if (!Battlefield.IsLeading() && !PhotonLauncher.Ref.IsTrainingFlight())
		{
			return;
		}
		if (PlayerData.IsHistoric)
		{
			return;
		}
		// Picks team 1 or 2 at random to serve first and falls back to the other team, so at most
		// one crate spawns per check.
		int num = 1;
		if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
		{
			num = 2;
		}
		// In a mission only the player's current team is served; if the random pick is the other
		// team, the first attempt is skipped.
		if (PlayerData.IsMission && PlayerData.CurrentTeam != num)
		{
		}
		else if (cargoPlaces.Count > behaviours.Count && CheckAndSpawnForTeam(num))
		{
			return;
		}
		int num2 = (num != 1) ? 1 : 2;
		if (PlayerData.IsMission && PlayerData.CurrentTeam != num2)
		{
			return;
		}
		if (cargoPlaces.Count > behaviours.Count && CheckAndSpawnForTeam(num2))
		{
			return;
		}
	}

	private bool CheckAndSpawnForTeam(int checkTeam)
	{
		// Spawns only when the team has fewer crates than spots. The type keeps the counts
		// balanced: ammo if ammo count is at most repair count, otherwise repair. With 2 ammo and
		// 1 repair, a repair crate spawns. The first spot whose CheckIfEmpty is true is filled;
		// returns false if no spot is empty.
		List<CargoPlace> list = cargoPlaces.FindAll((CargoPlace p) => p.team == checkTeam);
		if (list.Count > 0)
		{
			List<CargoBehaviour> list2 = behaviours.FindAll((CargoBehaviour beh) => beh.cargoTeam == checkTeam);
			if (list2.Count < list.Count)
			{
				int num = list2.FindAll((CargoBehaviour c) => c.cargoType == 1).Count;
				int num2 = list2.FindAll((CargoBehaviour c) => c.cargoType == 2).Count;
				using (List<CargoPlace>.Enumerator enumerator = list.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						CargoPlace current = enumerator.Current;
						if (current.CheckIfEmpty())
						{
							SpawnProperCargo(current, num <= num2 ? 1 : 2, checkTeam);
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	private void SpawnProperCargo(CargoPlace atPlace, int cargoType, int forTeam)
	{
		// The crate is placed half a unit above the spot. The id is taken before the counter
		// advances, and the crate is registered before it is announced.
		CargoBehaviour cargoBehaviour = SpawnCargo(cargoCounter, cargoType, forTeam, atPlace.transform.position + Vector3.up * 0.5f);
		cargoCounter++;
		behaviours.Add(cargoBehaviour);
		cargoBehaviour.GetDeployedTo(atPlace.transform.position + Vector3.up * 0.5f);
		CargoSystem.SendCargoDeployed(cargoBehaviour);
	}

	private CargoBehaviour SpawnCargo(int id, int type, int forTeam, Vector3 where)
	{
		// Any type other than repair uses the ammo prefab.
		GameObject original = (type != CARGO_TYPE_REPAIR) ? this.prefabAmmo : this.prefabRemkom;
		// The map-specific prefabs are used only when both of them are assigned.
		if (PhotonLauncher.Ref.LoadedMapName == "map_plyuk" && this.prefabRemkomPlyuk != null && this.prefabAmmoPlyuk != null)
		{
			original = ((type != CARGO_TYPE_REPAIR) ? this.prefabAmmoPlyuk : this.prefabRemkomPlyuk);
		}
		// Pooled spawn rotated -90 degrees about X. A new CargoBehaviour is added to the spawned
		// object each time.
		GameObject gameObject = ObjectPoolExtensions.Spawn(original, this.cargoRoot.transform, where, Quaternion.Euler(-90f, 0f, 0f));
		CargoBehaviour cargoBehaviour = gameObject.AddComponent<CargoBehaviour>();
		cargoBehaviour.cargoId = id;
		cargoBehaviour.cargoTeam = forTeam;
		cargoBehaviour.cargoType = type;
		return cargoBehaviour;
	}

	public static bool IsAnyCargoNear(Vector3 pos, float radius = 100f)
	{
		// Distance is measured on the XZ plane, so height is ignored. Crates in any state count
		// here, unlike the deployed-only check below.
		return behaviours.Exists((CargoBehaviour cargo) => Vector2.Distance(cargo.transform.position.GetXZ(), pos.GetXZ()) <= radius);
	}

	public static bool IsAnyCargoDeployedNear(Vector3 pos, float radius = 100f)
	{
		return behaviours.Exists((CargoBehaviour cargo) => cargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && Vector2.Distance(cargo.transform.position.GetXZ(), pos.GetXZ()) <= radius);
	}

	/// <summary>
	/// The Contains guard means a crate already removed from the registry is not announced a second
	/// time.
	/// </summary>
	public static void CargoWasErased(CargoBehaviour cargo)
	{
		if (behaviours.Contains(cargo))
		{
			behaviours.Remove(cargo);
			CargoSystem.SendCargoErased(cargo);
		}
	}

	public static void CargoWasDestroyed(CargoBehaviour cargo)
	{
		if (behaviours.Contains(cargo))
		{
			behaviours.Remove(cargo);
			CargoSystem.SendCargoDestroyed(cargo);
		}
	}

	/// <summary>
	/// Used for state changes the crate makes by itself; these only notify other clients and leave
	/// the registry unchanged.
	/// </summary>
	public static void CargoUnhookedByItself(CargoBehaviour cargo)
	{
		CargoSystem.SendCargoFalling(cargo);
	}

	public static void CargoDeployedByItself(CargoBehaviour cargo)
	{
		CargoSystem.SendCargoDeployed(cargo);
	}

	public static void HookCargo(PhotonLocalHelicopter plh, CargoBehaviour cargo)
	{
		// Only a deployed crate can be hooked. The connect message carries this helicopter's actor
		// id from the crate.
		if (cargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED)
		{
			cargo.AttachTo(plh);
			CargoSystem.SendCargoConnected(cargo);
		}
	}

	public static void UnhookCargo(PhotonLocalHelicopter plh, CargoBehaviour cargo)
	{
		if (cargo.IsAttachedTo(plh))
		{
			cargo.Detach(true);
			CargoSystem.SendCargoFalling(cargo);
		}
	}

	/// <summary>
	/// Destroys the crate only if it hangs from this local helicopter, then broadcasts the
	/// destruction.
	/// </summary>
	public static void ClearHelicopter(PhotonLocalHelicopter plh, CargoBehaviour cargo)
	{
		if (cargo.IsAttachedTo(plh))
		{
			cargo.GetDestroyed(0);
			CargoSystem.SendCargoDestroyed(cargo);
		}
	}

	/// <summary>
	/// Destroys the first crate found attached to the remote helicopter, locally and without
	/// sending a message.
	/// </summary>
	public static void ClearHelicopter(PhotonRemoteHelicopter prh)
	{
		if (behaviours.Exists((CargoBehaviour b) => b.IsAttachedTo(prh)))
		{
			CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour b) => b.IsAttachedTo(prh));
			cargoBehaviour.GetDestroyed(0);
		}
	}

	public static bool IsRepairCargoNear(int forTeam, Vector3 position)
	{
		// A crate counts only if it is deployed, is a repair crate of the same team, and lies
		// strictly inside cargoRepairRadius on the XZ plane.
		return behaviours.Exists((CargoBehaviour beh) => beh.cargoTeam == forTeam && beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && beh.cargoType == CARGO_TYPE_REPAIR && Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < Instance.cargoRepairRadius);
	}

	public static int GetNearestRepairCargoSupplier(int forTeam, Vector3 position)
	{
		// Returns the supplier of the first matching crate in registry order, not the closest one,
		// or 0 when none matches.
		CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour beh) => beh.cargoTeam == forTeam && beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && beh.cargoType == CARGO_TYPE_REPAIR && Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < Instance.cargoRepairRadius);
		if (cargoBehaviour != null)
		{
			return cargoBehaviour.cargoSupplier;
		}
		return 0;
	}

	public static bool IsReammoCargoNear(int forTeam, Vector3 position)
	{
		// Same test as the repair check, but for ammo crates within cargoReammoRadius.
		return behaviours.Exists((CargoBehaviour beh) => beh.cargoTeam == forTeam && beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && beh.cargoType == 1 && Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < Instance.cargoReammoRadius);
	}

	public static int GetNearestRearmCargoSupplier(int forTeam, Vector3 position)
	{
		CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour beh) => beh.cargoTeam == forTeam && beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && beh.cargoType == 1 && Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < Instance.cargoReammoRadius);
		if (cargoBehaviour != null)
		{
			return cargoBehaviour.cargoSupplier;
		}
		return 0;
	}

	/// <summary>
	/// Destroys every crate object, then resets all static state, including the registered spots.
	/// </summary>
	public static void RemoveAndClear()
	{
		foreach (CargoBehaviour cargoBehaviour in behaviours)
		{
			UnityEngine.Object.Destroy(cargoBehaviour.gameObject);
		}
		CargoSystem.ClearCargo();
	}

	/// <summary>
	/// Resets the registry without destroying any objects, and restarts ids at 1.
	/// </summary>
	public static void ClearCargo()
	{
		cargoCounter = 1;
		connectWaitList.Clear();
		behaviours.Clear();
		cargoPlaces.Clear();
	}

	public static void RegisterCargoPlace(CargoPlace cp)
	{
		if (!cargoPlaces.Contains(cp))
		{
			cargoPlaces.Add(cp);
		}
	}

	/// <summary>
	/// Returns the nearest deployed crate of the team within distance on the XZ plane, or null if
	/// there is none. Sorting is skipped when only one crate matches.
	/// </summary>
	public static CargoBehaviour CheckForClosestWaitingCargo2D(int forTeam, Vector3 position, float distance)
	{
		List<CargoBehaviour> list = behaviours.FindAll((CargoBehaviour b) => b.cargoTeam == forTeam && b.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && Vector2.Distance(b.transform.position.GetXZ(), position.GetXZ()) < distance);
		if (list.Count > 1)
		{
			list.Sort((CargoBehaviour c1, CargoBehaviour c2) => Vector2.Distance(c1.GetXZ(), position.GetXZ()).CompareTo(Vector2.Distance(c2.GetXZ(), position.GetXZ())));
			return list[0];
		}
		if (list.Count == 1)
		{
			return list[0];
		}
		return null;
	}

	private static void SendCargoDeployed(CargoBehaviour cargo)
	{
		CargoSystem.SendNetworkUpdate(CargoSystem.BuildCargoDeployed(cargo));
	}

	/// <summary>
	/// Key layout: 0 code, 1 id, 2 team, 3 type, 4 world position, 5 supplier. Receivers unbox
	/// these with explicit int and Vector3 casts, so the layout must match on both sides.
	/// </summary>
	private static Hashtable BuildCargoDeployed(CargoBehaviour cargo)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 1);
		hashtable.Add(1, cargo.cargoId);
		hashtable.Add(2, cargo.cargoTeam);
		hashtable.Add(3, cargo.cargoType);
		hashtable.Add(4, cargo.transform.position);
		hashtable.Add(5, cargo.cargoSupplier);
		return hashtable;
	}

	/// <summary>
	/// A known id is re-deployed at the sent position with the supplier updated. An unknown id is
	/// spawned under the sender's id, so all clients share it.
	/// </summary>
	private static void ReceiveCargoDeployed(Hashtable info)
	{
		int num = (int)info[1];
		int num2 = (int)info[2];
		int num3 = (int)info[3];
		Vector3 position = (Vector3)info[4];
		int supplier = (int)info[5];
		if (behaviours.Exists((CargoBehaviour c) => c.cargoId == num))
		{
			CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour c) => c.cargoId == num);
			cargoBehaviour.GetDeployedTo(position);
			cargoBehaviour.ChangeSupplierFromNetwork(supplier);
		}
		else
		{
			CargoBehaviour cargoBehaviour2 = CargoSystem.Instance.SpawnCargo(num, num3, num2, position);
			cargoBehaviour2.GetDeployedTo(position);
			cargoBehaviour2.ChangeSupplierFromNetwork(supplier);
			behaviours.Add(cargoBehaviour2);
			if (cargoCounter <= num)
			{
				cargoCounter = num + 1;
			}
		}
	}

	private static void SendCargoConnected(CargoBehaviour cargo)
	{
		CargoSystem.SendNetworkUpdate(CargoSystem.BuildCargoConnected(cargo));
	}

	/// <summary>
	/// The first five keys match the deployed layout, but key 5 holds the carrying actor id and the
	/// supplier moves to key 6.
	/// </summary>
	private static Hashtable BuildCargoConnected(CargoBehaviour cargo)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 2);
		hashtable.Add(1, cargo.cargoId);
		hashtable.Add(2, cargo.cargoTeam);
		hashtable.Add(3, cargo.cargoType);
		hashtable.Add(4, cargo.transform.position);
		hashtable.Add(5, cargo.GetConnectedActorId());
		hashtable.Add(6, cargo.cargoSupplier);
		return hashtable;
	}

	/// <summary>
	/// If the carrying helicopter is not present yet, the message is queued when retry is true and
	/// logged otherwise. When the crate is already connected, the lower actor id wins: held by 3, a
	/// message for 5 is ignored; held by 5, a message for 3 moves it. An unknown crate is spawned
	/// 10 units below the helicopter's center before being attached.
	/// </summary>
	private static void ReceiveCargoConnected(Hashtable info, bool retry = true)
	{
		int num = (int)info[1];
		int num2 = (int)info[2];
		int num3 = (int)info[3];
		Vector3 position = (Vector3)info[4];
		int connectedActorId = (int)info[5];
		int supplier = (int)info[6];
		if (behaviours.Exists((CargoBehaviour c) => c.cargoId == num))
		{
			PhotonHelicopterBase photonHelicopter = Battlefield.GetPhotonHelicopter(connectedActorId);
			if (photonHelicopter == null)
			{
				if (retry)
				{
					connectWaitTill = Time.time + 3f;
					connectWaitList.Add(info);
				}
				else
				{
					Debug.LogFormat("CargoSystem.ReceiveCargoConnected, cant find helicopter for actorId = {0} after retry", new object[]
					{
						connectedActorId
					});
				}
			}
			else
			{
				CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour c) => c.cargoId == num);
				if (cargoBehaviour.GetState() == CargoBehaviour.CargoState.CARGO_CONNECTED)
				{
					if (cargoBehaviour.GetConnectedActorId() <= connectedActorId)
					{
						return;
					}
					cargoBehaviour.GetConnectedTo(photonHelicopter);
					cargoBehaviour.ChangeSupplierFromNetwork(supplier);
				}
				else
				{
					cargoBehaviour.GetConnectedTo(photonHelicopter);
					cargoBehaviour.ChangeSupplierFromNetwork(supplier);
				}
			}
		}
		else
		{
			PhotonHelicopterBase photonHelicopter2 = Battlefield.GetPhotonHelicopter(connectedActorId);
			if (photonHelicopter2 == null)
			{
				if (retry)
				{
					connectWaitTill = Time.time + 3f;
					connectWaitList.Add(info);
				}
				else
				{
					Debug.LogFormat("CargoSystem.ReceiveCargoConnected, cant find helicopter for actorId = {0} after retry", new object[]
					{
						connectedActorId
					});
				}
			}
			else
			{
				CargoBehaviour cargoBehaviour2 = CargoSystem.Instance.SpawnCargo(num, num3, num2, photonHelicopter2.GetCenterPosition() - Vector3.up * 10f);
				if (cargoCounter <= num)
				{
					cargoCounter = num + 1;
				}
				cargoBehaviour2.GetConnectedTo(photonHelicopter2);
				cargoBehaviour2.ChangeSupplierFromNetwork(supplier);
				behaviours.Add(cargoBehaviour2);
			}
		}
	}

	/// <summary>
	/// Falling, destroyed and erased messages carry only the code and the id.
	/// </summary>
	private static void SendCargoFalling(CargoBehaviour cargo)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 3);
		hashtable.Add(1, cargo.cargoId);
		CargoSystem.SendNetworkUpdate(hashtable);
	}

	private static void ReceiveCargoFalling(Hashtable info)
	{
		int num = (int)info[1];
		if (behaviours.Exists((CargoBehaviour c) => c.cargoId == num))
		{
			CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour c) => c.cargoId == num);
			cargoBehaviour.GetFalling();
		}
		else
		{
			Debug.LogFormat("CargoSystem.ReceiveCargoFalling cant cargo {0} to start falling", new object[]
			{
				num
			});
		}
	}

	private static void SendCargoDestroyed(CargoBehaviour cargo)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 4);
		hashtable.Add(1, cargo.cargoId);
		CargoSystem.SendNetworkUpdate(hashtable);
	}

	/// <summary>
	/// The crate is removed from the registry before it is destroyed; unknown ids are only logged.
	/// </summary>
	private static void ReceiveCargoDestroyed(Hashtable info)
	{
		int num = (int)info[1];
		if (behaviours.Exists((CargoBehaviour c) => c.cargoId == num))
		{
			CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour c) => c.cargoId == num);
			behaviours.Remove(cargoBehaviour);
			cargoBehaviour.GetDestroyed(0);
		}
		else
		{
			Debug.LogFormat("CargoSystem.ReceiveCargoDestroyed cant cargo {0} to destroy", new object[]
			{
				num
			});
		}
	}

	private static void SendCargoErased(CargoBehaviour cargo)
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 5);
		hashtable.Add(1, cargo.cargoId);
		CargoSystem.SendNetworkUpdate(hashtable);
	}

	/// <summary>
	/// Handles an erase the same way as a destroy, but calls GetErased.
	/// </summary>
	private static void ReceiveCargoErased(Hashtable info)
	{
		int num = (int)info[1];
		if (behaviours.Exists((CargoBehaviour c) => c.cargoId == num))
		{
			CargoBehaviour cargoBehaviour = behaviours.Find((CargoBehaviour c) => c.cargoId == num);
			behaviours.Remove(cargoBehaviour);
			cargoBehaviour.GetErased();
		}
		else
		{
			Debug.LogFormat("CargoSystem.ReceiveCargoErased cant cargo {0} to destroy", new object[]
			{
				num
			});
		}
	}

	public static void SendNetworkUpdate(Hashtable cargoUpdate)
	{
		Battlefield.SendCargoUpdate(cargoUpdate);
	}

	/// <summary>
	/// Tables without key 0 are rejected with an error; codes outside 1 to 6 are silently ignored.
	/// </summary>
	public static void ReceiveNetworkUpdate(Hashtable cargoUpdate)
	{
		if (!cargoUpdate.ContainsKey(0))
		{
			Debug.LogError("CargoSystem.ReceiveNetworkUpdate without code");
			return;
		}
		int num = (int)cargoUpdate[0];
		if (num == 1)
		{
			CargoSystem.ReceiveCargoDeployed(cargoUpdate);
		}
		else if (num == 2)
		{
			CargoSystem.ReceiveCargoConnected(cargoUpdate, true);
		}
		else if (num == 3)
		{
			CargoSystem.ReceiveCargoFalling(cargoUpdate);
		}
		else if (num == 4)
		{
			CargoSystem.ReceiveCargoDestroyed(cargoUpdate);
		}
		else if (num == 5)
		{
			CargoSystem.ReceiveCargoErased(cargoUpdate);
		}
		else if (num == 6)
		{
			CargoSystem.ReceiveCargoReport(cargoUpdate);
		}
	}

	public static bool HasCargo()
	{
		return behaviours.Count > 0;
	}

	/// <summary>
	/// Snapshot of the connected and deployed crates; crates in other states are left out. Key 1
	/// holds the connected tables and key 2 the deployed ones, and each key is added only when its
	/// list is non-empty.
	/// </summary>
	public static Hashtable PrepareCargoReport()
	{
		Hashtable hashtable = new Hashtable();
		hashtable.Add(0, 6);
		List<Hashtable> list = new List<Hashtable>();
		List<Hashtable> list2 = new List<Hashtable>();
		foreach (CargoBehaviour cargoBehaviour in behaviours)
		{
			if (cargoBehaviour.GetState() == CargoBehaviour.CargoState.CARGO_CONNECTED)
			{
				list.Add(CargoSystem.BuildCargoConnected(cargoBehaviour));
			}
			else if (cargoBehaviour.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED)
			{
				list2.Add(CargoSystem.BuildCargoDeployed(cargoBehaviour));
			}
		}
		if (list.Count > 0)
		{
			hashtable.Add(1, list.ToArray());
		}
		if (list2.Count > 0)
		{
			hashtable.Add(2, list2.ToArray());
		}
		return hashtable;
	}

	/// <summary>
	/// Connected entries are replayed before deployed ones, with retry on, so crates whose
	/// helicopter is missing are queued.
	/// </summary>
	private static void ReceiveCargoReport(Hashtable report)
	{
		bool flag = report.ContainsKey(1);
		bool flag2 = report.ContainsKey(2);
		if (flag)
		{
			Hashtable[] array = (Hashtable[])report[1];
			Hashtable[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				Hashtable info = array2[i];
				CargoSystem.ReceiveCargoConnected(info, true);
			}
		}
		if (flag2)
		{
			Hashtable[] array3 = (Hashtable[])report[2];
			Hashtable[] array4 = array3;
			for (int j = 0; j < array4.Length; j++)
			{
				Hashtable info2 = array4[j];
				CargoSystem.ReceiveCargoDeployed(info2);
			}
		}
	}
}
