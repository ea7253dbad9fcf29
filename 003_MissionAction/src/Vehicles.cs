/*
 * Gives a tracked tank its per-tick behaviour and the tuning that the fighting base reads.
 * FixedUpdate moves, fortifies or stops the vehicle by state, triggers a ground-effect check each
 * second and then runs the target timers. RegularUpdate handles fortifying without a position and
 * reports position on the leading side. VehicleGroundEffects casts a ray downward on its own timer
 * and turns on the particle effect that matches the surface layer below, or a default effect.
 */
using System.Collections.Generic;
using UnityEngine;
using Beebyte.Obfuscator;

[SkipRename]
public class TankVehicle : VehicleTracked
{
    [SkipRename]
    [Header("Стрелять по своим - для тестов")]
    public bool shootAtFriendlies;

    [SkipRename]
    [Header("Стрелять по вертолетам или нет")]
    public bool shootHelicopters;

    [SkipRename]
    [Header("Стрелять по наземке или нет")]
    public bool shootGround;

    /// <summary>
    /// Static, so it switches debug logging for every tank at once.
    /// </summary>
    private static bool debug = false;

    [SkipRename]
    [Header("Временно не используется - Угол поиска цели горизонтальный: [от] [до]")]
    public Vector2 horizontal;

    [SkipRename]
    [Header("Временно не используется - Угол поиска цели вертикальный: [от] [до]")]
    public Vector2 vertical;

    [SkipRename]
    [Header("Препятствия для поиска цели")]
    public LayerMask obstacleLayers;

    [SkipRename]
    [Header("Останавливаться ли, если точка куда едем захвачена")]
    public bool stopIfDestinationIsHostile;

    [SkipRename]
    [Header("Минимальный экипаж для начала стрельбы")]
    public int minimalCrewToStart = 1;

    [SkipRename]
    [Header("Дистанция стрельбы по вертолетам")]
    public float range = 700f;
    [SkipRename]
    [Header("Дистанция стрельбы по наземке")]
    public float rangeGround = 1000.0f;

    [SkipRename]
    [Header("Период быстрой проверки цели")]
    public float shortCheckPeriod = 0.25f;

    [SkipRename]
    [Header("Период длительной проверки и поиска цели")]
    public float longCheckPeriod = 2f;

    [SkipRename]
    [Header("Минимальная дистанция до цели")]
    public float minimumTargetDistance = 30f;

    [SkipRename]
    [Header("Минимальная дистанция до захваченой точки")]
    public float stopHostileDistance = 300f;

    protected float nextDustCheck;
    /// <summary>
    /// One second between ground-effect checks; Awake picks a random phase within it so tanks
    /// spawned together do not all check on the same step.
    /// </summary>
    protected float dustCheckPeriod = 1f;

    protected override void RegularUpdate()
    {
        if (state == VehicleState.DISINTEGRATED)
        {
            return;
        }

        // ПОСТОЯННЫЕ ОТПРАВЛЕНИЯ:
        if (Vehicle.IsLeading())
        {
            // фикс для машин без чистого пути
            if (state == VehicleState.FORTIFIYNG)
            {
                // A fortifying tank with no fortify position calls Fortify(false) once it is ready
                // to move. If it is not ready, it only logs and tries again on the next update.
                if (fortifyPosition == Vector3.zero && this.IsReadyToMove())
                {
                    Fortify(false);
                    
                    if (this.debugLogThisVehicle)
                    {
                        Debug.Log("TankVehicle on " + this.name + " [" + this.id + "] waiting without fortifyPosition, new fortifyPosition = " + this.fortifyPosition);
                    }
                }
                else
                {
                    if (fortifyPosition == Vector3.zero && !this.IsReadyToMove())
                    {
                        if (this.debugLogThisVehicle)
                        {
                            Debug.Log("TankVehicle on " + this.name + " [" + this.id + "] waiting without fortifyPosition, but its not ready to move");
                        }
                    }
                }
            }

            // Waiting units and units with physics disabled do not report; every other state
            // reports on each regular update while leading.
            if (state != VehicleState.WAITING && !physicsDisabled)   // waiting unit must not report
            {
                ReportPosition();
            }
        }
    }

