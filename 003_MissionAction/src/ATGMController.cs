/*
 * Tracks a launcher's guided-missile stock in ObscuredInt fields, refills it gradually and spawns
 * missiles on request. RefillWeapons only banks ammo in ammoToAdd. Update turns that into one
 * missile per second, capped at maxAmount, and shows the open missile models again. DeployATGM
 * takes one missile, then either hides its model or rotates through spawn points, and returns a
 * pooled ATGMBehaviour tagged with an id. While nothing is banked, Update re-randomizes the crypto
 * keys at random intervals.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class ATGMController : ArmamentController, ISpecialViewArmament {
	public GameObject missile;
	[Tooltip("Точки рождения ПТУРов, если они закрыты в коробках и не убираются после выстрела")]
	public Transform[] spawnPoint;
	[Tooltip("Объекты птуров если они открыты и убираются после выстрела")]
	public Transform[] atgms;
	/// <summary>
	/// Next spawnPoint entry to use; DeployATGM advances it and wraps to 0 after the last one.
	/// </summary>
	int spIndex;
	/// <summary>
	/// ammoToAdd is the banked number of missiles still to add and may be fractional;
	/// nextAmmoAddStep is the earliest Time.time for the next addition.
	/// </summary>
	float ammoToAdd, nextAmmoAddStep;
	float nextRandomTime;

	[Tooltip("Количество ПТУРов")]
	public ObscuredInt maxAmount = 4;
	/// <summary>
	/// PostAwake sets this to maxAmount, so a launcher starts full.
	/// </summary>
	ObscuredInt amount = 0;

	float ammoRefillSpeed = 0.2f;
	float ammoAddInterval = 1f;

	[Tooltip("Угол поворота вправо/влево от направления вертолета при поиске цели")]
	[SerializeField] float maxSector = 73f;

	[SerializeField] HUDStyleType HudStyle = HUDStyleType.New;
	enum HUDStyleType { Old, New }
	public override bool NeedsSpecialView { get { return true; } }
	public float MaxRotateSector { get { return maxSector; } }
	public bool TurnFiltersIfNeeded { get { return true; } }
	public bool HideMetersHUDExceptCompass { get { return HudStyle == HUDStyleType.Old; } }
	
	public bool HideCompass { get { return HudStyle == HUDStyleType.Old; } }
	public bool ShowNoirShadows { get { return true; } }
	public int HudStyleIndex { get { return (int)HudStyle; } }

	protected override void PostAwake(){
		amount = maxAmount;
		amount.RandomizeCryptoKey();
		maxAmount.RandomizeCryptoKey();
	}

	/// <summary>
	/// Missiles per second of refill; GetTimeTillFullRefill also divides by it.
	/// </summary>
	public static float ATGM_RELOAD_SPEED = 0.5f;

	public override bool Shoot() {//бесполезная функция, которая чисто ошибок кода ради нужна 
		return false;
	}

	public override bool IsEmpty(){ return (int)amount <= 0; }

	/// <summary>
	/// With 4 max and 1 left, this gives (4 - 1) / 0.5 = 6 seconds.
	/// </summary>
	public override float GetTimeTillFullRefill(){ return (MaxAmount() - Amount())/ATGM_RELOAD_SPEED; }
	
	/// <summary>
	/// A partial refill banks the same amount as a full one.
	/// </summary>
	public override void RefillWeaponsPartial(){ RefillWeapons();}

	public override void RefillWeapons(){//добавляем немного ракет
		ammoToAdd += LandingBayController.WEAPON_REFILL_COOLDOWN*ATGM_RELOAD_SPEED;
	}

	void Update () {
		// The cast drops fractions, so a leftover 0.5 stays banked until later refills raise it to
		// at least 1.
		if((int)ammoToAdd>0 && Time.time>nextAmmoAddStep)
		{
			ammoToAdd--;
			nextAmmoAddStep = Time.time + ammoAddInterval;
			// Banked ammo is still spent when the launcher is already full, but the count never
			// goes above maxAmount.
			this.amount = ((int)this.amount + 1 > (int)maxAmount)? (int)this.maxAmount : (int)this.amount + 1; 
			ActivateATGMS();
		}

		// Key rotation runs only while ammoToAdd is exactly zero, with a new random delay of 0.3
		// to 1.2 seconds each time.
		if(ammoToAdd == 0){
			if(Time.time > nextRandomTime) {
				this.amount.RandomizeCryptoKey();
				this.maxAmount.RandomizeCryptoKey();
				nextRandomTime = Time.time + Random.Range(0.3f, 1.2f);
			}
		}
	}
	
	public override int Amount(){ return (int)amount; }
	public override int MaxAmount(){ return (int)maxAmount; }

	void ActivateATGMS() {
		// Turns on the first amount models, which matches DeployATGM hiding them from the highest
		// index down.
		if(atgms!=null && atgms.Length>0)
			for(int i = 0; i < (int)amount; i++) atgms[i].gameObject.SetActive(true);
	}

	public ATGMBehaviour DeployATGM(int someRandomId=0){
		// With no stock it returns null and leaves amount unchanged.
		if((int)amount>0) amount--; else return null; //тогда выходим

		Transform sp = null;
		if(atgms!=null && atgms.Length>0) {
			// After the decrement, amount is the index of the highest model still shown.
			sp = atgms[(int)amount];
			sp.gameObject.SetActive(false);
		}
		else {
			sp = spawnPoint[spIndex]; //точка откуда летят ПТУРы
			spIndex ++; 
			if(spIndex >= spawnPoint.Length) spIndex = 0;
		}
		// Integer Random.Range excludes the upper bound, so generated ids run from 1 to 29999, and
		// 0 means the caller passed none.
		if(someRandomId==0) someRandomId = Random.Range (1, 30000); //для связи ракеты с конкретной стартанувшей ракетой (так как картинки, что красят разных целей, должны быть скопированы для каждого экземпляра ракеты в отдельный материал)
		
		// Uses the chosen point's position but the launcher's own rotation.
		ATGMBehaviour missileb = ObjectPoolExtensions.Spawn (missile, Helper.RocketsRoot, sp.position, transform.rotation).GetComponent<ATGMBehaviour>(); //создаем новую ракету
		missileb.SetATGMId(someRandomId);
		return missileb; //и отдаем ее, чтобы можно вообще было рулить
	}

	protected override int GetShortnameIndex(string shortName)
	{
		// Linear search; returns -1 when no entry matches.
		for(int i=0; i<GameData.MissileShortNames.Length;i++)
			if(GameData.MissileShortNames[i] == shortName) return i;
		return -1;
	}
}
