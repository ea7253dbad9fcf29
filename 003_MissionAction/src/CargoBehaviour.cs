/*
 * Runs one cargo crate through deployed, connected, falling and destroyed states. State changes go
 * through SwitchStateTo, which updates the sky scanner and notifications, chooses between a
 * delayed destruction and an immediate erasure, and tells CargoContainer which visual to show.
 * While connected, a pendulum model places the crate under the helicopter's cargo hook each frame.
 * The carrying client drives it from the camera event and other clients from Update. While
 * falling, the crate is translated by hand until it touches ground or times out. Ground triggers,
 * collisions and accumulated damage decide whether a crate lands intact or is destroyed.
 */
using System;
using UnityEngine;

public class CargoBehaviour : MonoBehaviour
{
    public float lerpFactorMultiplier = 5f;
    public float ropeLength = 10f;
    public float ropeMaxLength = 15f;
    public float velocityDrag = 0.1f;
    /// <summary>
    /// Attaching succeeds only when the hook is strictly closer than this to
    /// GetIdealAttachingPosition; AttachementDistance3D exposes the value.
    /// </summary>
    private float minimumConnectionDistance = 5;
    private PhotonHelicopterBase helicopter;
    private Vector3 residualFallingMovement = Vector3.zero;
    /// <summary>
    /// Crates start out deployed, and later state changes go through SwitchStateTo.
    /// </summary>
    private CargoState state = CargoState.CARGO_DEPLOYED;
    public Transform holder;
    /// <summary>
    /// Resting offset of the crate in the hook's local space, set by AttachTo from
    /// CargoContainer.GetConnectionToBaseDifference.
    /// </summary>
    public Vector3 anchorPoint;
    private Vector3 modifiedAnchorPoint = Vector3.zero;
    private Vector3 desiredPosition = Vector3.zero;
    private Vector3 lastLocalAnchor = Vector3.zero;
    private Vector3 localAnchorInertia = Vector3.zero;
    /// <summary>
    /// Previous frame's gap between the rotated rest anchor and the straight-down point; only its
    /// per-frame change is fed into lastGlobalPull.
    /// </summary>
    private Vector3 lastGlobalAnchorDifference = Vector3.zero;
    /// <summary>
    /// Accumulated swing in world space; its magnitude is also the cargo speed tested in
    /// OnTriggerEnter and the red gizmo line.
    /// </summary>
    private Vector3 lastGlobalPull = Vector3.zero;
    private Vector3 lastGlobalInertia = Vector3.zero;
    private Vector3 lastLocalPull = Vector3.zero;
    private float localPullChangeSpeed = 6f;
    private float changeLimit = 1f;
    private float inertiaDecreaseSpeed = 3f;
    private float inertiaFrequency = Mathf.PI / 3;
    private float minimumAmplitudeX = 0.6f;
    private float maximumAmplitudeX = 4f;
    /// <summary>
    /// Angular frequency of the sideways swing, a period of 2π / (5π/18) = 7.2 s; the Z swing at
    /// π/6 has a 12 s period.
    /// </summary>
    private float harmonicFrequencyX = 5 * Mathf.PI / 18;
    private float minimumAmplitudeZ = 0.9f;
    private float maximumAmplitudeZ = 2f;
    private float harmonicFrequencyZ = Mathf.PI / 6;
    private float amplitudeChangeSpeed = 2f;
    /// <summary>
    /// Seconds of hand-driven falling before the crate is erased.
    /// </summary>
    private float timeFallingLimit = 30f;
    private float fallingAcceleration = 7f;
    private float fallingResidualDrag = 15f;
    private float fallingRotateUpSpeed = 50f;
    /// <summary>
    /// A ground trigger counts as a safe landing only below these speeds; see OnTriggerEnter.
    /// </summary>
    private float fallingVelocitySafeLimit = 18.6f;
    private float cargoVelocitySafeLimit = 3f;
    private float helicopterVelocitySafeLimit = 12f;
    private float maxHealth = 20f;
    public int cargoTeam;
    public int cargoId;
    public int cargoType;
    public int cargoSupplier;
    public const int DESTROYED_NO_EFFECT = 0;
    public const int DESTROYED_EXPLOSION = 1;
    public const int DESTROYED_HARD_HIT = 2;
    public const int DESTROYED_WATER_HIT = 3;
    private float lastSupplierChange;
    /// <summary>
    /// Seconds a supplier keeps credit before another carrier can take it over in
    /// LastCarrierChanged.
    /// </summary>
    private const float MIN_SUPPLIER_CHANGE_COOLDOWN = 480f;
    /// <summary>
    /// Set only by Detach; falls started through GetFalling leave it false, and OnTriggerEnter then
    /// ignores ground triggers for the falling crate.
    /// </summary>
    private bool localFalling;
    private CargoContainer _container;
    private Rigidbody _rigidbody;
    private bool attachedToCamera;
    private Vector3 previousHolderPosition;
    private Vector3 ourVelocity;
    /// <summary>
    /// Time after which MoveConnected takes the body out of kinematic mode.
    /// </summary>
    private float kinematicTimer;
    private float inertiaStart;
    private float inertiaStartTime;
    private float lastAmplitudeX;
    private float lastAmplitudeZ;
    /// <summary>
    /// Start of the pendulum phase; AttachTo resets it so the sine sway begins at zero.
    /// </summary>
    private float previousStartTime;
    private bool startPendulum;
    private float timeFalling;
    private float fallingSpeed;
    /// <summary>
    /// OnTriggerEnter ignores ground contacts until this time, 2 s after attaching.
    /// </summary>
    private float noDeployingTimer;
    /// <summary>
    /// Sum of all damage received, compared against maxHealth in RecordDamage.
    /// </summary>
    private float damageRecorded;
    