    /// <summary>
    /// Wants physics updates;
    /// </summary>
    /// <returns></returns>
    public override bool IsOnPath()
    {
        // Fortifying counts as being on a path only while physics runs, which matches the
        // FORTIFIYNG branch of FixedUpdate.
        return state == VehicleState.MOVING || state == VehicleState.FORCED_MOVING || (state == VehicleState.FORTIFIYNG && !physicsDisabled);
    }

    protected override void Awake()
    {
        base.Awake();

        nextDustCheck = Time.time + UnityEngine.Random.Range(0, dustCheckPeriod);
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case VehicleState.MOVING:
                Move(Time.fixedDeltaTime);
                break;
            
            case VehicleState.FORCED_MOVING:
            // Both of these states brake on every physics step instead of moving.
            case VehicleState.DISINTEGRATED:
                Stop();
                break;
            
            case VehicleState.FORTIFIYNG:
                if (!physicsDisabled)
                {
                    // Speed is halved only when all of these hold: the option is on, a path is
                    // set, the destination is not reachable for our team, and the tank is within
                    // stopHostileDistance of fortifyPosition.
                    if (stopIfDestinationIsHostile && path != string.Empty && !Battlefield.IsDestinationReachableForVehicle(path, team) && Vector3.Distance(transform.position, fortifyPosition) < stopHostileDistance)
                    {
                        SetSpeedRatio(0.5f);
                    } else
                    {
                        SetSpeedRatio(1);
                    }

                    // The tank stops inside 1.5 times minimumTargetDistance; with the default 30
                    // it holds at 45 units from the target's centre.
                    if (target != null && Vector3.Distance(transform.position, target.GetCenterPosition()) < 1.5f * minimumTargetDistance)
                    {
                        Stop();
                    } else
                    {
                        DoFortify(Time.fixedDeltaTime);
                    }
                }
                break;
            
            case VehicleState.WAITING:
            default:
                // do noting
                break;
        }

        if (Time.time > nextDustCheck)
        {
            nextDustCheck = Time.time + dustCheckPeriod;

            CheckToggleGroundEffects();
        }

        // Runs after the state handling in every state; TargetUpdate itself returns for a
        // disintegrated vehicle.
        TargetUpdate();
    }


    public void ReceiveMovingTurretProfile(GameData.MovingTurretProfile profile)
    {
        // A null profile leaves all four settings unchanged.
        if (profile == null) return;

        shootGround = profile.shootGround;
        rangeGround = profile.groundRange;
        shootHelicopters = profile.shootHelos;
        range = profile.heloRange;
    }

    #region Fighting

    protected override LayerMask GetObstacleLayers()
    {
        return obstacleLayers;
    }

    protected override float GetGroundRange()
    {
        return rangeGround;
    }

    protected override float GetAirRange()
    {
        return range;
    }

    protected override bool CanWeSearchForTargets()
    {
        // Needs enough crew and at least 15 seconds since vehicleStartedAt; both must hold.
        return this.crewInside >= minimalCrewToStart && Time.time > vehicleStartedAt + 15f;
    }

    protected override bool DoPrintDebug()
    {
        return debug;
    }

    protected override bool DoShootFriendlies()
    {
        return this.shootAtFriendlies;
    }

    protected override float GetShortCheckPeriod()
    {
        return shortCheckPeriod;
    }

    protected override float GetLongCheckPeriod()
    {
        return longCheckPeriod;
    }

    protected override bool DoTargetGround()
    {
        return this.shootGround;
    }

    protected override bool DoTargetAir()
    {
        return this.shootHelicopters;
    }

    #endregion
}

/// <summary>
/// Shows one particle effect at a time, chosen by the layer of the ground under the object.
/// </summary>
[Skip]
public class VehicleGroundEffects : MonoBehaviour
{
	[Space(10f)]
	[SerializeField, Header("Эффект, если вдруг ничего не обнаружили, может быть пустым")]
	EffectType DefaultEffect;
	[SerializeField, Header("Эффекты в зависимости от типа поверхности")]
	List<EffectType> SpecialEffects;
	EffectType CurrentEffect;
	
	float NextCheckTime;
	
	[SerializeField]
	float TypeCheckPeriod = 0.5f;
	[SerializeField]
	bool RandomizeInitialTime = true;
	[SerializeField]
	float CheckHeight = 2f;
	[SerializeField]
	float CheckDistance = 4f;
	
