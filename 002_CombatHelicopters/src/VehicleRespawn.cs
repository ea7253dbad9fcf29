using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using CombatHelicopters.Common;

/// <summary>
/// Each Respawnee is one vehicle entry with its own lives. Orders queue timed spawns, and
/// OnRespawnDestroyed fires at most once.
/// </summary>
[Beebyte.Obfuscator.SkipRename]
public class VehicleRespawn : MonoBehaviour
{
    [System.Serializable]
    [Beebyte.Obfuscator.SkipRename]
    public class VehicleRespawnWasDestroyed : UnityEvent<VehicleRespawn>
    {
    }

    [Beebyte.Obfuscator.SkipRename]
    public bool working = true;
    
    [Beebyte.Obfuscator.SkipRename]
    public bool startOnCaptureByEnemy = false;

    [Beebyte.Obfuscator.SkipRename]
    public bool unlimitedLives = false;
    
    [System.Serializable]
    [Beebyte.Obfuscator.SkipRename]
    public class Respawnee
    {
        /// <summary>
        /// life counts remaining spawns of this entry; it is not decremented when unlimitedLives is
        /// set.
        /// </summary>
        public int life = 1;
        public float respawnTime = 120;
        public float initialDelay = 5;
        /// <summary>
        /// VehicleDead maps a dead vehicle back to its entry through this id.
        /// </summary>
        public int lastSpawnedVehicleId = 0;
        public Transform example;
        public string[] routes;
    }

    [Beebyte.Obfuscator.SkipRename]
    [Header("Для какой команды")]
    public int team = 1;

    [Beebyte.Obfuscator.SkipRename]
    [Header("Оживающая техника")]
    public Respawnee[] respawnees;

    [Beebyte.Obfuscator.SkipRename]
    public bool groupDeal = false;
    
    [Beebyte.Obfuscator.SkipRename]
    public VehicleRespawnWasDestroyed OnRespawnDestroyed = new VehicleRespawnWasDestroyed();

    List<Vehicle> relatedVehicles = new List<Vehicle>();
    
    class RespawnVehicleOrder
    {
        public Respawnee resp;
        public float timeToRespawn;
        public RespawnVehicleOrder(Respawnee respawnee, float when)
        {
            resp = respawnee;
            timeToRespawn = when;
        }
    }

    List<RespawnVehicleOrder> respawnOrders = new List<RespawnVehicleOrder>();

    bool initialOrderDone = false;

    /// <summary>
    /// The first check runs at 2 s of game time, then every 2 s.
    /// </summary>
    float checkTime = 2;
    
    bool destroyed = false;

    // Use this for initialization
    void Start ()
    {
        if (!working) { return; }
        InitialOrder();
	}

