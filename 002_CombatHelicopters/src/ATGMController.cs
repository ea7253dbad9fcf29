/*
 * Tracks how many guided missiles the launcher holds, refills that count over time and spawns
 * missile instances at launch positions. PostAwake starts the count full. DeployATGM takes one
 * missile, either hiding the visible missile at the new count's index or cycling through the spawn
 * points. RefillWeapons only queues units, which Update turns into one missile per
 * ammoAddInterval, capped at maxAmount, re-showing visible missiles each time. While nothing is
 * queued, Update gives both obscured counters new crypto keys at random intervals. Shoot fires
 * nothing and returns false.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.HeliborneCommon.Utils;
using System.Runtime.CompilerServices;
using UnityEngine;
/// <summary>
/// Controll of Anti-tank guided missile launcher
/// </summary>
public class ATGMController : ArmamentController, ISpecialViewArmament 
{
    /// <summary>
    /// Old hides the meters and the compass; HudStyleIndex exposes the style as 0 for Old and 1 for
    /// New.
    /// </summary>
    private enum HUDStyleType { 
        Old,
        New
    }
    public GameObject missile;
    //Points where the ATGMs are rendering after spawn
    [Tooltip("Точки рождения ПТУРов, если они закрыты в коробках и не убираются после выстрела")]
    public Transform[] spawnPoint;
    //ATGMs in the launch tube
    [Tooltip("Объекты птуров если они открыты и убираются после выстрела")]
    public Transform[] atgms;
    [Tooltip("Количество ПТУРов")]
    public ObscuredInt maxAmount = 4;
    [Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
    [SerializeField]
    private float maxSector = 73;
    [SerializeField]
    private HUDStyleType HudStyle = HUDStyleType.New;
    //Index of the spawn point of the next missile
    private int spIndex;
    //Current ATGM amount
    private ObscuredInt amount = 0;
    //HUD related params    
    public override bool NeedsSpecialView => true;
    public float MaxRotateSector => maxSector;
    public bool TurnFiltersIfNeeded => true;
    public bool HideMetersHUDExceptCompass => HudStyle == HUDStyleType.Old;
    public bool HideCompass => HudStyle == HUDStyleType.Old;
    public bool ShowNoirShadows => true;
    public int HudStyleIndex => (int) HudStyle;


    protected override void PostAwake()
    {
        amount = maxAmount;
        // New keys are set after the copy, and the stored values stay the same.
        amount.RandomizeCryptoKey();
        maxAmount.RandomizeCryptoKey();
    }

    public override bool Shoot() 
    {
		return false;
    }
    
	public override bool IsEmpty () 
    {
        return amount <= 0;
    }
     
    /// <summary>
    /// The value is static, so changing it alters the refill times of every launcher.
    /// </summary>
    public static float ATGM_RELOAD_SPEED = 0.5f;

    public override float GetTimeTillFullRefill()
    {
        // For example, with max 4 and 1 left, the result is (4 - 1) / 0.5 = 6.
        return (MaxAmount() - Amount()) / ATGM_RELOAD_SPEED;
    }

    public override void RefillWeaponsPartial()
    {
        RefillWeapons();
    }

    float ammoRefillSpeed = 0.2f;
    float ammoAddInterval = 1f;
    /// <summary>
    /// These are units queued by RefillWeapons and spent by Update.
    /// </summary>
    float ammoToAdd = 0;
    float nextAmmoAddStep = 0;
    float nextRandomTime = 0;

    public override void RefillWeapons()
    {
        // Each call adds 1.5. Update adds missiles only while the truncated value is positive, so
        // one call gives one missile and leaves 0.5, and a second call brings it to 2.0, which
        // gives two more.
        ammoToAdd += 3 * ATGM_RELOAD_SPEED;
    }

    void Update()
    {
        if ((int)ammoToAdd > 0 && Time.time > nextAmmoAddStep)
        {
            ammoToAdd--;
            nextAmmoAddStep = Time.time + ammoAddInterval;
            // A queued unit is spent even when the launcher is already full.
            amount = amount + 1 > maxAmount ? (int)maxAmount : amount + 1;
            ActivateATGMS();
        }

        // This needs exactly zero queued, so a leftover fraction keeps this branch from running.
        if (ammoToAdd == 0 && Time.time > nextRandomTime)
        {
            amount.RandomizeCryptoKey();
            maxAmount.RandomizeCryptoKey();
            nextRandomTime = Time.time + UnityEngine.Random.Range(0.3f, 1.2f);
        }
    }

    public override int Amount()
    {
        return amount;
    }

    public override int MaxAmount()
    {
        return maxAmount;
    }

    private void ActivateATGMS()
    {
        if (atgms == null || atgms.Length == 0) {
            return;
        }

        // The loop indexes atgms up to the current count, so the array needs at least that many
        // entries. Entries above the count are left as they are, because DeployATGM hides them.
        var length = amount;

        for (var i = 0; i < length; i++)
        {
            if (atgms[i] == null)
            {
            
                Debug.LogError(string.Format("Missing reference to atgm object. Item of index {0} of {1} .", i, base.name), this);
                continue;
            }
        
            atgms[i].gameObject.SetActive(true);
        }
    }

    public ATGMBehaviour DeployATGM(int someRandomId = 0) {

		// The count drops first, so it becomes both the new count and the index of the missile to
		// hide. When the launcher is empty, nothing spawns and null is returned.
		if (amount > 0)
            amount -=1;
        else
            return null;

        Transform spawn;
        if (atgms != null && atgms.Length > 0) {
            // For example, with a count of 4 the count becomes 3 and atgms[3] is hidden, the
            // reverse of the order ActivateATGMS shows them.
            spawn = atgms[amount];
            spawn.gameObject.SetActive(false);
        } else {
            spawn = spawnPoint[spIndex];
            spIndex++;
            if (spIndex >= spawnPoint.Length)
                spIndex = 0;
        }

        if (someRandomId == 0) {
            // An id of 0 means none was given, so one from 1 to 29999 is picked.
            someRandomId = Random.Range(1, 30000);
        }
        // The missile uses the spawn position but the launcher's rotation.
        var missileInstance =  missile.Spawn(Helper.RocketsRoot, spawn.position, transform.rotation).GetComponent<ATGMBehaviour>();
        missileInstance.SetATGMId(someRandomId);
		
        return missileInstance;
    }

    protected override int GetShortnameIndex(string shortName) 
    {
        // This is a linear search that returns -1 when no name matches.
        for (var i = 0; i < GameData.MissileShortNames.Length; i++)
        {
            if (GameData.MissileShortNames[i] == shortName)
            {
                return i;
            }
        }
            
        return -1;
    }
}