    public CargoState GetState()
    {
        return state;
    }
    public Boolean IsConnectedLocally()
    {
        // Compares the carrier's actor id with this client's; an unattached crate reports -1 from
        // GetConnectedActorId.
        return GetConnectedActorId() == Battlefield.ActorId();
    }
    public Vector2 GetXZ()
    {
        return this.transform.position.GetXZ();
    }
    public string GetName()
    {
        // The instance id keeps log names distinct between crates.
        return "cargo " + this.gameObject.GetInstanceID();
    }
    public string GetDescription()
    {
        return Localization.Get("Cargo.Type." + cargoType);
    }
    public int GetConnectedActorId()
    {
        if (helicopter != null)
            return helicopter.GetActorId();
        else
            return -1;
    }
    /// <summary>
    /// Lazily cached lookups; once the Rigidbody is destroyed the getter yields null again, which
    /// MoveWaiting checks.
    /// </summary>
    private CargoContainer Container
    {
        get
        {
            if (_container == null)
                _container = GetComponent<CargoContainer>();
            return _container;
        }
        set { _container = value; }
    }
    private Rigidbody Rigidbody
    {
        get
        {
            if (_rigidbody == null)
                _rigidbody = GetComponent<Rigidbody>();
            return _rigidbody;
        }
        set { _rigidbody = value; }
    }

    private void OnDestroy()
    {
        // BeforeCameraMoves is reached through the type, so the handler has to be removed or it
        // would keep being invoked for a destroyed crate.
        DetachFromCamera();
    }

