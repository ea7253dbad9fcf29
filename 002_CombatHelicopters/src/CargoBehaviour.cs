/*
 * Moves one cargo through a small state machine: deployed on the ground, connected under a
 * helicopter, falling after release, or destroyed. Public entry points (AttachTo, GetConnectedTo,
 * GetDeployedTo, GetFalling, GetDestroyed) and physics callbacks (collisions, ground triggers,
 * damage) change state through SwitchStateTo. SwitchStateTo updates the sky scanner and
 * notifications, chooses destruction or erasure, and tells the CargoContainer which visual to
 * show. While connected, the cargo is placed each frame at a point under the holder transform.
 * That point swings by two sine offsets and is pulled by recent anchor motion, kept between
 * ropeLength and ropeMaxLength. While falling it is moved by hand, and in the other states
 * FixedUpdate pushes its rigidbody down.
 */
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.Maps;
using JEM.Unity.Common;
using Photon;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class CargoBehaviour : MonoBehaviour
{
    /// <summary>
    /// Current carrier; null whenever the cargo is not connected, which makes GetConnectedActorId
    /// return -1.
    /// </summary>
    private PhotonHelicopterBase helicopter;
    public float lerpFactorMultiplier = 5f;
    public Transform holder;
    /// <summary>
    /// Both rope lengths are overwritten in AttachTo from the container geometry and act as the
    /// minimum and maximum radius of the swinging anchor.
    /// </summary>
    public float ropeLength = 10f;
    public float ropeMaxLength = 15f;
    public float velocityDrag = 0.1f;
    public enum CargoState
    {
        CARGO_UNKNOWN,
        CARGO_DEPLOYED,
        CARGO_CONNECTED,
        CARGO_FALLING,
        CARGO_DESTROYED
    }

    /// <summary>
    /// Forward movement of the helicopter captured at release; MoveFalling adds it to the fall and
    /// shrinks it by fallingResidualDrag units per second.
    /// </summary>
    private Vector3 residualFallingMovement = Vector3.zero;
    /// <summary>
    /// Strict threshold in IsAttachingPossible, measured from GetIdealAttachingPosition to the
    /// helicopter's cargo connector.
    /// </summary>
    private float minimumConnectionDistance = 5f;
    
    /// <summary>
    /// Assigned directly rather than through SwitchStateTo, so no scanner registration or container
    /// switch happens until the first state change.
    /// </summary>
    private CargoState state = CargoState.CARGO_DEPLOYED;
    /// <summary>
    /// Set in AttachTo to the cargo base in the connector's local space; used for the
    /// anchor-difference tracking and gizmos.
    /// </summary>
    public Vector3 anchorPoint;

    /// <summary>
    /// Last rope endpoint, in holder-local space, produced by GetNewDesiredPosition.
    /// </summary>
    private Vector3 modifiedAnchorPoint = Vector3.zero;
    private Vector3 desiredPosition = Vector3.zero;

    Vector3 lastLocalAnchor = Vector3.zero;

    Vector3 localAnchorInertia = Vector3.zero;

    /// <summary>
    /// Previous frame's world offset between the anchor and the point ropeMaxLength straight below
    /// the holder; its change per frame feeds lastGlobalPull.
    /// </summary>
    Vector3 lastGlobalAnchorDifference = Vector3.zero;

    /// <summary>
    /// Accumulated pull, increased by 1.3 times each frame's anchor change; its magnitude also
    /// serves as the cargo speed in the self-deploy check.
    /// </summary>
    Vector3 lastGlobalPull = Vector3.zero;
    Vector3 lastGlobalInertia = Vector3.zero;
    Vector3 lastLocalPull = Vector3.zero;

    float localPullChangeSpeed = 6f; // local pull speed of change

    float changeLimit = 1f;

    float inertiaDecreaseSpeed = 3f; // 3 units
    float inertiaFrequency = Mathf.PI * 2f / 6f;
    float inertiaStart = 0f;
    float inertiaStartTime = 0f;

    float minimumAmplitudeX = 0.6f;  // having it on 3.0f causes the cargo to hit the helicopter
    float maximumAmplitudeX = 4.0f;  // if the amplitude is too high, the cargo gets too close to those highly dangerous helicopters
    float lastAmplitudeX = 0f;

    /// <summary>
    /// Sine period of 7.2 seconds for the sideways swing.
    /// </summary>
    float harmonicFrequencyX = Mathf.PI * 2f / 7.2f;

    float minimumAmplitudeZ = 0.9f;  // the back direction can have greater amplitude
    float maximumAmplitudeZ = 2.0f;  // need to take care out of the attachment point being too close to the helicopter
    float lastAmplitudeZ = 0f;

    /// <summary>
    /// Sine period of 12 seconds for the fore-aft swing.
    /// </summary>
    float harmonicFrequencyZ = Mathf.PI * 2f / 12.0f; // how often the ballantan moves

    /// <summary>
    /// Rate used by Mathf.MoveTowards so the amplitudes ease toward their targets instead of
    /// jumping.
    /// </summary>
    float amplitudeChangeSpeed = 2.0f; // 2u per seconds
    /// <summary>
    /// Phase origin for both sine offsets; AttachTo sets it to the attach time so the swing starts
    /// at zero offset.
    /// </summary>
    float previousStartTime = 0f;
    bool startPendulum = false;

    float timeFalling = 0f;
    float fallingSpeed = 0f;
    /// <summary>
    /// After 30 seconds in the falling state the cargo is erased.
    /// </summary>
    float timeFallingLimit = 30f;
    float fallingAcceleration = 7f;
    float fallingResidualDrag = 15f;
    float fallingRotateUpSpeed = 50f;
    /// <summary>
    /// A ground trigger while falling deploys the cargo only below this speed; at or above it the
    /// trigger leaves the state unchanged.
    /// </summary>
    float fallingVelocitySafeLimit = 18.6f; // vz = 20.52, rbv = 18.85

    float cargoVelocitySafeLimit = 3f; // if connection velocity is less than this, we're good
    float helicopterVelocitySafeLimit = 12f;

    /// <summary>
    /// AttachTo sets this 2 seconds ahead so ground triggers are ignored while the cargo is being
    /// lifted off.
    /// </summary>
    float noDeployingTimer = 0f;

    /// <summary>
    /// Damage accumulates in damageRecorded; reaching this value destroys the cargo.
    /// </summary>
    float maxHealth = 20f;
    float damageRecorded = 0f;

    public const int DESTROYED_NO_EFFECT = 0;
    public const int DESTROYED_EXPLOSION = 1;
    public const int DESTROYED_HARD_HIT = 2;
    public const int DESTROYED_WATER_HIT = 3;

    public int cargoTeam;
    public int cargoId;
    public int cargoType;


    // cargoSupplier - is the last which player was carrying the cargo
    public int cargoSupplier;
    private float lastSupplierChange;
    /// <summary>
    /// 480 seconds; once a supplier is set, a new carrier replaces it only after this much time.
    /// </summary>
    private const float MIN_SUPPLIER_CHANGE_COOLDOWN = 60 * 8;

    private CargoContainer _container;
    private Rigidbody _rigidbody;

    public CargoState GetState()
    {
        return state;
    }

    /// <summary>
    /// False when nothing is attached, since GetConnectedActorId then returns -1.
    /// </summary>
    public bool IsConnectedLocally()
    {
        return GetConnectedActorId() == Battlefield.ActorId();
    }

    public Vector2 GetXZ()
    {
        return transform.position.GetXZ();
    }

    public string GetName()
    {
        return "cargo " + gameObject.GetInstanceID();
    }

    public string GetDescription()
    {
        return Localization.Get("Cargo.Type." + cargoType);
    }

    public int GetConnectedActorId()
    {
        if (helicopter != null)
        {
            return helicopter.GetActorId();
        }

        return -1;
    }

    /// <summary>
    /// Looked up lazily on first use and cached; Rigidbody below works the same way.
    /// </summary>
    CargoContainer Container
    {
        get
        {
            if (_container == null)
            {
                _container = GetComponent<CargoContainer>();
            }
            return _container;
        }
        set
        {
            _container = value;
        }
    }

    Rigidbody Rigidbody
    {
        get
        {
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }
        set
        {
            _rigidbody = value;
        }
    }

    /// <summary>
    /// True only after Detach(true); SwitchStateTo clears it when leaving the falling state, and
    /// OnTriggerEnter ignores falling cargo without it.
    /// </summary>
    private bool localFalling = false;

    private void OnDestroy()
    {
        DetachFromCamera();
    }
    /// <summary>
    /// Steps run in order: side effects for the new state, then the container visual, then a last
    /// check that may erase a deployed cargo.
    /// </summary>
    private void SwitchStateTo(CargoState newState)
    {
        // Compares against the old state, before the assignment below, so the flag is cleared on
        // leaving the falling state.
        if (state == CargoState.CARGO_FALLING)
        {
            localFalling = false;
        }
        state = newState;
        // Needs set after 24.07.2016
        if (state == CargoState.CARGO_DEPLOYED)
        {
            // Scanner registration and the deployed notification happen only for the local
            // player's own team, while removal below happens for every team.
            if ((int) PlayerData.CurrentTeam == cargoTeam)
            {
                JEMSingletonBehaviour<MatchLogic>.GetInstance().SkyScanner.CargoChanged(transform,
                    (EnhancedNationTeam) cargoTeam);

                BattlefieldNotificationCenter.OnCargoWasDeployed(this);
            }
        }
        else
        {
            JEMSingletonBehaviour<MatchLogic>.GetInstance().SkyScanner.Remove(transform);
            BattlefieldNotificationCenter.OnCargoWasUndeployed(this);
        }
        if (state == CargoState.CARGO_DESTROYED)
        {
            // A destroyed cargo outside helipad range, inside the kill bounds and outside base
            // immunity leaves a wreck; otherwise it is erased at once.
            if (IsCargoInSuitablePosition() && !BaseHelipad.IsInsideBaseImmunity((EnhancedNationTeam) cargoTeam, transform.position))
            {
                DoDestructionProcedure();
            }
            else
            {
                DoErasureProcedure();
            }
        }

        // Runs even after a destroy call above, because Unity's Destroy takes effect at the end of
        // the frame.
        Container.SwitchState(state);

        // Deployed state will be set each time when the cargo is unconnected
        // because of that we must check each time whether we can still have this state
        if (state == CargoState.CARGO_DEPLOYED && !IsCargoInSuitablePosition())
        {
            DoErasureProcedure();
        }
    }

    /// <summary>
    /// Tells CargoSystem first, then removes the whole object.
    /// </summary>
    private void DoErasureProcedure()
    {
        CargoSystem.CargoWasErased(this);
        Destroy(gameObject);
    }
    /// <summary>
    /// Strips the rigidbody and every solid collider under colliderRoot, keeping trigger colliders,
    /// so the wreck stays visible for 10 seconds without physics. CargoSystem is not notified here.
    /// </summary>
    private void DoDestructionProcedure()
    {
        Destroy(Rigidbody);
        foreach (Transform child in Container.colliderRoot.transform) {
            Collider col = child.GetComponent<Collider>();
            if (!col.isTrigger) {
                Destroy(col);
            }
        }
		Destroy(gameObject, 10f);
    }
    /// <summary>
    /// Unsuitable means close to any helipad or outside the map's kill bounds.
    /// </summary>
    public bool IsCargoInSuitablePosition()
    {
        if (BaseHelipad.IsCloseToAnyHelipad(transform.position))
        {
            return false;
        }
        if (MapBound.IsOutsideKillBounds(transform.position))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The connector must not be below the cargo's connection point. Example: a connector 4 units
    /// from the ideal point passes, and one at exactly 5 fails because the comparison is strict.
    /// </summary>
    public bool IsAttachingPossible(PhotonHelicopterBase plh)
    {
        Transform connector = plh.GetLandingCenter().CargoConnection;
        if (connector.position.y < Container.connectionPoint.position.y)
        {
            return false;
        }
        float distance = Vector3.Distance(GetIdealAttachingPosition(), connector.position);
        bool result = distance < minimumConnectionDistance;
        Debug.LogFormat("Checking if connection is possible {0} ? {1} = {2}", distance, minimumConnectionDistance, result);
        return result;
    }

    public float GetAttachingDistance(PhotonHelicopterBase helo)
    {
        Transform connector = helo.GetLandingCenter().CargoConnection;
        return Vector3.Distance(GetIdealAttachingPosition(), connector.position);
    }

    public float AttachementDistance3D()
    {
        return minimumConnectionDistance;
    }

    public Vector3 GetIdealAttachingPosition()
    {
        return Container.connectionPoint.position + Vector3.up * 2.5f;
    }

    public bool IsAttachedTo(PhotonLocalHelicopter plh)
    {
        return helicopter == plh;
    }

    public bool IsAttachedTo(PhotonRemoteHelicopter prh)
    {
        return helicopter == prh;
    }
    /// <summary>
    /// Order matters: the holder and rigidbody are set up before SwitchStateTo, and the camera hook
    /// only applies when the local player carries the cargo.
    /// </summary>
    public void AttachTo(PhotonHelicopterBase heli)
    {
        helicopter = heli;
        helicopter.ModelBehaviour.CargoAttached();
        holder = helicopter.GetLandingCenter().CargoConnection;
        previousHolderPosition = holder.position;
        // Kinematic for the first 2 seconds; MoveConnected turns physics back on once
        // kinematicTimer passes.
        Rigidbody.isKinematic = true;
        kinematicTimer = Time.time + 2f;
        noDeployingTimer = Time.time + 2f;
        Rigidbody.velocity = Vector3.zero;
        // Rope lengths come from the distance between the connection point and the cargo base.
        // Example: a base 6 units from the connector gives ropeMaxLength 6 and ropeLength 4.5.
        ropeMaxLength = Container.GetConnectionToBaseDifference().magnitude;
        ropeLength = ropeMaxLength - 1.5f;

        anchorPoint = Container.GetConnectionToBaseDifference();
        Debug.LogFormat("Relative anchor point = {0}, ropeMaxLength = {1}, ropeLength = {2}", anchorPoint, ropeMaxLength, ropeLength);

        SwitchStateTo(CargoState.CARGO_CONNECTED);
        previousStartTime = Time.time;

        if (IsConnectedLocally())
        {
            AttachToCamera();
        }
        LastCarrierChanged(helicopter.GetActorId());
    }

    /// <summary>
    /// A supplier of 0 counts as unset and is taken immediately. Example: set at t=100, a new
    /// carrier at t=400 is ignored, while one at t=600 replaces it because 100 + 480 &lt; 600.
    /// </summary>
    void LastCarrierChanged(int newCarrier)
    {
        if (cargoSupplier == 0)
        {
            cargoSupplier = newCarrier;
            lastSupplierChange = Time.time;
            return;
        }
        if (lastSupplierChange + MIN_SUPPLIER_CHANGE_COOLDOWN < Time.time)
        {
            cargoSupplier = newCarrier;
            lastSupplierChange = Time.time;
        }
    }

    /// <summary>
    /// Bypasses the cooldown and leaves lastSupplierChange untouched.
    /// </summary>
    public void ChangeSupplierFromNetwork(int toSupplier)
    {
        cargoSupplier = toSupplier;
    }

    /// <summary>
    /// Callers pass false when they set the next state themselves right after, as the collision and
    /// ground-trigger handlers do.
    /// </summary>
    public void Detach (bool changeState=true)
    {
        StartFalling();
        localFalling = changeState;
        if (changeState)
        {
            SwitchStateTo(CargoState.CARGO_FALLING);    
        }
        DetachFromCamera();

    }

    void StartFalling()
    {
        Rigidbody.isKinematic = false;
        // Negative means downward; MoveFalling grows it from -10.
        fallingSpeed = -10f;
        timeFalling = 0f;
        if (helicopter != null)
        {
            // Captured before the helicopter reference is cleared, since it is read from that
            // helicopter.
            residualFallingMovement = helicopter.GetLastPosition().forwardMovement;
            helicopter.CargoWasDetached();
            helicopter = null;
        }
        
        holder = null;
    }

    bool attachedToCamera = false;
    void AttachToCamera ()
    {
        // The guard keeps the handler from being subscribed twice.
        if (attachedToCamera) return;
        CameraController.BeforeCameraMoves += CameraGoingToMove; 
        attachedToCamera = true;
    }

    void DetachFromCamera()
    {
        if (attachedToCamera)
        {
            CameraController.BeforeCameraMoves -= CameraGoingToMove;
            attachedToCamera = false;
        }
    }

    public void GetDeployedTo (Vector3 position)
    {
        if (helicopter != null)
        {
            helicopter.CargoWasDetached();
            helicopter = null;
            holder = null;
        }
        DetachFromCamera();
        // Positions within 2 units are kept as they are; only larger differences snap the cargo.
        if (Vector3.Distance(transform.position, position) > 2f)
        {
            transform.position = position;    
        }
        SwitchStateTo(CargoState.CARGO_DEPLOYED);
    }

    public void GetConnectedTo (PhotonHelicopterBase helo)
    {
        // Re-sending the same helicopter does nothing; a different one is released before
        // attaching the new one.
        if (helicopter != null)
        {
            if (helicopter != helo)
            {
                helicopter.CargoWasDetached();
                helicopter = null;
                holder = null;
                AttachTo(helo);    
            }
            
        }
        else
        {
            AttachTo(helo);
        }
        
    }

    public void GetFalling ()
    {
        StartFalling();
        SwitchStateTo(CargoState.CARGO_FALLING);
    }

    public void GetDestroyed (int destructionType = DESTROYED_NO_EFFECT)
    {
        if (helicopter != null)
        {
            helicopter.CargoWasDetached();
            helicopter = null;
            holder = null;
        }
        SwitchStateTo(CargoState.CARGO_DESTROYED);
    }

    public void GetErased()
    {
        if (helicopter != null)
        {
            helicopter.CargoWasDetached();
            helicopter = null;
            holder = null;
        }
        DoErasureProcedure();
    }

    void Update()
    {
        // Cargo hooked to the camera is moved in CameraGoingToMove instead of here.
        if (state == CargoState.CARGO_CONNECTED && !attachedToCamera)
        {
            MoveConnected();
        }
        if (state == CargoState.CARGO_FALLING)
        {
            MoveFalling();
        }
    }

    void CameraGoingToMove()
    {
        if (state == CargoState.CARGO_CONNECTED && attachedToCamera)
        {
            MoveConnected();
        }
    }

    void FixedUpdate ()
    {
        // Deployed, destroyed and unknown cargo gets a constant downward force from MoveWaiting.
        if (state != CargoState.CARGO_CONNECTED && state != CargoState.CARGO_FALLING)
        {
            MoveWaiting();
        }
    }

    private Vector3 previousHolderPosition;
    private Vector3 ourVelocity;

    private float kinematicTimer = 0;

    void MoveConnected ()
    {
        // A lost carrier turns the cargo into falling cargo.
        if (helicopter == null)
        {
            GetFalling();
            return;
        }
        desiredPosition = GetNewDesiredPosition(helicopter.GetLastPosition().forwardMovement);
        
        transform.position = desiredPosition;

        Quaternion rot = Quaternion.LookRotation (holder.position - transform.position);
        // Points the cargo at the holder with the roll removed.
        Quaternion target = Quaternion.Euler (rot.eulerAngles.x, rot.eulerAngles.y, 0);
        transform.rotation = target;


        if (kinematicTimer < Time.time)
        {
            Rigidbody.isKinematic = false;    
        }
    }

    /// <summary>
    /// Builds the rope endpoint in holder-local space from a straight-down rope, the accumulated
    /// pull and two sine swings, then clamps its length and returns it in world space.
    /// </summary>
    Vector3 GetNewDesiredPosition(Vector3 forwardMovement)
    {
        Vector3 ballantan_position = holder.position + Vector3.down * ropeMaxLength;

        Vector3 current_anchor_difference = holder.TransformPoint(anchorPoint) - ballantan_position;

        Vector3 anchor_change = current_anchor_difference - lastGlobalAnchorDifference;
        lastGlobalAnchorDifference = current_anchor_difference;

        Vector3 local_anchor_change_pull = Vector3.zero;

        float pullMagnitude = lastGlobalPull.magnitude;
        lastGlobalPull += 1.3f * anchor_change;

        local_anchor_change_pull = holder.InverseTransformVector(lastGlobalPull);

        // Swing grows with forward speed and shrinks with pull. Example: pull magnitude 5 and
        // forward speed 30 give (1 - 5/20) * (30/60) = 0.375, so the target amplitudes are 0.6 +
        // 3.4 * 0.375 = 1.875 for X and 0.9 + 1.1 * 0.375 = 1.3125 for Z.
        float velocityFactor = (1f - Mathf.Min(20, lastGlobalPull.magnitude) / 20f) * (Mathf.Min(60, forwardMovement.magnitude) / 60f); // capped to x m/s


        float amplitudeX = minimumAmplitudeX + (maximumAmplitudeX - minimumAmplitudeX) * velocityFactor;
        float amplitudeZ = minimumAmplitudeZ + (maximumAmplitudeZ - minimumAmplitudeZ) * velocityFactor;

        lastAmplitudeX = Mathf.MoveTowards(lastAmplitudeX, amplitudeX, amplitudeChangeSpeed * Time.deltaTime);
        lastAmplitudeZ = Mathf.MoveTowards(lastAmplitudeZ, amplitudeZ, amplitudeChangeSpeed * Time.deltaTime);

        float deltaTime = Time.time - previousStartTime;

        float anchorOffsetX = lastAmplitudeX * Mathf.Sin(harmonicFrequencyX * deltaTime);
        float anchorOffsetZ = lastAmplitudeZ * Mathf.Sin(harmonicFrequencyZ * deltaTime);

        Vector3 sineOffset = new Vector3(anchorOffsetX, 0, anchorOffsetZ);

        // Despite its name, this is in holder-local space: world down converted into the holder's
        // frame and scaled to ropeMaxLength.
        Vector3 originalGlobalAnchorPoint = holder.InverseTransformVector(Vector3.down) * ropeMaxLength;


        modifiedAnchorPoint = originalGlobalAnchorPoint + local_anchor_change_pull + sineOffset; 

        float magnitude = modifiedAnchorPoint.magnitude;
        // Keeps the endpoint between the two rope lengths. Example: with ropeMaxLength 6 and
        // ropeLength 4.5, a length of 7 becomes 6, a length of 3 becomes 4.5, and 5 is kept.
        if (magnitude > ropeMaxLength)
        {
            modifiedAnchorPoint = Vector3.ClampMagnitude(modifiedAnchorPoint, ropeMaxLength);
        }
        else if (magnitude < ropeLength)
        {
            modifiedAnchorPoint = modifiedAnchorPoint.normalized * ropeLength;
        }

        return holder.TransformPoint(modifiedAnchorPoint);

    }

    void MoveFalling ()
    {
        // Starting at -10, the speed drops by 7 per second and stops changing once past -20, which
        // takes about 1.4 seconds.
        if (fallingSpeed > -20f)
        {
            fallingSpeed -= fallingAcceleration*Time.deltaTime;
        }

        Quaternion upSight = Quaternion.LookRotation(Vector3.up);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, upSight, fallingRotateUpSpeed*Time.deltaTime);

        transform.Translate(((Vector3.up) * fallingSpeed + residualFallingMovement) * Time.deltaTime, Space.World);
        // after some time the residual movement should slow down
        residualFallingMovement = Vector3.ClampMagnitude(residualFallingMovement, Mathf.Max (0f, residualFallingMovement.magnitude - fallingResidualDrag*Time.deltaTime));
        timeFalling += Time.deltaTime;
        if (timeFalling > timeFallingLimit)
        {
            DoErasureProcedure();
        }
    }

    void MoveWaiting ()
    {
        // The check covers cargo whose rigidbody was removed by DoDestructionProcedure.
        if (Rigidbody != null)
        {
            Rigidbody.AddForce (Vector3.down*3f);    
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // The checks run in sequence, so once one block changes the state, the later blocks no
        // longer match.
        if (state == CargoState.CARGO_CONNECTED)
        {
            // Only the client carrying the cargo decides that a connected cargo crashed.
            if (!IsConnectedLocally())
            {
                return;
            }
            foreach (var contact in collision.contacts)
            {
                Debug.DrawRay(contact.point, contact.normal, Color.white);
            }

            Detach(false);
            GetDestroyed();
            CargoSystem.CargoWasDestroyed(this);
        }
        if (state == CargoState.CARGO_FALLING)
        {
            SwitchStateTo(CargoState.CARGO_DESTROYED);
            CargoSystem.CargoWasDestroyed(this);
        }
        // A deployed cargo survives only collisions with ground layers; anything else destroys it
        // as a hard hit.
        if (state == CargoState.CARGO_DEPLOYED && !Helper.GroundLayers.Contains(collision.gameObject.layer))
        {
            GetDestroyed(DESTROYED_HARD_HIT);
            CargoSystem.CargoWasDestroyed(this);
        }
    }

    /// <summary>
    /// Landing detection: only ground-layer triggers count, and not within 2 seconds of attaching.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (Time.time < noDeployingTimer)
        {
            return;
        }
        if (!Helper.GroundLayers.Contains(other.gameObject.layer))
        {
            return;
        }
        float velocity = 0f;
        if (state == CargoState.CARGO_CONNECTED && helicopter != null)
        {
            
            if (!IsConnectedLocally())
            {
                return;
            }

            float cargoVelocity = lastGlobalPull.magnitude;

            float verticalSpeed = 0f;
            float planeSpeed = 0f;
            HeliPosition lastPosition = helicopter.GetLastPosition();

            verticalSpeed = Mathf.Abs(lastPosition.verticalSpeed);
            planeSpeed = lastPosition.GetCombinedSpeed();

            // Self-deploy from the hook needs pull under 3 and both helicopter speeds under 12.
            if (cargoVelocity < cargoVelocitySafeLimit &&
                planeSpeed < helicopterVelocitySafeLimit &&
                verticalSpeed < helicopterVelocitySafeLimit)
            {
                Detach(false);
                SwitchStateTo(CargoState.CARGO_DEPLOYED);
                CargoSystem.CargoDeployedByItself(this);
            }
        }
        velocity = 0f;
        if (state == CargoState.CARGO_FALLING)
        {
            // kind of hack, which will prevent network cargoes to degenerate
            if (!localFalling)
            {
                return;
            }
            // Example: fallingSpeed -15 with residual 2 gives 17, below 18.6, so the cargo
            // deploys; at -20 it gives 20 and the cargo stays falling.
            velocity = Mathf.Max(Rigidbody.velocity.magnitude, Mathf.Abs(fallingSpeed) + residualFallingMovement.magnitude);
            Debug.LogFormat("Cargo falling {0} trigger on {1} of {2} ground = {3}, velocity = {4}, rigidbody velocity = {5}, fallingSpeed + residual = {6}", 
                GetName(),
                other.gameObject.name,
                other.gameObject.layer,
                Helper.GroundLayers.Contains(other.gameObject.layer),
                velocity,
                Rigidbody.velocity.magnitude,
                (Mathf.Abs(fallingSpeed) + residualFallingMovement.magnitude));

            if (velocity < fallingVelocitySafeLimit)
            {
                SwitchStateTo(CargoState.CARGO_DEPLOYED);
                CargoSystem.CargoDeployedByItself(this);    
            }
            
        }
    }

    /// <summary>
    /// Damage is looked up by the name of the object that hit the cargo.
    /// </summary>
    float GetDamage(string namefrom)
    {
        // solving problem with instance IDs
        return WeaponDamage.GetDamage(namefrom);
    }

    void OnParticleCollision(GameObject other)
    {
        float damage = GetDamage(other.name);
        // Zero damage is ignored.
        if (damage == 0)
        {
            return;
        }
        RecordDamage(damage);
    }

    public void MissileBlastDamage(ExplosionData data)
    {
        RecordDamage(data.Damage);
    }
    private void RecordDamage(float damage)
    {
        damageRecorded += damage;
        // The state check keeps a destroyed cargo from being destroyed and reported again.
        // Example: three hits of 8 reach 24 and destroy it on the third.
        if (damageRecorded >= maxHealth && state != CargoState.CARGO_DESTROYED)
        {

            GetDestroyed();
            CargoSystem.CargoWasDestroyed(this);
        }
    }

    void OnDrawGizmos ()
    {
        // Blue marks the rest anchor, yellow the swung anchor, green the desired position, and the
        // red line the accumulated pull.
        if (state == CargoState.CARGO_CONNECTED)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere (holder.TransformPoint (anchorPoint), 1f);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere (holder.TransformPoint (modifiedAnchorPoint), 1f);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere (desiredPosition, 2f);


            Gizmos.color = Color.green;
            Gizmos.DrawSphere (transform.position, 1f);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(holder.TransformPoint (anchorPoint), holder.TransformPoint(anchorPoint) + lastGlobalPull);
            Gizmos.color = Color.green;
            Gizmos.DrawLine (holder.TransformPoint (anchorPoint), holder.TransformPoint (anchorPoint) + lastGlobalInertia);
        }
    }
}