	/// <summary>
	/// Built in Awake as the union of the layers of every special effect and the default effect, so
	/// the ray ignores every other layer.
	/// </summary>
	LayerMask CheckingLayers = (LayerMask)0;
	
	public bool EffectsEnabled{get; private set;}
	
	void Awake()
	{
		// Each Init also turns its effect off by force, so every effect starts silent whatever its
		// prefab state.
		foreach( EffectType effect in SpecialEffects )
		{
			CheckingLayers = (LayerMask)((int)CheckingLayers | (int)effect.Layer);
			effect.Init();
		}
		CheckingLayers = (LayerMask)((int)CheckingLayers | (int)DefaultEffect.Layer);
		DefaultEffect.Init();
	}
	
	void OnEnable()
	{
		// Without randomizing, NextCheckTime keeps its old value, which is 0 at first, so the
		// first enabled Update checks at once.
		if( RandomizeInitialTime )
		NextCheckTime = Time.time + Random.Range(0,TypeCheckPeriod);
	}
	
	void OnDisable()
	{
		// На случай, если он выключился в момент, когда эффекты принудительно включены
		EnableEffect(null);
	}
	
	void Update()
	{
		if( EffectsEnabled && Time.time >= NextCheckTime )
		{
			NextCheckTime = Time.time + TypeCheckPeriod;
			CheckType();
		}
	}
	/// <summary>
	/// Checks at once rather than waiting for the timer, so turning effects off silences them on
	/// the same call.
	/// </summary>
	public void SetEffectsEnabled(bool isEnabled)
	{
		EffectsEnabled = isEnabled;
		CheckType();
	}
	
	void CheckType()
	{
		EffectType newEffect = null;
		if( EffectsEnabled )
		{
			newEffect = DefaultEffect;
			RaycastHit RayHit;
			// The ray starts CheckHeight above the pivot and runs CheckDistance down. With 2 and 4
			// it reaches 2 units below the pivot.
			if( Physics.Raycast(this.transform.position + new Vector3(0f,CheckHeight,0f), new Vector3(0f,-1f,0f), out RayHit, CheckDistance, CheckingLayers) )
			{
				int Layer = 1 << RayHit.transform.gameObject.layer;
				// The first special effect whose mask holds the hit layer wins. A hit on a layer
				// that only the default has, or no hit at all, keeps the default.
				foreach( EffectType effect in SpecialEffects )
				{
					bool found = ((int)effect.Layer & Layer) > 0;
					if( found )
					{
						newEffect = effect;
						break;
					}
				}
			}
		}
		EnableEffect(newEffect);
	}
	
	void EnableEffect(EffectType effect)
	{
		// Effects are toggled only on a change, so repeated checks over the same ground cost
		// nothing.
		if( CurrentEffect != effect )
		{
			if( CurrentEffect != null )
			CurrentEffect.SetActive(false);
			if( effect != null )
			effect.SetActive(true);
			CurrentEffect = effect;
		}
	}
	
	[System.Serializable]
	class EffectType
	{
		public GameObject EffectRoot;
		public LayerMask Layer = (LayerMask)0;
		
		ParticleEmitter[] ParticleEmitters;
		ParticleSystem[] ParticleSystems;
		
		bool HasEffects;
		bool EffectsActive;
		
		public void Init()
		{
			// Without a root, HasEffects stays false and SetActive does nothing for this effect.
			if( EffectRoot )
			{
				// The root is switched on and stays on; visibility is then controlled only through
				// emission.
				EffectRoot.SetActive(true);
				Transform T = EffectRoot.transform;
				ParticleEmitters = T.GetComponentsInChildren<ParticleEmitter>();
				ParticleSystems = T.GetComponentsInChildren<ParticleSystem>();
				HasEffects = (ParticleEmitters.Length > 0) || (ParticleSystems.Length > 0);
			}
			SetActive(false, true);
		}
		
		public void SetActive(bool active, bool force = false)
		{
			if( HasEffects )
			{
				// force lets Init set emission even though EffectsActive already holds its default
				// of false.
				if( active != EffectsActive || force )
				{
					foreach( ParticleEmitter Emitter in ParticleEmitters )
					Emitter.emit = active;
					foreach( ParticleSystem system in ParticleSystems )
					{
						ParticleSystem.EmissionModule em = system.emission;
						em.enabled = active;
					}
					EffectsActive = active;
				}
			}
		}
	}
}