    void SwitchStateTo(CargoState sta)
    {

        // Checked against the old state, so entering falling from falling clears the local-fall
        // flag.
        if (state == CargoState.CARGO_FALLING)
        {
            localFalling = false;
        }
        state = sta;

        if (state == CargoState.CARGO_DEPLOYED)
        {
            // Only the own team's scanner shows deployed cargo; every other state removes it from
            // the scanner and raises the undeployed event.
            if (PlayerData.CurrentTeam == cargoTeam)
            {
                Singleton<MatchLogic>.Instance.SkyScanner.CargoChanged(this.transform, cargoTeam);
                BattlefieldNotificationCenter.Instance.CargoWasDeployed.Invoke(this);
            }
        }
        else
        {
            Singleton<MatchLogic>.Instance.SkyScanner.Remove(this.transform);
            BattlefieldNotificationCenter.Instance.CargoWasUndeployed.Invoke(this);
        }

        if (state == CargoState.CARGO_DESTROYED)
        {
            // A crate destroyed away from helipads, within the kill bounds and outside its team's
            // base immunity keeps its wreck for 10 s; otherwise it is erased at once.
            if (IsCargoInSuitablePosition() && !BaseHelipad.IsInsideBaseImmunity(cargoTeam, transform.position))
            {
                DoDestructionProcedure();
            }
            else
            {
                DoErasureProcedure();
            }

        }
        // Still runs after an erasure, because Unity's Destroy only takes effect at the end of the
        // frame.
        Container.SwitchState(state);
        // A crate deployed next to a helipad or outside the kill bounds is erased after its visual
        // is switched.
        if (state == CargoState.CARGO_DEPLOYED && !IsCargoInSuitablePosition())
        {
            DoErasureProcedure();
        }
    }
    void DoErasureProcedure()
    {
        CargoSystem.CargoWasErased(this);
        Destroy(this.gameObject);
    }
    void DoDestructionProcedure()
    {
        // Removing the body and the solid colliders leaves an inert wreck; trigger colliders stay.
        Destroy(Rigidbody);
        foreach (Transform obj in Container.colliderRoot.transform)
        {
            Collider col = obj.GetComponent<Collider>();
            if (!col.isTrigger)
            {
                Destroy(col);
            }
        }
        Destroy(this.gameObject, 10f);
    }
    /// <summary>
    /// Unsuitable means close to any helipad or outside the map's kill bounds.
    /// </summary>
    public bool IsCargoInSuitablePosition()
    {

        if (BaseHelipad.IsCloseToAnyHelipad(this.transform.position))
        {
            return false;
        }
        if (MapBound.IsOutsideKillBounds(this.transform.position))
        {
            return false;
        }
        return true;
    }
    public bool IsAttachingPossible(PhotonHelicopterBase plh)
    {
        Transform connection = plh.GetLandingCenter().CargoConnection;
        // too low, can't connect
        if (connection.position.y < Container.connectionPoint.position.y)
        {
            return false;
        }
        var distance = Vector3.Distance(GetIdealAttachingPosition(), connection.position);
        // Strict comparison: with the limit of 5, a distance of 4.9 attaches and 5.0 does not.
        var result = distance < minimumConnectionDistance;
        Debug.LogFormat("Checking if connection is possible {0} ? {1} = {2}", distance, minimumConnectionDistance, result);
        return result;
    }
    public float GetAttachingDistance(PhotonHelicopterBase helo)
    {
        Transform connection = helo.GetLandingCenter().CargoConnection;
        return Vector3.Distance(GetIdealAttachingPosition(), connection.position);
    }
    public float AttachementDistance3D()
    {
        return minimumConnectionDistance;
    }
    public Vector3 GetIdealAttachingPosition()
    {
        // Target point for the hook, 2.5 units above the crate's connection point.
        return Container.connectionPoint.position + Vector3.up * 2.5f;
    }
    public Boolean IsAttachedTo(PhotonLocalHelicopter plh)
    {
        return helicopter == plh;
    }
    public Boolean IsAttachedTo(PhotonRemoteHelicopter prh)
    {
        return helicopter == prh;
    }
    public void AttachTo(PhotonHelicopterBase heli)
    {
        helicopter = heli;
        helicopter.ModelBehaviour.CargoAttached();
        holder = helicopter.GetLandingCenter().CargoConnection;
        previousHolderPosition = holder.position;
        // MoveConnected turns kinematic mode off once kinematicTimer passes 2 s later;
        // noDeployingTimer blocks ground-trigger deployment for the same span.
        Rigidbody.isKinematic = true;
        kinematicTimer = Time.time + 2f;
        noDeployingTimer = Time.time + 2f;
        Rigidbody.velocity = Vector3.zero;
        // Full rope length is the crate root's offset in the connection point's local space, and
        // the slack minimum is 1.5 shorter, e.g. 8 gives a range of 6.5 to 8.
        ropeMaxLength = Container.GetConnectionToBaseDifference().magnitude;
        ropeLength = ropeMaxLength - 1.5f;

        anchorPoint = Container.GetConnectionToBaseDifference();
        Debug.LogFormat("Relative anchor point = {0}, ropeMaxLength = {1}, ropeLength = {2}", anchorPoint, ropeMaxLength, ropeLength);

        // Switching here removes the crate from the scanner and fires the undeployed event.
        SwitchStateTo(CargoState.CARGO_CONNECTED);
        previousStartTime = Time.time;
        // Only the carrying client moves the crate from the camera event; the others move it in
        // Update.
        if (IsConnectedLocally())
        {
            AttachToCamera();
        }
        LastCarrierChanged(helicopter.GetActorId());
    }