    /// <summary>
    /// Runs at most once per component, so a restart after capture does not requeue. Initial delays
    /// count from the moment of the call.
    /// </summary>
    void InitialOrder()
    {
        if(initialOrderDone) { return; }
        if(respawnees == null)
        {
            Debug.LogError("Cannot do InitialOrder on " + this.name + ", respawnees == null");
            return;
        }
        foreach (Respawnee resp in respawnees)
        {
            respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.initialDelay));
        }
        initialOrderDone = true;
    }

    public void ControlingZoneWasLost(LandingZone lz, int byTeam)
    {
        if(byTeam == team)
        {
            working = false;
            // stop spawning, but still can go until dispose (if initial timer was finished)
        }
    }

    public void ControlingZoneWasCaptured(LandingZone lz, int byTeam)
    {
        // With startOnCaptureByEnemy, team 1 waits for team 2 and any other team waits for team 1.
        // Only a stopped spawner is restarted.
        int capturingTeam = startOnCaptureByEnemy ? (team == NationTeam.TEAM1 ? NationTeam.TEAM2 : NationTeam.TEAM1) : team;
        if (capturingTeam == byTeam && !working)
        {
            working = true;
            InitialOrder();
        }
    }

    // одновременное появление нескольких пошло отсюда
    // Update is called once per frame
    void Update ()
    {
        if(respawnees == null) { return; }

        // do not check too often because cost is same as in main loop :\
        if (Time.time < checkTime) { return; }
        checkTime = Time.time + 2;

        // Counts entries with lives left, not total lives; lives 3 and 0 give 1. Destroyed objects
        // and STATE_DEAD vehicles are then dropped from the count.
        int maxVehicles = GetMaximumSpawnableVehicles();
        
        // узнаем сколько техники из спавнера в мире
        relatedVehicles.RemoveAll(v => v == null || v.state == Vehicle.STATE_DEAD);

        // еслм в спавнере есть живые единицы, они есть в мире, а мы работаем нужно сделать заказ
        if (working)
        {
            // Group mode queues a whole round only after every order has fired and every vehicle
            // is gone. Individual mode adds at most one order per check, while spawned plus
            // pending stays below maxVehicles.
            if (groupDeal)
            {
                // групповой спавн
                // только когда все машины уничтожены, и данный спавнер работает
                if (respawnOrders.Count == 0 && relatedVehicles.Count == 0)
                {
                    foreach(Respawnee resp in respawnees)
                    {
                        if (resp.life > 0)
                        {
                            respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.respawnTime));
                        }
                    }
                }
            }
            else if(maxVehicles > (relatedVehicles.Count + respawnOrders.Count))
            {
                // это точно сработает в случае с двумя групповыми спавнами перебивающими друг друга
                // большое скопление техники которая рождается параллельно
                Respawnee nextRespawn = GetRespawnee();
                if (nextRespawn != null)
                {
                    respawnOrders.Add(new RespawnVehicleOrder(nextRespawn, Time.time + nextRespawn.respawnTime));
                }
                else
                {
                    Debug.LogError("Cant find proper respawnee on " + this.name);
                }
            }
        }

        // проверяем наличие назначенных на спавн транспортных средств
        if (working && respawnOrders.Count > 0)
        // все максимально свободны, надо произвести проверку, можно ли уже сделать дело или нет
        {
            if (groupDeal)
            {
                // All due orders fire, then are removed by the same test; Time.time is constant
                // within a frame, so both sets match.
                foreach (RespawnVehicleOrder order in respawnOrders)
                {
                    if(Time.time > order.timeToRespawn)
                    {
                        //годно, выполняй заказ
                        ProduceVehicle(order.resp);
                    }
                }
                respawnOrders.RemoveAll(r => Time.time > r.timeToRespawn);
            }
            else
            {
                // Individual mode fires at most one due order per check.
                RespawnVehicleOrder respOnStart = respawnOrders.Find(r => Time.time > r.timeToRespawn);
                if (respOnStart != null)
                {    
					//годно, выполняй заказ
					respawnOrders.Remove(respOnStart);
					ProduceVehicle(respOnStart.resp);
                }
            }
        }
        else
        {
            // завязываемся уничтожением точки
            CheckSpawnDestroyed();
        }

	}

    /// <summary>
    /// Reached only on checks where the spawner is stopped or has nothing pending, and on a vehicle
    /// death.
    /// </summary>
    void CheckSpawnDestroyed()
    {
        // anti-spam inside
        if (!destroyed)
        {
            // Fires when no entry has lives left and no spawned vehicle is alive.
            if (working && GetMaximumSpawnableVehicles() + relatedVehicles.Count == 0)
            {
                // is currently working, but all lives are spent and there's no alive vehicleses
                destroyed = true;
                OnRespawnDestroyed.Invoke(this);
            }

            // A stopped spawner reports only if it ever queued. One disabled in the inspector and
            // never restarted never reports.
            if (!working && initialOrderDone && relatedVehicles.Count == 0)
            {
                // everything that was actual after capturing is over + there's no left alive objects
                destroyed = true;
                OnRespawnDestroyed.Invoke(this);
            }
		}
    }

    int GetMaximumSpawnableVehicles()
    {
        // how many lives left in all spawns
        // returns amount of vehicles that will be spawned in the future, time of spawning doesn't matter
        int max = 0;
        foreach (Respawnee resp in respawnees)
        {
            if (resp.life > 0)
            {
                max++;
            }
        }
        return max;
    }

    /// <summary>
    /// routes must not be empty; the route is picked at random per spawn.
    /// </summary>
    void ProduceVehicle(Respawnee respawn)
    {
        if(respawn.example == null)
        {
            Debug.LogError("Cant produce vehicle on " + this.name + " because it has no example!");
            return;
        }
        // prepare everything
        string path = respawn.routes[Random.Range(0, respawn.routes.Length)];

        // produce
        Vehicle veh = Battlefield.LocalIndexedPointProduceVehicle(0, respawn.example.position, respawn.example.rotation, respawn.example.name, (EnhancedNationTeam)team, path);

        // note
        relatedVehicles.Add(veh);
        
        // remember last
        respawn.lastSpawnedVehicleId = veh.id;

        // минус жизнь!
        if (!unlimitedLives)
        {
            // At 0 the entry is skipped by GetRespawnee and no longer counts toward maxVehicles.
            respawn.life--;
        }
    }

    // class in battlefield that controls timers will call this function
    public void VehicleDead(Vehicle veh)
    {
        if (relatedVehicles.Contains(veh))
        {
            // In individual mode, orders a replacement from the entry that spawned this vehicle. If that entry has no
            // lives, no order is made and the vehicle stays listed until Update drops it.
            Respawnee resp = GetRespawnee(veh.id);
            if(resp != null)
            {
                if (!groupDeal)
                {
                    respawnOrders.Add(new RespawnVehicleOrder(resp, Time.time + resp.respawnTime));
                }
                relatedVehicles.Remove(veh);
            }
            CheckSpawnDestroyed();
		}
    }

    // если 0 то на первый доступный с нулевым ID, если прошлый раз был занят
    Respawnee GetRespawnee(int id = 0)
    {
        // id 0 returns the first entry with lives. Otherwise it returns the entry whose last id
        // matches, or null if its lives are spent. An unmatched id falls back to a random entry
        // regardless of lives.
        if(respawnees == null) { return null; }
        Respawnee respawn = null;
        if (id == 0)
        {
            foreach (Respawnee resp in respawnees)
            {
                if (resp.life > 0)
                {
                    respawn = resp;
                    break;
                }
            }
        }
        else
        {
            for (int i = 0, j = respawnees.Length; i < j; i++)
            {
                if (respawnees[i].lastSpawnedVehicleId == id) { respawn = respawnees[i]; break; }
            }
            if (respawn == null)
            {
                Debug.LogError("Cant find respawnee with lastVehicleId = " + id + " on " + this.name);
                respawn = respawnees[Random.Range(0, respawnees.Length)];
            }
            else if (respawn.life <= 0)
            {
                respawn = null;
            }
        }
        return respawn;
    }
}
