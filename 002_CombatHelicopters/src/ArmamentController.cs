using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using CombatHelicopters.Behaviours.Landing;

/// <summary>
/// Базовый абстрактный класс для любого вооружения
/// </summary>
public abstract class ArmamentController : MonoBehaviour {

    // Individual id for each gun, given by the heli from index
    public int id;
    // Control gun from camera or free aim view without guidance systems
	public virtual bool NeedsSpecialView => false;
    public float caliber;

    [Tooltip("На сколько градусов изменять прицел по вертикали если это оружие включено - значения в плюс - опустить прицел, в минус - поднять прицел")]
    public float additionalElevation;

    protected GameObject owner;
    // For messages to self
    [HideInInspector] public int ownerGameObjectId;

    /// <summary>
    /// This one static array is returned to every caller, so writing into it changes the recoil for
    /// all guns.
    /// </summary>
    protected readonly static float[] NO_RECOIL = new float[] { 0, 0 };

    
    protected abstract void PostAwake();
    // Fire the gun
    public abstract bool Shoot();
    // Checks whether this gun suits the passed shortname
    protected abstract int GetShortnameIndex(string shortName);

	public void Awake()
	{
        // Subclasses do their setup in PostAwake, and this Awake is what runs it.
        PostAwake();
	}

    // Called when the vehicle this gun mounted on is built, done with a message to avoid race condition
    // Internal use
    public void ModelBehaviourStartedWithOwner(GameObject own) 
    {
        // owner must not be null. Owner and id are set before registering so that receivers and
        // PostOwnerReceived can read them.
        owner = own;
        ownerGameObjectId = owner.GetInstanceID();
        RegisterGunUpwards();
        PostOwnerReceived(owner);
    }

    protected virtual void PostOwnerReceived(GameObject own) { }

    // Gun ammo
    public virtual bool IsEmpty() {
        return false;
    }

    // For Chinook
    public virtual bool CanShootNow {
        get { return true; }
    }
    
    // For Ka-52K and Apache only
    public virtual bool IsAirRefillable {
        get { return false; }
    }

    public bool IsRefillingInAir {
        get; protected set;
    }

    public virtual float AirRefillProgress
    {
        get { return 0; }
    }

    // Called from refill stations
    // Full refill, drum refill, etc
    public void RefillWeaponsType(int refillType) {

        // RefillFull gives a full refill and RefillPartial a partial one. Any other value is ignored.
        if(refillType == EnhancedLandingBayController.RefillFull)
            RefillWeapons();
        else if(refillType == EnhancedLandingBayController.RefillPartial)
            RefillWeaponsPartial();     
    }

    // Full refill
    public virtual void RefillWeapons() {}
    // Drum refill
    public virtual void RefillWeaponsPartial() {}
    // Time till full refill to choose the best air station
    public virtual float GetTimeTillFullRefill() { return 0; }

    // For some UI
    public virtual int Amount() {
        return 0;
    }

    public virtual int MaxAmount() {
        return 0;
    }

    // Ka-52 uses it to draw the targeting line
    public virtual Vector3 DirectionVector() {
        return transform.forward;
    }

    public virtual Vector3 GetPosition() {
        return transform.position;
    }

    // Airborne rockets in the case of Ka-52
    public virtual void Target() {}

    // Special targetting = according to free aim angular arguments or according to boresight
    public virtual bool HasSpecialTargetting() {
        return false;
    }

    // Angular params  
    public string shortName = "";
    // Maximumum rotation vertical/horizontal angles
    public virtual float[] GetTargettingAngles() {
        return null;
    }
    // Currently only for machine gun mode switching
    public virtual void ChangeMode() {}

    // Trajectory lift/drop
    public virtual float GetDropForDistance(float distance) { return 0; }
    // Calculates angle compensation for corrections on the camera
    public virtual float GetAngleForDistance(float distance) {
        var drop = GetDropForDistance(distance);
        if(drop == 0) return 0;
        // The angle is asin(drop / distance) in degrees. For example, a drop of 10 at 1000 gives
        // about 0.57 degrees. Distance must be larger than the absolute drop, or Asin returns NaN.
        return Mathf.Asin(drop / distance) * Mathf.Rad2Deg;
    }

    public virtual float[] GetShootingRecoil() {
        return NO_RECOIL;
    }

    // Sends special message through all behaviours with an object of this class attached
    // Mostly for physics modules to precalc for recoil, not really in use now
    protected void RegisterGunUpwards() {
        var desc = new GunDescriptor();
        desc.gunController = this;
        desc.id = id;
        // Sends RegisterGun to this object and its ancestors. With default options Unity logs an
        // error if nothing receives it.
        SendMessageUpwards("RegisterGun", desc);
    }

    public class GunDescriptor {
        public ArmamentController gunController;
        public int id;
    }
}