    private void LastCarrierChanged(int newCarrier)
    {
        // The first carrier always gets supplier credit, later ones only after 480 s: set at
        // t=100, a new carrier at t=500 is ignored but one at t=600 takes over.
        if (cargoSupplier == 0)
        {
            cargoSupplier = newCarrier;
            this.lastSupplierChange = Time.time;
        }
        else if (lastSupplierChange + MIN_SUPPLIER_CHANGE_COOLDOWN < Time.time)
        {
            cargoSupplier = newCarrier;
            this.lastSupplierChange = Time.time;
        }

    }
    public void ChangeSupplierFromNetwork(int toSupplier)
    {
        this.cargoSupplier = toSupplier;
    }
    public void Detach(bool changeState = true)
    {
        // StartFalling releases the helicopter first; with changeState false the state is left for
        // the caller to choose.
        StartFalling();
        localFalling = true;
        if (changeState)
        {
            SwitchStateTo(CargoState.CARGO_FALLING);
        }
        DetachFromCamera();
    }
    void StartFalling()
    {
        Rigidbody.isKinematic = false;
        fallingSpeed = -10f;
        timeFalling = 0f;
        if (helicopter != null)
        {
            // The helicopter's forward movement becomes horizontal drift, which MoveFalling then
            // decays.
            residualFallingMovement = helicopter.GetLastPosition().forwardMovement;
            helicopter.CargoWasDetached();
            helicopter = null;
        }

        holder = null;
    }

