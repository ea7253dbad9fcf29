/*
 * Keeps the match's list of deployed turrets and converts groups of arrived soldiers into turrets
 * and back. A local spawn averages the soldiers' positions and headings and drops the point onto
 * the ground with a vertical linecast. It then builds a DynamicTurretData, creates the turret
 * through AddTurret and sends the same data to other peers. Peers and snapshot loads reach the
 * same AddTurret path through SpawnTurretNetwork or CreateAllTurrets. Despawning spawns soldiers
 * back at the turret with IDs generated on the local side and sent along, so every peer uses the
 * same IDs. Awake must build the prefab lookup before any spawn, and the shared Turrets list
 * serves lookup by a Vector3 ID, snapshots and removal.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using ProtoBuf;
using UnityEngine;

public class DynamicTurretsManager : ModernBehaviour
{
	/// <summary>
	/// Group of soldiers that arrived to form one turret. The first soldier supplies the owner,
	/// team and destination, and CreationDate is stamped when the object is built.
	/// </summary>
	public class ArrivedSoldierData
	{
		public List<MortarHandler> Soldiers = new List<MortarHandler>();

		public DateTime CreationDate = DateTime.Now;
	}

	[ProtoContract]
	public enum TurretType
	{
		Mortar = 1
	}

	/// <summary>
	/// Inspector entry pairing a prefab with its turret type; Awake copies these entries into
	/// TurretPrefabs.
	/// </summary>
	[Serializable]
	private class TurretPrefabData
	{
		public GameObject Data;

		public TurretType Type = TurretType.Mortar;
	}

	/// <summary>
	/// Raised at the end of AddTurret with the new turret and the first soldier's destination, or
	/// with the turret position when the group is empty. It starts as an empty delegate, so it can
	/// be invoked with no subscribers and no null check.
	/// </summary>
	public Action<DynamicTurret, Vector3> OnTurretSpawned = delegate
	{
	};

	/// <summary>
	/// Raised last in TurretDestroyed, after the turret has left the list and every registry.
	/// </summary>
	public Action<DynamicTurret> OnTurretDestroyed = delegate
	{
	};

	[SerializeField]
	private List<TurretPrefabData> TurretPrefabsList = new List<TurretPrefabData>();

	/// <summary>
	/// Filled from TurretPrefabsList in Awake. A type with no entry makes AddTurret log an error
	/// and create nothing.
	/// </summary>
	private Dictionary<TurretType, GameObject> TurretPrefabs = new Dictionary<TurretType, GameObject>();

	public List<DynamicTurret> Turrets = new List<DynamicTurret>();

	/// <summary>
	/// Soldier type number passed to Battlefield.LocalSoldierSilentSpawn when a turret of that type
	/// is despawned. DespawnTurret reads it with the dictionary indexer, which throws for a type
	/// that has no entry.
	/// </summary>
	public Dictionary<TurretType, int> TurretToSoldierTypes = new Dictionary<TurretType, int>
	{
		{
			TurretType.Mortar,
			3
		}
	};

	private void Awake()
	{
		CreatePrefabsDictionary();
	}

	/// <summary>
	/// The health event is static, so the handler is attached only while enabled and OnDisable
	/// detaches it again.
	/// </summary>
	private void OnEnable()
	{
		DynamicTurret.OnTurretHealthChanged += TurretHealthChanged;
	}

	private void OnDisable()
	{
		DynamicTurret.OnTurretHealthChanged -= TurretHealthChanged;
	}

	/// <summary>
	/// Creates a turret on this peer and sends its data to the others. When there are soldiers, the
	/// given position is replaced by their average. A linecast from 100 units above to 100 units
	/// below then snaps it onto the obstacle layers. If nothing is hit, no turret is created and
	/// only an error is logged.
	/// </summary>
	public void SpawnTurretLocal(Vector3 position, ArrivedSoldierData soldierData, TurretType turretType)
	{
		position = RecalculatePosition(position, soldierData, out var turretYRotation);
		float castHeight = 100f;
		if (Physics.Linecast(position + Vector3.up * castHeight, position - Vector3.up * castHeight, out var hitInfo, Helper.ObstaclesLayers))
		{
			WarriorController firstSoldier = soldierData.Soldiers.First().GetComponent<WarriorController>();
			int ownerID = firstSoldier.OwnerID;
			EnhancedNationTeam team = firstSoldier.GetTeam();
			position = hitInfo.point;
			DynamicTurretData turretData = new DynamicTurretData
			{
				PlayerID = ownerID,
				Team = (int)team,
				Position = (PBVector3)position,
				RotationY = turretYRotation,
				TurretType = turretType,
				SoldierData = soldierData,
				SoldiersAmount = soldierData.Soldiers.Count
			};
			// The turret is built here from the same data object that is sent next, so this peer
			// and the receivers use identical position, rotation and counts.
			AddTurret(turretData);
			PhotonStarter.Ref.SendTurretSpawn(turretData);
		}
		else
		{
			Debug.LogError("Couldn't spawn turret '" + turretType + "' in " + position + " - can't raycast the ground");
		}
	}

	/// <summary>
	/// Spawn received from another peer; it skips the ground cast and the send because the data
	/// already holds the final position.
	/// </summary>
	public void SpawnTurretNetwork(DynamicTurretData turretData)
	{
		AddTurret(turretData);
	}

	/// <summary>
	/// Shared spawn path for local, network and snapshot creation. It removes the group's soldiers
	/// from the battlefield silently and spawns the prefab from the object pool under the turrets
	/// root. It then hands the data to the turret and registers the turret with the sky scanner,
	/// the Turrets list and the notification center. The turret is counted for the local player
	/// only if that player captured it, and OnTurretSpawned is raised last.
	/// </summary>
	private void AddTurret(DynamicTurretData turretData)
	{
		if (TurretPrefabs.TryGetValue(turretData.TurretType, out var value))
		{
			// The destination is read before the loop below removes the soldiers; an empty group
			// falls back to the turret's own position.
			Vector3 destination = (turretData.SoldierData.Soldiers.Empty() ? ((Vector3)turretData.Position) : turretData.SoldierData.Soldiers.First().GetComponent<WarriorController>().destination);
			DynamicTurret turret;
			foreach (MortarHandler soldier in turretData.SoldierData.Soldiers)
			{
				Battlefield.RemoveSoldierSilently(soldier.WarriorController);
			}
			GameObject prefab = value;
			Transform parent = Helper.TurretsRoot;
			Vector3 position = (Vector3)turretData.Position;
			Quaternion rotation = Quaternion.Euler(0f, turretData.RotationY, 0f);
			// The rotation is built only around Y from RotationY, so the turret stands upright
			// whatever the ground slope.
			turret = ObjectPoolExtensions.Spawn(prefab, in parent, in position, in rotation).GetComponent<DynamicTurret>();
			turret.RecieveTurretData(turretData);
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.DynamicTurretChanged(turret);
			Turrets.Add(turret);
			BattlefieldNotificationCenter.OnTurretWasAdded(turret);
			// Only the capturing player's counter tracks the turret; TurretDestroyed and
			// TurretHealthChanged apply the same check.
			if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
			{
				WarriorsCounter.AddDynamicTurret(turret);
			}
			OnTurretSpawned(turret, destination);
		}
		else
		{
			Debug.LogError("Can't find prefab for turret " + turretData.TurretType);
		}
	}

	/// <summary>
	/// Turns a turret back into soldiers on this peer. GenerateSoldierIDs gets the number of
	/// soldiers still inside along with warriorIDs. The resulting array is used both for the local
	/// spawn and in the despawn message, so receivers recreate soldiers with the same IDs.
	/// </summary>
	public void DespawnTurretLocal(DynamicTurret turret, List<int> warriorIDs)
	{
		Battlefield.GenerateSoldierIDs(turret.GetSoldiersInside(), warriorIDs);
		int[] soldierIDs = warriorIDs.ToArray();
		Debug.Log("MORTAR: despawning locally : " + turret.ID());
		DespawnTurret(turret, soldierIDs);
		// The turret ID is read after DespawnTurret; Unity's Object.Destroy only takes effect at
		// the end of the frame, so the turret is still readable here.
		PhotonStarter.Ref.SendTurretDespawn(turret.ID(), soldierIDs);
	}

	public void DespawnTurretNetwork(Vector3 turretID, int[] warriorIDs)
	{
		// GetTurretByID returns null for an unknown ID, in which case there is nothing to despawn.
		DynamicTurret turretByID = GetTurretByID(turretID);
		if (turretByID == null)
		{
			return;
		}
		Debug.Log("MORTAR: despawning by network : " + turretByID.ID());
		DespawnTurret(turretByID, warriorIDs);
	}

	/// <summary>
	/// Spawns soldiers of the mapped type at the turret's position, rotation and team with the
	/// given IDs, then unregisters and destroys the turret.
	/// </summary>
	private void DespawnTurret(DynamicTurret turret, int[] warriorIDs)
	{
		int type = TurretToSoldierTypes[turret.TurretType];
		Battlefield.LocalSoldierSilentSpawn(turret.transform.position, turret.transform.rotation, turret.GetTeam(), type, warriorIDs);
		RemoveTurretSilently(turret);
	}

	/// <summary>
	/// Unregisters a turret from the notification center, the Turrets list, the battlefield soldier
	/// positions and the sky scanner. It also updates the local counter when the local player
	/// captured the turret, then raises OnTurretDestroyed. It leaves the GameObject alone;
	/// RemoveTurretSilently adds the Destroy.
	/// </summary>
	public void TurretDestroyed(DynamicTurret turret)
	{
		BattlefieldNotificationCenter.OnTurretWasDeleted(turret);
		Turrets.Remove(turret);
		Battlefield.DestroySoldierPosition(turret.transform.position, turret);
		JEMSingletonBehaviour<MatchLogic>.GetInstance().SkyScanner.Remove(turret.transform);
		if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
		{
			WarriorsCounter.RemoveDynamicTurret(turret.OwnerHelicopter, turret);
		}
		OnTurretDestroyed(turret);
	}

	private void RemoveTurretSilently(DynamicTurret turret)
	{
		TurretDestroyed(turret);
		UnityEngine.Object.Destroy(turret.gameObject);
	}

	/// <summary>
	/// Builds the snapshot that CreateAllTurrets reads. Each turret's data is serialized to its own
	/// byte array, and the jagged array is stored under the key "turrets" in a Photon Hashtable. An
	/// empty list gives an empty array.
	/// </summary>
	public Hashtable GetAllTurretsInfo()
	{
		byte[][] turretBytes = new byte[Turrets.Count][];
		int i = 0;
		for (int count = Turrets.Count; i < count; i++)
		{
			turretBytes[i] = DynamicTurretData.Serialize(Turrets[i].GetTurretData());
		}
		return new Hashtable
		{
			{ "turrets", turretBytes }
		};
	}

	/// <summary>
	/// Rebuilds every turret from a GetAllTurretsInfo snapshot through AddTurret, in the stored
	/// order.
	/// </summary>
	public void CreateAllTurrets(Hashtable data)
	{
		byte[][] turretBytes = (byte[][])data["turrets"];
		foreach (byte[] bytesArray in turretBytes)
		{
			DynamicTurretData turretData = DynamicTurretData.Deserialize(bytesArray);
			AddTurret(turretData);
		}
	}

	/// <summary>
	/// Linear search returning the first turret whose ID() equals id, or logging a warning and
	/// returning null.
	/// </summary>
	public DynamicTurret GetTurretByID(Vector3 id)
	{
		foreach (DynamicTurret turret in Turrets)
		{
			if (turret.ID() == id)
			{
				return turret;
			}
		}
		Debug.LogWarning("Couldn't find turret with id: " + id);
		return null;
	}

	/// <summary>
	/// Returns CapturingPlayedID from the transform's DynamicTurret, or 0 with a warning when that
	/// component is absent.
	/// </summary>
	public static int GetTurretOwnerID(Transform turretTransform)
	{
		int result = 0;
		DynamicTurret turret = turretTransform.GetComponent<DynamicTurret>();
		if (turret != null)
		{
			result = turret.CapturingPlayedID;
		}
		else
		{
			Debug.LogWarning("Can't find DynamicTurret for transform " + turretTransform.name);
		}
		return result;
	}

	private void TurretHealthChanged(DynamicTurret turret, int deltaHealth)
	{
		if (turret.CapturingPlayedID == PhotonStarter.Ref.LocalPlayerId())
		{
			WarriorsCounter.DynamicTurretHealthChange(turret.OwnerHelicopter, turret, deltaHealth);
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a second entry of the same type, which ends the loop early. A null
	/// prefab is still stored and only logged, so AddTurret would find it.
	/// </summary>
	private void CreatePrefabsDictionary()
	{
		foreach (TurretPrefabData turretPrefabs in TurretPrefabsList)
		{
			TurretPrefabs.Add(turretPrefabs.Type, turretPrefabs.Data);
			if (turretPrefabs.Data == null)
			{
				Debug.LogError("Turret of type '" + turretPrefabs.Type + "' has no prefab!");
			}
		}
	}

	/// <summary>
	/// Returns the centroid of the soldiers and, through yRotation, their mean heading in degrees
	/// in the range -180 to 180. With no soldiers it returns basePosition and 0. Each heading is
	/// rebuilt from its Y angle alone, so tilt is ignored. Example: soldiers at (0,0,0) and (4,0,2)
	/// give (2,0,1).
	/// </summary>
	private Vector3 RecalculatePosition(Vector3 basePosition, ArrivedSoldierData soldierData, out float yRotation)
	{
		yRotation = 0f;
		if (!soldierData.Soldiers.Empty())
		{
			Vector3 averagePosition = Vector3.zero;
			Vector3 headingSum = Vector3.zero;
			foreach (MortarHandler soldier in soldierData.Soldiers)
			{
				averagePosition += soldier.transform.position;
				headingSum += Quaternion.Euler(0f, soldier.transform.eulerAngles.y, 0f) * Vector3.forward;
			}
			averagePosition /= soldierData.Soldiers.Count;
			// Headings are averaged as direction vectors, so angles near the wrap point average
			// correctly. For example, 350 and 10 average to 0.
			yRotation = Mathf.Atan2(headingSum.x, headingSum.z) * Mathf.Rad2Deg;
			return averagePosition;
		}
		return basePosition;
	}
}
