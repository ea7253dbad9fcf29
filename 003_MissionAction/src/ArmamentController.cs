using UnityEngine;

/// <summary>
/// Base class for helicopter weapons. Subclasses initialise in PostAwake and receive the owning
/// helicopter in PostOwnerReceived.
/// </summary>
public abstract class ArmamentController : MonoBehaviour {

	public int id;
	public float caliber;
	[Tooltip("На сколько изменить приведеный расчет стрельбы из инспектора вертолетного оружия - задирание и прочее - подходит ракета, птур и тп - всякий полет, и бомба - отрицательная")]
	public float additionalElevation;
	protected GameObject owner; //минигун добавляет сам себя в хозяйский вертолет, а не просто работает
	[HideInInspector] public int ownerGameObjectId;

    public string shortName = string.Empty;

	public class GunDescriptor
	{
		public ArmamentController gunController;
		public int id;
	}
	
	public virtual bool NeedsSpecialView { get { return false; } }

	public void Awake(){
		this.PostAwake();
	}

	/// <summary>
	/// owner must be set before registering and before PostOwnerReceived, because both may rely on
	/// it.
	/// </summary>
	public void ModelBehaviourStartedWithOwner(GameObject own){
		owner = own;
        ownerGameObjectId = owner.GetInstanceID();
		RegisterGunUpwards();
		PostOwnerReceived(owner); //ствол делает свою работу здесь, после получения описателя вертолета
	}

	protected abstract void PostAwake();
	protected virtual void PostOwnerReceived(GameObject own){} //ствол делает свою работу здесь, после получения описателя вертолета

	public virtual bool IsEmpty() { return false; } //пустует ли оружие, чтобы интерфейс не теребить

	public virtual bool CanShootNow { get { return true; } } //может ли оружие стрелять прямо сейчас

	public virtual bool IsAirRefillable { get { return false; } } //тыкать в воздухе

	public bool IsRefillingInAir { get; protected set; }

	public virtual float AirRefillProgress { get { return 0f; } } //тыкать в воздухе
	
	/// <summary>
	/// Any other refill type is ignored.
	/// </summary>
	public void RefillWeaponsType(int refillType){ //чтобы выбирать тип перезарядки
		if(refillType == LandingBayController.REFILL_FULL) 
			RefillWeapons();
		else if(refillType == LandingBayController.REFILL_PARTIAL) 
			RefillWeaponsPartial();
	}

	public virtual void RefillWeapons(){ }

	public virtual void RefillWeaponsPartial(){ }

	public virtual float GetTimeTillFullRefill(){ return 0f; }

	public abstract bool Shoot();

	public virtual int Amount(){ return 0; } //сколько рокет осталось

	public virtual int MaxAmount(){ return 0; } //сколько рокет было

	public virtual Vector3 DirectionVector(){ return transform.forward; } //куда направлено орудие; по умолчанию по оси форвард
	
	public virtual Vector3 GetPosition(){ return transform.position; }

	public virtual void Target(){ } //для ракет с возможностью рулить
	
	public virtual bool HasSpecialTargetting(){ return false; } //ракета из ракет
	
	public virtual float[] GetTargettingAngles(){ return null; } //пока только атгм
	
	public virtual void ChangeMode(){ } //для юпитера

	/// <summary>
	/// One shared array of two zeros. Callers must not write to it.
	/// </summary>
	protected static readonly float[] NO_RECOIL = new float[2];

	public virtual float GetDropForDistance(float distance){ return 0f; } //вычислить просадку для дистанции

	/// <summary>
	/// Converts drop to an angle in degrees, e.g. drop 5 at distance 10 gives asin(0.5) = 30
	/// degrees. If |drop| exceeds distance the result is NaN. A zero drop returns 0 before
	/// dividing, so a zero distance is not a problem then.
	/// </summary>
	public virtual float GetAngleForDistance(float distance){ //вычислить градус для дистанции
		var drop = GetDropForDistance(distance);
		if(drop==0) return 0f;
		return Mathf.Asin (drop/distance) * 57.29578f;
	}

	public virtual float[] GetShootingRecoil(){ return NO_RECOIL; } //отдаем значения отдачи для кластерных бомб

	protected abstract int GetShortnameIndex(string shortName); //index in the GameData

	protected void RegisterGunUpwards(){
		GunDescriptor gd = new GunDescriptor();
		gd.gunController = this;
		gd.id = id;
		// RequireReceiver makes Unity log an error if no parent handles RegisterGun.
		SendMessageUpwards("RegisterGun", gd, SendMessageOptions.RequireReceiver);	
	}
	
}

/// <summary>
/// Weapons with a special aiming view. HudStyleIndex follows the HUDStyleType order.
/// </summary>
public interface ISpecialViewArmament {
	float MaxRotateSector { get; }
	bool TurnFiltersIfNeeded { get; }
	bool HideMetersHUDExceptCompass { get; }
	bool HideCompass { get; }
	bool ShowNoirShadows { get; }
	int HudStyleIndex { get; }
}
