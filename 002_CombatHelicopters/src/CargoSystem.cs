/*
 * Spawns ammo and repair cargo at registered cargo places, tracks every live cargo, and keeps all
 * clients in step by exchanging Photon hashtables through Battlefield. Update runs CheckAndRespawn
 * on a timer: every 5 seconds, or every 0.5 seconds in a training flight. Only the leading client,
 * or a training flight, spawns cargo and broadcasts it. Other clients rebuild the same cargo from
 * the messages that ReceiveNetworkUpdate dispatches by the code under key 0. The place and cargo
 * lists, the id counter and the queue of retried connect messages are static, so they are shared
 * by all instances until ClearCargo resets them.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using CombatHelicopters.HeliborneCommon.Utils;
using JEM.Unity.Common;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class CargoSystem : JEMSingletonBehaviour<CargoSystem>
{
   /// <summary>
   /// Name of the scene object that becomes the parent of all spawned cargo; Start finds it or
   /// creates it.
   /// </summary>
   public string cargoRootName = "_Cargo";
   public float cargoRepairRadius = 100f;
   public float cargoReammoRadius = 100f;
   public GameObject cargoPrefab;
   public GameObject prefabRemkom;
   public GameObject prefabAmmo;
   public GameObject prefabRemkomPlyuk;
   public GameObject prefabAmmoPlyuk;
   public const int CARGO_TYPE_AMMO = 1;
   public const int CARGO_TYPE_REPAIR = 2;

   private GameObject _cargoRoot;

   /// <summary>
   /// Places register themselves through RegisterCargoPlace, and spawning compares their count with
   /// the live cargo in behaviours.
   /// </summary>
   private static List<CargoPlace> cargoPlaces = new List<CargoPlace>();
   private static List<CargoBehaviour> behaviours = new List<CargoBehaviour>();
   
   /// <summary>
   /// Next id for locally spawned cargo. Received ids push it forward so that local spawns never
   /// reuse an id already seen from the network.
   /// </summary>
   private static int cargoCounter = 1;
   /// <summary>
   /// Deadline before the first queued connect message is retried. Every newly queued message moves
   /// it to 3 seconds after its arrival.
   /// </summary>
   private static float connectWaitTill = 0f;
   private static List<Hashtable> connectWaitList = new List<Hashtable>();

   private float nextRespawnCheck = 0f;
   private float respawnCheckCooldown = 5f;
   
   private const int NETWORK_DEPLOYED = 1;
   private const int NETWORK_CONNECTED = 2;
   private const int NETWORK_FALLING = 3;
   private const int NETWORK_DESTROYED = 4;
   private const int NETWORK_ERASED = 5;
   private const int NETWORK_REPORT = 6;
   
   protected override void OnAwake()
   {
   }

   private void Start()
   {
      _cargoRoot = GameObject.Find(cargoRootName);
      if (_cargoRoot == null)
      {
         _cargoRoot = new GameObject(cargoRootName);
      }
   }

   private void Update()
   {
      // A zero value means no check is scheduled yet, so the first frame only schedules one; the
      // first respawn check then runs a full cooldown after startup, not at once.
      if (nextRespawnCheck == 0f)
      {
         nextRespawnCheck = Time.time + (PhotonLauncher.Instance.IsTrainingFlight() ? 0.5f : respawnCheckCooldown);
      }
      if (Time.time > nextRespawnCheck)
      {
         nextRespawnCheck = Time.time + (PhotonLauncher.Instance.IsTrainingFlight() ? 0.5f : respawnCheckCooldown);
         CheckAndRespawn();
      }
   }

   private void CheckAndRespawn()
   {
      // At most one queued connect message is retried per check. It is retried with retry set to
      // false, so a second failure is logged instead of being queued again.
      if (connectWaitList.Count > 0 && Time.time > connectWaitTill)
      {
         ReceiveCargoConnected(connectWaitList[0], false);
         connectWaitList.RemoveAt(0);
      }
      
      // Only the leading client or a training flight creates cargo; every other client gets its
      // cargo from the deployed and connected messages.
      if (Battlefield.IsLeading() || PhotonLauncher.Instance.IsTrainingFlight())
      {
         if (PlayerData.IsHistoric)
         {
            return;
         }
         
         // пробуем заспавнить для рандомно выбранной команды
         EnhancedNationTeam randomTeam = EnhancedNationTeam.TeamA;
         if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
         {
            randomTeam = EnhancedNationTeam.TeamB;
         }
         // Outside a mission both teams may get cargo; in a mission only the player's own team is
         // served.
         if (!PlayerData.IsMission || PlayerData.CurrentTeam == randomTeam)
         {
            // A quick global test that some place is still unused; CheckAndSpawnForTeam then
            // repeats the test per team.
            if (cargoPlaces.Count > behaviours.Count)
            {
               if (CheckAndSpawnForTeam(randomTeam))
               {
                  return;
               }
            }
         }

         // если не получилось - пробуем для обратной
         EnhancedNationTeam backTeam =
            (int)randomTeam == (int)EnhancedNationTeam.TeamA ? EnhancedNationTeam.TeamB : EnhancedNationTeam.TeamA;
         // The opposite team is tried only when the random team spawned nothing, and at most one
         // cargo is spawned per check.
         if (!PlayerData.IsMission || PlayerData.CurrentTeam == backTeam)
         {
            if (cargoPlaces.Count > behaviours.Count)
            {
               CheckAndSpawnForTeam(backTeam);
               return;
            }
         }
      }
   }

   private bool CheckAndSpawnForTeam(EnhancedNationTeam checkTeam)
   {
      // Places and live cargo are matched by team, so one team's cargo never counts against the
      // other team's places.
      List<CargoPlace> places = cargoPlaces.FindAll(p => p.team == (int) checkTeam);
      if (places.Count > 0)
      {
         List<CargoBehaviour> activeCargo = behaviours.FindAll(beh => beh.cargoTeam == (int) checkTeam);
         if (activeCargo.Count < places.Count)
         {
            // These counts pick the type that keeps the team balanced: ammo wins ties. With 1 ammo
            // and 1 repair the next cargo is ammo; with 2 ammo and 1 repair it is repair.
            int ammo = activeCargo.FindAll(c => c.cargoType == CARGO_TYPE_AMMO).Count;
            int repair = activeCargo.FindAll(c => c.cargoType == CARGO_TYPE_REPAIR).Count;
            foreach (var p in places)
            {
               // Only the first empty place in registration order gets cargo, and the method
               // returns after spawning one.
               if (p.CheckIfEmpty())
               {
                  SpawnProperCargo(p, ammo <= repair ? CARGO_TYPE_AMMO : CARGO_TYPE_REPAIR, checkTeam);
                  return true;
               }
            }
         }
      }

      return false;
   }

   private void SpawnProperCargo(CargoPlace atPlace, int cargoType, EnhancedNationTeam forTeam)
   {
      // The cargo takes the current counter value as its id, and the counter is raised right
      // after. It is spawned and deployed half a unit above the place.
      CargoBehaviour beh = SpawnCargo(cargoCounter, cargoType, forTeam, atPlace.transform.position + Vector3.up * 0.5f);
      cargoCounter++;
      behaviours.Add(beh);
      beh.GetDeployedTo(atPlace.transform.position + Vector3.up * 0.5f);
      // Deployment is broadcast so other clients spawn the same id at the same position.
      SendCargoDeployed(beh);
   }
   
   private CargoBehaviour SpawnCargo(int id, int type, EnhancedNationTeam forTeam, Vector3 where)
   {
      // Any type other than repair gets the ammo prefab. The map-specific prefabs replace the
      // defaults only when both are assigned.
      GameObject prefab = type == CARGO_TYPE_REPAIR ? prefabRemkom : prefabAmmo;
      if (PhotonLauncher.Instance.LoadedMapName == "map_plyuk" && prefabRemkomPlyuk != null && prefabAmmoPlyuk != null)
      {
         prefab = type == CARGO_TYPE_REPAIR ? prefabRemkomPlyuk : prefabAmmoPlyuk;
      }
      // The prefab is parented under the cargo root and rotated -90 degrees about X. The
      // CargoBehaviour is added at runtime, so the prefabs do not need one.
      var cargoObj = prefab.Spawn(_cargoRoot.transform, where, Quaternion.Euler(-90f, 0f, 0f));
      var beh = cargoObj.AddComponent<CargoBehaviour>();
      beh.cargoId = id;
      beh.cargoTeam = (int) forTeam;
      beh.cargoType = type;
      return beh;
   }
   
   // проверка, что есть груз поблизости (для худа в камере)
   public static bool IsAnyCargoNear(Vector3 pos, float radius = 100f)
   {
      // Distance is measured on the XZ plane only, so height is ignored. Cargo of either team and
      // in any state counts, with the radius itself included.
      return behaviours.Exists(cargo => Vector2.Distance(cargo.transform.position.GetXZ(), pos.GetXZ()) <= radius);
   }
   
   // проверка, что есть активированный груз поблизости (для худа в камере)
   public static bool IsAnyCargoDeployedNear(Vector3 pos, float radius = 100f)
   {
      // Same test as IsAnyCargoNear, but only cargo in the deployed state counts.
      return behaviours.Exists(cargo => cargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED && Vector2.Distance(cargo.transform.position.GetXZ(), pos.GetXZ()) <= radius);
   }
   
   // уничтожения груза при устаревании
   public static void CargoWasErased(CargoBehaviour cargo)
   {
      // Checking membership first means each cargo is removed, and its message sent, at most once
      // even if this is called again.
      if (behaviours.Contains(cargo))
      {
         behaviours.Remove(cargo);
         SendCargoErased(cargo);
      }
   }

   // уничтожения груза при гибели вертолета
   public static void CargoWasDestroyed(CargoBehaviour cargo)
   {
      if (behaviours.Contains(cargo))
      {
         behaviours.Remove(cargo);
         SendCargoDestroyed(cargo);
      }
   }

   // вертолет плавно поднял/опустил груз (сам отцепился/сам сел)
   public static void CargoUnhookedByItself(CargoBehaviour cargo)
   {
      // Only the network message is sent here; the local cargo is expected to have changed its own
      // state already.
      SendCargoFalling(cargo);
   }

   public static void CargoDeployedByItself(CargoBehaviour cargo)
   {
      SendCargoDeployed(cargo);
   }

   // вертолет навелся на груз
   public static void HookCargo(PhotonLocalHelicopter plh, CargoBehaviour cargo)
   {
      // Cargo that is connected, falling or in any other state cannot be hooked, so a second
      // helicopter cannot take cargo that is already carried.
      if (cargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED)
      {
         cargo.AttachTo(plh);
         SendCargoConnected(cargo);
      }
   }

   // вертолет отцепил груз
   public static void UnhookCargo(PhotonLocalHelicopter plh, CargoBehaviour cargo)
   {
      // A helicopter can only drop cargo attached to itself.
      if (cargo.IsAttachedTo(plh))
      {
         cargo.Detach(true);
         SendCargoFalling(cargo);
      }
   }

   /// <summary>
   /// Used for the local helicopter: its attached cargo is destroyed with no effect and other
   /// clients are told to do the same.
   /// </summary>
   public static void ClearHelicopter(PhotonLocalHelicopter plh, CargoBehaviour cargo)
   {
      if (cargo.IsAttachedTo(plh))
      {
         // Destroyed with no effect, and other clients are told to do the same.
         cargo.GetDestroyed(CargoBehaviour.DESTROYED_NO_EFFECT);
         SendCargoDestroyed(cargo);
      }
   }
   
   /// <summary>
   /// For a remote helicopter the cargo is destroyed only locally and nothing is sent. Only the
   /// first attached cargo found is handled.
   /// </summary>
   public static void ClearHelicopter(PhotonRemoteHelicopter prh)
   {
      if (behaviours.Exists(cargo => cargo.IsAttachedTo(prh)))
      {
         behaviours.Find(cargo => cargo.IsAttachedTo(prh)).GetDestroyed(CargoBehaviour.DESTROYED_NO_EFFECT);
      }
   }
   
   // проверить, есть ли поблизости груз по ремонту станции
   public static bool IsRepairCargoNear(EnhancedNationTeam forTeam, Vector3 position)
   {
      // A strict "<" test against cargoRepairRadius, and only deployed repair cargo of the given
      // team counts.
      return behaviours.Exists(beh => 
         beh.cargoTeam == (int) forTeam &&
         beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED &&
         beh.cargoType == CARGO_TYPE_REPAIR &&
         Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < CargoSystem.Instance.cargoRepairRadius
      );
   }

   public static int GetNearestRepairCargoSupplier(EnhancedNationTeam forTeam, Vector3 position)
   {
      var cargo = behaviours.Find(beh => 
         beh.cargoTeam == (int) forTeam &&
         beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED &&
         beh.cargoType == CARGO_TYPE_REPAIR &&
         Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < CargoSystem.Instance.cargoRepairRadius
      );
      // Find returns the first match in list order, not the closest one. The result is 0 when no
      // cargo matches.
      return cargo != null ? cargo.cargoSupplier : 0;
   }
   
   // проверить, есть ли поблизости груз по пополнению боезапаса
   public static bool IsReammoCargoNear(EnhancedNationTeam forTeam, Vector3 position)
   {
      // Same rules as the repair check, but for ammo cargo and cargoReammoRadius.
      return behaviours.Exists(beh => 
         beh.cargoTeam == (int) forTeam &&
         beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED &&
         beh.cargoType == CARGO_TYPE_AMMO &&
         Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < CargoSystem.Instance.cargoReammoRadius
      );
   }

   public static int GetNearestRearmCargoSupplier(EnhancedNationTeam forTeam, Vector3 position)
   {
      var cargo = behaviours.Find(beh => 
         beh.cargoTeam == (int) forTeam &&
         beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED &&
         beh.cargoType == CARGO_TYPE_AMMO &&
         Vector2.Distance(position.GetXZ(), beh.transform.position.GetXZ()) < CargoSystem.Instance.cargoReammoRadius
      );
      // First match in list order, or 0 when nothing matches, as in the repair version.
      return cargo != null ? cargo.cargoSupplier : 0;
   }

   /// <summary>
   /// Destroys the cargo scene objects before ClearCargo drops the references to them.
   /// </summary>
   public static void RemoveAndClear()
   {
      foreach(var beh in behaviours)
      {
         Destroy(beh.gameObject);
      }
      
      ClearCargo();
   }
   
   public static void ClearCargo()
   {
      // The counter restarts at 1, so ids begin again from the start after a reset.
      cargoCounter = 1;
      connectWaitList.Clear();
      behaviours.Clear();
      cargoPlaces.Clear();
   }

   public static void RegisterCargoPlace(CargoPlace cp)
   {
      // Registering the same place twice is ignored, so the place count stays equal to the number
      // of distinct places.
      if (!cargoPlaces.Contains(cp))
      {
         cargoPlaces.Add(cp);
      }
   }
   
   // проверить, есть ли поблизости подвисший груз и вернуть его в задачу
   public static CargoBehaviour CheckForClosestWaitingCargo2D(int forTeam, Vector3 position, float distance)
   {
      // Any cargo type counts here, but only deployed cargo of the given team inside the strict XZ
      // distance.
      var waiting = behaviours.FindAll(beh => 
        beh.cargoTeam == forTeam && 
        beh.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED &&
        Vector2.Distance(beh.transform.position.GetXZ(), position.GetXZ()) < distance
        );

      if (waiting.Count > 1)
      {
         // Sorting by XZ distance puts the closest cargo first. For example, cargo at 30 and 12
         // units comes out as 12, then 30.
         waiting.Sort((c1, c2) =>
         {
            return Vector2.Distance(c1.GetXZ(), position.GetXZ()).CompareTo(Vector2.Distance(c2.GetXZ(), position.GetXZ()));
         });
         return waiting[0];
      }

      if (waiting.Count == 1)
      {
         return waiting[0];
      }

      return null;
   }

   private static void SendCargoDeployed(CargoBehaviour cargo)
   {
      SendNetworkUpdate(BuildCargoDeployed(cargo));
   }

   /// <summary>
   /// Key layout: 0 code, 1 id, 2 team, 3 type, 4 position, 5 supplier. The connected message uses
   /// the same keys up to 4, but has the actor at 5 and the supplier at 6.
   /// </summary>
   private static Hashtable BuildCargoDeployed(CargoBehaviour cargo)
   {
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_DEPLOYED); //code
      hTable.Add(1, cargo.cargoId); // id
      hTable.Add(2, cargo.cargoTeam); // team
      hTable.Add(3, cargo.cargoType); // type
      hTable.Add(4, cargo.transform.position); // position
      hTable.Add(5, cargo.cargoSupplier); // supplier

      return hTable;
   }

   private static void ReceiveCargoDeployed(Hashtable info)
   {
      // Values are cast straight from the table, so a message with a missing key or a wrong type
      // throws.
      int cargoId = (int) info[1];
      int cargoTeam = (int) info[2];
      int cargoType = (int) info[3];
      Vector3 cargoPosition = (Vector3) info[4];
      int cargoSupplier = (int) info[5];

      // Known cargo is only moved and deployed again; unknown cargo is spawned with the sender's
      // id.
      if (behaviours.Exists(c => c.cargoId == cargoId))
      {
         var cargo = behaviours.Find(c => c.cargoId == cargoId);
		 cargo.GetDeployedTo(cargoPosition);
         cargo.ChangeSupplierFromNetwork(cargoSupplier);
      }
      else
      {
         var cargo = CargoSystem.Instance.SpawnCargo(cargoId, cargoType, (EnhancedNationTeam) cargoTeam, cargoPosition);
         cargo.GetDeployedTo(cargoPosition);
         cargo.ChangeSupplierFromNetwork(cargoSupplier);
         behaviours.Add(cargo);
         
         // Example: receiving id 7 while the counter is 3 sets it to 8, so the next local spawn
         // gets id 8.
         if (cargoCounter <= cargoId)
         {
            cargoCounter = cargoId + 1;
         }
      }
   }

   private static void SendCargoConnected(CargoBehaviour cargo)
   {
      SendNetworkUpdate(BuildCargoConnected(cargo));
   }

   private static Hashtable BuildCargoConnected(CargoBehaviour cargo)
   {
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_CONNECTED); //code
      hTable.Add(1, cargo.cargoId); // id
      hTable.Add(2, cargo.cargoTeam); // team
      hTable.Add(3, cargo.cargoType); // type
      hTable.Add(4, cargo.transform.position); // position
      hTable.Add(5, cargo.GetConnectedActorId()); // actorId
      hTable.Add(6, cargo.cargoSupplier);
      
      return hTable;
   }
   
   /// <summary>
   /// Messages from the network use retry set to true; the retry from the wait queue passes false.
   /// </summary>
   private static void ReceiveCargoConnected(Hashtable info, bool retry = true)
   {
      int cargoId = (int) info[1];
      int cargoTeam = (int) info[2];
      int cargoType = (int) info[3];
      Vector3 cargoPosition = (Vector3) info[4];
      int actorId = (int) info[5];
      int cargoSupplier = (int) info[6];

      if (behaviours.Exists(c => c.cargoId == cargoId))
      {
         // такой груз уже есть
         var heli = Battlefield.GetPhotonHelicopter(actorId);
         // The helicopter may not exist on this client yet, so the message is queued for a later
         // retry instead of being dropped.
         if (heli == null)
         {
            if (retry)
            {
               connectWaitTill = Time.time + 3f;
               connectWaitList.Add(info);
            }
            else
            {
               Debug.LogFormat("CargoSystem.ReceiveCargoConnected, cant find helicopter for actorId = {0} after retry", actorId);
            }

            return;
         }
         
         var cargo = behaviours.Find(c => c.cargoId == cargoId);
         // When two clients claim the same cargo, the lower actor id wins. Cargo held by actor 5
         // moves to actor 3 when actor 3's message arrives, but stays when actor 8's message
         // arrives.
         if (cargo.GetState() == CargoBehaviour.CargoState.CARGO_CONNECTED)
         {
            // если груз уже был пристыкован и отправитель менее приоритетный - не чтимся
            if (cargo.GetConnectedActorId() > actorId)
            {
               cargo.GetConnectedTo(heli);
               cargo.ChangeSupplierFromNetwork(cargoSupplier);
            }
         }
         else
         {
           cargo.GetConnectedTo(heli);
           cargo.ChangeSupplierFromNetwork(cargoSupplier);
         }
      }
      else
      {
         // чекаем вертолет
         var heli = Battlefield.GetPhotonHelicopter(actorId);
         if (heli == null)
         {
            if (retry)
            {
               connectWaitTill = Time.time + 3f;
               connectWaitList.Add(info);
            }
            else
            {
               Debug.LogFormat("CargoSystem.ReceiveCargoConnected, cant find helicopter for actorId = {0} after retry", actorId);
            }

            return;
         }
         
         // создаем груз
         var cargo = CargoSystem.Instance.SpawnCargo(cargoId, cargoType, (EnhancedNationTeam) cargoTeam, heli.GetCenterPosition() - Vector3.up * 10f);
         // The counter is raised past received ids here too, as in ReceiveCargoDeployed.
         if (cargoCounter <= cargoId)
         {
            cargoCounter = cargoId + 1;
         }
         cargo.GetConnectedTo(heli);
         cargo.ChangeSupplierFromNetwork(cargoSupplier);
         behaviours.Add(cargo);
      }
   }

   private static void SendCargoFalling(CargoBehaviour cargo)
   {
      // The falling and destroyed messages carry only the code and the id; receivers look the
      // cargo up by id.
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_FALLING); //code
      hTable.Add(1, cargo.cargoId); // id

      SendNetworkUpdate(hTable);
   }

   private static void ReceiveCargoFalling(Hashtable info)
   {
      int cargoId = (int) info[1];

      // An unknown id is only logged, so a late falling message cannot create cargo.
      if (behaviours.Exists(c => c.cargoId == cargoId))
      {
         var cargo = behaviours.Find(c => c.cargoId == cargoId);
		 cargo.GetFalling();
      }
      else
      {
         Debug.LogFormat("CargoSystem.ReceiveCargoFalling cant cargo {0} to start falling", cargoId);
      }
   }
   
   private static void SendCargoDestroyed(CargoBehaviour cargo)
   {
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_DESTROYED); //code
      hTable.Add(1, cargo.cargoId); // id

      SendNetworkUpdate(hTable);
   }

   private static void ReceiveCargoDestroyed(Hashtable info)
   {
      int cargoId = (int) info[1];

      if (behaviours.Exists(c => c.cargoId == cargoId))
      {
         var cargo = behaviours.Find(c => c.cargoId == cargoId);
         // The cargo is removed from the list before it is destroyed, so later lookups no longer
         // find it.
         behaviours.Remove(cargo);
		 cargo.GetDestroyed(CargoBehaviour.DESTROYED_NO_EFFECT);
      }
      else
      {
         Debug.LogFormat("CargoSystem.ReceiveCargoDestroyed cant cargo {0} to destroy", cargoId);
      }
   }
   
   private static void SendCargoErased(CargoBehaviour cargo)
   {
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_ERASED); //code
      hTable.Add(1, cargo.cargoId); // id

      SendNetworkUpdate(hTable);
   }

   private static void ReceiveCargoErased(Hashtable info)
   {
      int cargoId = (int) info[1];

      if (behaviours.Exists(c => c.cargoId == cargoId))
      {
         // Same flow as destroy, but the cargo is removed through GetErased instead of
         // GetDestroyed.
         var cargo = behaviours.Find(c => c.cargoId == cargoId);
         behaviours.Remove(cargo);
		 cargo.GetErased();
      }
      else
      {
         Debug.LogFormat("CargoSystem.ReceiveCargoErased cant cargo {0} to destroy", cargoId);
      }
   }

   // поведенческие сообщения - заливка - трансляция, получение - разбор, начало

   public static void SendNetworkUpdate(Hashtable cargoUpdate)
   {
      Battlefield.SendCargoUpdate(cargoUpdate);
   }

   public static void ReceiveNetworkUpdate(Hashtable cargoUpdate)
   {
      // A message without a code is rejected. Codes that match no case fall through the switch and
      // are ignored.
      if (!cargoUpdate.ContainsKey(0))
      {
         Debug.LogError("CargoSystem.ReceiveNetworkUpdate without code");
         return;
      }

      int code = (int)cargoUpdate[0];
      switch (code)
      {
         case NETWORK_DEPLOYED:
         {
            ReceiveCargoDeployed(cargoUpdate);
            break;
         }
         
         case NETWORK_CONNECTED:
         {
            ReceiveCargoConnected(cargoUpdate);
            break;
         }
         
         case NETWORK_FALLING:
         {
            ReceiveCargoFalling(cargoUpdate);
            break;
         }

         case NETWORK_DESTROYED:
         {
            ReceiveCargoDestroyed(cargoUpdate);
            break;
         }

         case NETWORK_ERASED:
         {
            ReceiveCargoErased(cargoUpdate);
            break;
         }
         case NETWORK_REPORT:
         {
            ReceiveCargoReport(cargoUpdate);
            break;
         }
      }
   }
   
   // выдача доклада по грузу
   public static bool HasCargo()
   {
      return behaviours.Count > 0;
   }

   /// <summary>
   /// Key 1 holds an array of connected messages and key 2 an array of deployed messages; each key
   /// is left out when its list is empty. Cargo in any other state, such as falling, is not
   /// reported.
   /// </summary>
   public static Hashtable PrepareCargoReport()
   {
      var hTable = new Hashtable();
      hTable.Add(0, NETWORK_REPORT); //code

      var connected = new List<Hashtable>();
      var deployed = new List<Hashtable>(); 
      foreach (var cargo in behaviours)
      {
         if (cargo.GetState() == CargoBehaviour.CargoState.CARGO_CONNECTED)
         {
            connected.Add(BuildCargoConnected(cargo));
         }
         else if (cargo.GetState() == CargoBehaviour.CargoState.CARGO_DEPLOYED)
         {
            deployed.Add(BuildCargoDeployed(cargo));
         }
      }

      if (connected.Count > 0)
      {
         hTable.Add(1, connected.ToArray());
      }
      if (deployed.Count > 0)
      {
         hTable.Add(2, deployed.ToArray());
      }
      
      return hTable;
   }

   private static void ReceiveCargoReport(Hashtable report)
   {
      bool hasConnected = report.ContainsKey(1);
      bool hasDeployed = report.ContainsKey(2);
      
      // Connected entries are replayed before deployed ones, with retry on, so a carrier not yet
      // known here ends up in the wait queue.
      if (hasConnected)
      {
         var pickedUp = (Hashtable[]) report[1];
         foreach (var info in pickedUp)
         {
            ReceiveCargoConnected(info);
         }
      }

      if (hasDeployed)
      {
         var deployed = (Hashtable[]) report[2];
         foreach(var info in deployed)
         {
            ReceiveCargoDeployed(info);
         }
      }
   }
}