    void AttachToCamera()
    {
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
    public void GetDeployedTo(Vector3 position)
    {
        if (helicopter != null)
        {
            helicopter.CargoWasDetached();
            helicopter = null;
            holder = null;
        }
        DetachFromCamera();
        // Offsets of up to 2 units are kept, and only larger gaps snap the crate to the given
        // position.
        if (Vector3.Distance(transform.position, position) > 2)
        {
            transform.position = position;
        }
        SwitchStateTo(CargoState.CARGO_DEPLOYED);
    }
    public void GetConnectedTo(PhotonHelicopterBase helo)
    {
        // Reattaching to the current helicopter does nothing, while a different one first releases
        // the old carrier.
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
    public void GetFalling()
    {
        StartFalling();
        SwitchStateTo(CargoState.CARGO_FALLING);
    }
    public void GetDestroyed(int destructionType = DESTROYED_NO_EFFECT)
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

    void CameraGoingToMove()
    {
        switch (state)
        {
            case CargoState.CARGO_CONNECTED:
                // Complements the check in Update, so on every client the pendulum step runs from
                // exactly one of the two.
                if (attachedToCamera)
                {
                    MoveConnected();
                }
                break;
            case CargoState.CARGO_FALLING:
                break;
            default:
                break;
        }
    }

    void Update()
    {
        switch (state)
        {
            case CargoState.CARGO_CONNECTED:
                if (!attachedToCamera)
                {
                    MoveConnected();
                }
                break;
            case CargoState.CARGO_FALLING:
                MoveFalling();
                break;
            case CargoState.CARGO_DEPLOYED:
            default:
                break;
        }
    }
    void FixedUpdate()
    {
        switch (state)
        {
            // Connected and falling crates are positioned by hand, so only the other states get
            // the extra downward force.
            case CargoState.CARGO_CONNECTED:
                break;
            case CargoState.CARGO_FALLING:
                break;
            case CargoState.CARGO_DEPLOYED:
            default:
                MoveWaiting();
                break;
        }
    }
    void MoveConnected()
    {
        // Losing the helicopter while connected turns into a fall.
        if (helicopter == null)
        {
            GetFalling();
            return;
        }
        desiredPosition = GetNewDesiredPosition(helicopter.GetLastPosition().forwardMovement);
        transform.position = desiredPosition;
        // The crate faces the hook with roll zeroed.
        Quaternion lookRot = Quaternion.LookRotation(holder.position - transform.position);
        Quaternion onlyY = Quaternion.Euler(lookRot.eulerAngles.x, lookRot.eulerAngles.y, 0);
        transform.rotation = onlyY;

        if(kinematicTimer < Time.time)
        {
            Rigidbody.isKinematic = false;
        }

    }
    Vector3 GetNewDesiredPosition(Vector3 forwardMovement)
    {
        // World point straight below the hook at full rope length.
        var originalPosition = (holder.position + Vector3.down * ropeMaxLength);
        // Where the rest offset lands after the hook rotates; the gap to the straight-down point
        // is the tilt from the helicopter's attitude.
        var newHolderPoint = holder.TransformPoint(anchorPoint);
        var forceVectorDifference = newHolderPoint - originalPosition;


        // Only the change in that gap, times 1.3, is added to the accumulated pull, so a steady
        // tilt contributes nothing after the frame it appears.
        var forceVectorDifferenceMinusLastDifference = forceVectorDifference - lastGlobalAnchorDifference;
        lastGlobalAnchorDifference = forceVectorDifference;

        Vector3 globalPull = Vector3.zero;

        float lastSpeed = lastGlobalPull.magnitude;

        lastGlobalPull = lastGlobalPull + 1.3f * forceVectorDifferenceMinusLastDifference;

        globalPull = holder.InverseTransformVector(lastGlobalPull);

        // Both factors lie in 0..1, e.g. a pull of 5 gives 1 - 5/20 = 0.75 and a forward movement
        // of 30 gives 30/60 = 0.5.
        float speedModifier = 1f - Mathf.Min(20f, lastGlobalPull.magnitude) / 20f;

        float helicopterSpeed = Mathf.Min(60f, forwardMovement.magnitude) / 60f;


        // With those numbers the X target is 0.6 + 3.4 × 0.75 × 0.5 = 1.875 and the Z target is
        // 0.9 + 1.1 × 0.375 = 1.3125; a pull of 20 or more, or a hovering helicopter, keeps the
        // swing at its minimum.
        float currentMinAmplitudeX = minimumAmplitudeX + (maximumAmplitudeX - minimumAmplitudeX) * speedModifier * helicopterSpeed;
        float currentMinAmplitudeZ = minimumAmplitudeZ + (maximumAmplitudeZ - minimumAmplitudeZ) * speedModifier * helicopterSpeed;

        // Amplitudes move toward the target at 2 units per second instead of jumping.
        lastAmplitudeX = Mathf.MoveTowards(lastAmplitudeX, currentMinAmplitudeX, amplitudeChangeSpeed * Time.deltaTime);
        lastAmplitudeZ = Mathf.MoveTowards(lastAmplitudeZ, currentMinAmplitudeZ, amplitudeChangeSpeed * Time.deltaTime);

        float time = Time.time - previousStartTime;
        float newPositionX = lastAmplitudeX * Mathf.Sin(harmonicFrequencyX * time);
        float newPositionZ = lastAmplitudeZ * Mathf.Sin(harmonicFrequencyZ * time);
        Vector3 harmonic = new Vector3(newPositionX, 0, newPositionZ);



        // The rest point is built in the hook's local space, so the local pull and sway can be
        // added to it.
        var downInAnchorSpace = holder.InverseTransformVector(Vector3.down);
        Vector3 converted = downInAnchorSpace * ropeMaxLength;
        modifiedAnchorPoint = converted + globalPull + harmonic;
        var magn = modifiedAnchorPoint.magnitude;
        // Keeps the rope between slack and full length: with 8.5 and 10, a magnitude of 12 becomes
        // 10 and a magnitude of 7 is scaled up to 8.5.
        if (magn > ropeMaxLength)
        {
            modifiedAnchorPoint = Vector3.ClampMagnitude(modifiedAnchorPoint, ropeMaxLength);
        }
        else if (magn < ropeLength)
        {
            modifiedAnchorPoint = modifiedAnchorPoint.normalized * ropeLength;
        }

        return holder.TransformPoint(modifiedAnchorPoint);
    }
    void MoveFalling()
    {
        // Fall speed starts at -10 and grows by 7 per second until it passes -20, about 1.4 s
        // later.
        if (fallingSpeed > -20)
        {
            fallingSpeed = fallingSpeed - fallingAcceleration * Time.deltaTime;
        }
        Quaternion rotateUp = Quaternion.LookRotation(Vector3.up);
        // Turns the crate toward looking up at 50 degrees per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, rotateUp, fallingRotateUpSpeed * Time.deltaTime);

        transform.Translate((Vector3.up * fallingSpeed + residualFallingMovement) * Time.deltaTime, Space.World);
        // Drift shrinks by 15 units per second and never goes below zero, so a drift of 30 is gone
        // after 2 s.
        residualFallingMovement = Vector3.ClampMagnitude(residualFallingMovement, Mathf.Max(0, residualFallingMovement.magnitude - fallingResidualDrag * Time.deltaTime));
        timeFalling = timeFalling + Time.deltaTime;
        // A crate still falling after 30 s is erased without a destruction effect.
        if (timeFalling > timeFallingLimit)
        {
            DoErasureProcedure();
        }

    }
    void MoveWaiting()
    {
        // Adds a constant downward force of 3 on top of gravity every physics step.
        if (Rigidbody != null)
            Rigidbody.AddForce(-Vector3.up * 3f, ForceMode.Force);
    }

    void OnCollisionEnter(Collision collision)
    {

        if (state == CargoState.CARGO_CONNECTED)
        {
            // Only the carrier's client decides collisions of connected cargo.
            if (!IsConnectedLocally()) return;

            foreach (ContactPoint contact in collision.contacts)
            {
                Debug.DrawRay(contact.point, contact.normal, Color.white);
            }
            // Detach(false) leaves the state connected until GetDestroyed moves it to destroyed,
            // so the later checks no longer match.
            Detach(false);
            GetDestroyed(DESTROYED_NO_EFFECT);
            CargoSystem.CargoWasDestroyed(this);
        }
        if (state == CargoState.CARGO_FALLING)
        {
            // Any collision destroys a falling crate; safe landings are handled only in
            // OnTriggerEnter.
            SwitchStateTo(CargoState.CARGO_DESTROYED);
            CargoSystem.CargoWasDestroyed(this);
        }
        if (state == CargoState.CARGO_DEPLOYED)
        {
            // Deployed crates ignore ground contact, and any other layer counts as a hard hit.
            if (Helper.GroundLayers.Contains(collision.gameObject.layer))
            {
                return;
            }
            GetDestroyed(DESTROYED_HARD_HIT);
            CargoSystem.CargoWasDestroyed(this);
        }
    }

    void OnTriggerEnter(Collider other)
    {

        if (Time.time < noDeployingTimer) return;

        if (!Helper.GroundLayers.Contains(other.gameObject.layer))
        {
            return;
        }
        var combinedVelocity = 0f;

        if (state == CargoState.CARGO_CONNECTED && helicopter != null)
        {
            if (!IsConnectedLocally()) return;

            float cargoVelocity = lastGlobalPull.magnitude;
            float helicopterVerticalSpeed = 0f;
            float helicopterCombinedSpeed = 0f;
            Helicopters.HeliPosition lastHeliPosition = helicopter.GetLastPosition();
            helicopterVerticalSpeed = Mathf.Abs(lastHeliPosition.verticalSpeed);
            helicopterCombinedSpeed = lastHeliPosition.GetCombinedSpeed();
            // The hanging crate is set down intact only if its pull is under 3 and both helicopter
            // speeds are under 12.
            if (cargoVelocity < cargoVelocitySafeLimit
                && helicopterCombinedSpeed < helicopterVelocitySafeLimit
                && helicopterVerticalSpeed < helicopterVelocitySafeLimit)
            {

                Detach(false);
                // Cleared here because switching away from connected does not clear it.
                localFalling = false;
                SwitchStateTo(CargoState.CARGO_DEPLOYED);
                CargoSystem.CargoDeployedByItself(this);
            }
        }

        // A crate just deployed above is no longer falling, so this branch is skipped for it.
        if (state == CargoState.CARGO_FALLING)
        {
            if (!localFalling)
            {
                return;
            }
            // Takes the larger of the physical and hand-driven speeds: fallingSpeed -12 with drift
            // 5 gives 17, under 18.6, so it lands, while at -20 it stays falling.
            combinedVelocity = Mathf.Max(Rigidbody.velocity.magnitude, Mathf.Abs(fallingSpeed) + residualFallingMovement.magnitude);
            Debug.LogFormat("Cargo falling {0} trigger on {1} of {2} ground = {3}, velocity = {4}, rigidbody velocity = {5}, fallingSpeed + residual = {6}", GetName(), other.gameObject.name, other.gameObject.layer, Helper.GroundLayers.Contains(other.gameObject.layer), combinedVelocity, Rigidbody.velocity.magnitude, Mathf.Abs(fallingSpeed) + residualFallingMovement.magnitude);

            if (combinedVelocity < fallingVelocitySafeLimit)
            {
                SwitchStateTo(CargoState.CARGO_DEPLOYED);
                CargoSystem.CargoDeployedByItself(this);
            }
        }
    }

    float GetDamage(String namefrom)
    {
        return WeaponDamage.GetDamage(namefrom);


    }

    void OnParticleCollision(GameObject other)
    {
        float damage = GetDamage(other.name);
        // Zero means the particle source deals no damage.
        if (damage == 0) return;
        RecordDamage(damage);

    }
    public void MissileBlastDamage(ExplosionData data)
    {
        float damage = data.Damage;
        RecordDamage(damage);
    }

    void RecordDamage(float dam)
    {
        // Damage accumulates across hits: with 20 health, three hits of 8 destroy the crate on the
        // third, and damage after that is ignored.
        damageRecorded += dam;
        if (damageRecorded >= maxHealth)
        {
            if (state != CargoState.CARGO_DESTROYED)
            {
                GetDestroyed(DESTROYED_NO_EFFECT);
                CargoSystem.CargoWasDestroyed(this);
            }
        }
    }

    void OnDrawGizmos()
    {
        // Editor gizmos: blue for the rest anchor, yellow for the clamped anchor, green for the
        // target and red for the accumulated pull.
        if (state == CargoState.CARGO_CONNECTED)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(holder.TransformPoint(anchorPoint), 1f);

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(holder.TransformPoint(modifiedAnchorPoint), 1f);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(desiredPosition, 2f);

            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position, 1f);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(holder.TransformPoint(anchorPoint), holder.TransformPoint(anchorPoint) + lastGlobalPull);
            Gizmos.color = Color.green;
            Gizmos.DrawLine(holder.TransformPoint(anchorPoint), holder.TransformPoint(anchorPoint) + lastGlobalInertia);
        }
    }
    /// <summary>
    /// CARGO_UNKNOWN is never assigned here, and CargoContainer logs an error if it receives it.
    /// </summary>
    public enum CargoState
    {
        CARGO_UNKNOWN,
        CARGO_DEPLOYED,
        CARGO_CONNECTED,
        CARGO_FALLING,
        CARGO_DESTROYED
    }
}
