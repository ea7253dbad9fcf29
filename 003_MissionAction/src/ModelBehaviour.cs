using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModelBehaviour : HelicopterMath
{
    public static Action<Helicopters.HeliData, FlightPerformance> OnDebugDataUpdate = (a, b) => { };
    private static float alwaysSeen = 220;
    private static float metersPerHeight = 6;
    private static float additionalMetersPerHeightIfStatic = 14;
    private static float maximumDistance = 1200;

    public static ModelBehaviour Local;
    private Transform body;
    private Rigidbody _rigidbody;
    public NewFlightPerf perf;
    private Dictionary<int, ArmamentController> guns = new Dictionary<int, ArmamentController>();
    private bool remote;
    private int team;
    private Helicopters.HeliData helicopter;
    private float helicopterHeight;
    private float combinedMessageDelayInMS;
    private Helicopters.HeliControl processedControl;
    private Vector3 interpolatedServerPosition;
    private Vector3 lastServerPosition;
    private float lastServerPositionTime;
    private Vector3 positionDelta = Vector3.zero;
    private Vector3 compensatedDelta = Vector3.zero;
    public bool blue;
    private List<Helicopters.MakeShot> shots = new List<Helicopters.MakeShot>();
    private float expectedPositionFrequency = 0.1f;

    private List<Transform> together = new List<Transform>();

    private Transform battleBottle;
    private CameraController newcamera;

    private float forwardLandingForced = 35;
    private float forwardLandingFree = 20;
    private float strafeLandingMax = 14;
    private float forwardSlideCoef = 25f;
    private float strafeSlideCoef = 25f;
    private float yawSlideCoeff = 0.25f;
    private float relandingTimeout = 0f;
    private float landingBar = 0;
    private float startTakeoffTime = 1;
    private bool dead;
    private float StaticFor;
    private float smoothingPeriod = 1f;
    private float StaticForMax = 7f;
    
    private DoorGunnerController doorGunners;

    private Rigidbody rigidbody
    {
        get
        {
            if (_rigidbody == null)
            {
                _rigidbody = GetComponent<Rigidbody>();
            }
            return _rigidbody;
        }

        set { _rigidbody = value; }
    }

    void Start()
    {
        body = transform.Find("Body");
        rigidbody = GetComponent<Rigidbody>();
        BroadcastMessage("ModelBehaviourStartedWithOwner", this.gameObject, SendMessageOptions.DontRequireReceiver);
        BroadcastMessage("ModelBehaviourStarted", SendMessageOptions.DontRequireReceiver);
        if (remote)
        {
            BroadcastMessage("ModelBehaviourIsRemote", SendMessageOptions.DontRequireReceiver);
        }
        if (!remote)
        {
            Local = this;
        }
        StartCoroutine(RadioAltimeterCoroutine(1f / 15f));
    }

    public void PrepareServer() 
    {
        PrepareInitialHeliData();
    }

    private void PrepareInitialHeliData()
    {
        helicopter = new Helicopters.HeliData();
        helicopter.control = new Helicopters.HeliControl();
        helicopter.position = new Helicopters.HeliPosition();
        helicopter.position.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
    }

    public void PrepareClient (Helicopters.HeliData heliInitial) 
    {
        helicopter = heliInitial;
        transform.position = new Vector3(helicopter.position.position.x, helicopter.position.position.y, helicopter.position.position.z);
    }

    public void PreparePhoton(Vector3 position, float yDirection, NewFlightPerf perfor, int tm, float heliheight ) 
    {
        helicopter = new Helicopters.HeliData();
        perf = perfor;
        helicopter.control = new Helicopters.HeliControl();
        helicopter.position = new Helicopters.HeliPosition();
        helicopter.position.position = position;
        helicopter.position.direction.y = yDirection;
        team = tm;
        helicopterHeight = heliheight;
    }

    public void ReceiveLandingCoeffs(float fsc, float ssc, float ysc, float flfc, float flf, float strm)
    {
        forwardSlideCoef = fsc;
        strafeSlideCoef = ssc;
        yawSlideCoeff = ysc;
        forwardLandingForced = flfc;
        forwardLandingFree = flf;
        strafeLandingMax = strm;
    }

    public void PrepareRemote() 
    {
        remote = true;
    }

    public bool IsRemote() 
    {
        return remote;
    }

    public NewFlightPerf GetFlightPerformance()
    {
        return perf;
    }

    public Helicopters.HeliData GetHeliData() 
    {
        return helicopter;
    }

    public Helicopters.HeliControl GetLastControl()
    {
        if (processedControl == null) 
        {
            return helicopter.control;
        }
        return processedControl;
    }

    public Helicopters.HeliPosition GetLastPosition()
    {
        return helicopter.position;
    }

    public int GetTeam()
    {
        return team;
    }

    public void ReceiveControl(Helicopters.HeliControl control, float addTime = 0)
    {
        helicopter.control = control;
        combinedMessageDelayInMS = addTime;

    }

    public void ReceiveServerPosition(Helicopters.HeliPosition position)
    {
        if(position.position == lastServerPosition)
        {
            ApplyServerFlags(position);
            return;
        }
        if(battleBottle != null)
        {
            battleBottle.position = position.position;
            battleBottle.eulerAngles = position.direction;
        }

        if(lastServerPositionTime != 0 )
        {
            float timeBetweenPreviousAndCurrentMessages = Time.time - lastServerPositionTime;

            Vector3 estimatedMovementPerSecond;

            if (timeBetweenPreviousAndCurrentMessages > 0.5f)
            {
                estimatedMovementPerSecond =
                    (position.position - helicopter.position.position) / 0.5f;
            }
            else
            {
                estimatedMovementPerSecond =
                    (position.position - lastServerPosition) / timeBetweenPreviousAndCurrentMessages;
            }
            Vector3 compensatedPosition = position.position + estimatedMovementPerSecond * (combinedMessageDelayInMS / 1000);
            if (!float.IsNaN(compensatedPosition.x) && !float.IsInfinity(compensatedPosition.x))
            {
                var col = blue ? Color.yellow : Color.green;
                Debug.DrawLine(compensatedPosition + Vector3.right * 1, interpolatedServerPosition + Vector3.right*1, col, 5);
                Debug.DrawLine(compensatedPosition + Vector3.right * 2, helicopter.position.position + Vector3.right * 2, Color.blue, 5);
                DebugExtension.DebugWireSphere(compensatedPosition + Vector3.right * 2, Color.blue, 1, 5);
                blue = !blue;
                interpolatedServerPosition = compensatedPosition;

                positionDelta = interpolatedServerPosition - helicopter.position.position;
                compensatedDelta = Vector3.zero;
            }
        }

        lastServerPositionTime = Time.time;
        lastServerPosition = position.position;

        ApplyServerFlags(position);
    }

    private void ApplyServerFlags(Helicopters.HeliPosition position)
    {
        if (helicopter.position.landing != position.landing) 
        {
            if (position.landing) 
            {
                LandingStarted();
            } else 
            {
                TakingOff();
            }
        }

		if (helicopter.position.carryingCargo != position.carryingCargo) 
        {
			if (position.carryingCargo) 
            {
				CargoAttached();
			} else 
            {
				CargoDetached();
			}		
		}
    }

    public void ReceiveShots(Helicopters.MakeShot shot) 
    {
        shots.Add(shot);
    }

    public void ReceiveBattleBottle(Transform bb)
    {
        battleBottle = bb;
    }

    public void ClearBattleBottle()
    {
        Destroy(battleBottle.gameObject);
        battleBottle = null;
    }

    public void MoveTogether(Transform tr) 
    {
        together.Add(tr);
    }

    public void DontMoveTogether(Transform tr)
    {
        together.Remove(tr);
    }

    public void EnableCamera(CameraController cc) 
    {
        newcamera = cc;
    }

    public void DisableCamera()
    {
        newcamera = null;
    }

    public bool InLandingCondition() 
    {
        float forwardSpeed = Mathf.Abs(helicopter.position.forwardMovement.magnitude);
        float strafeSpeed = Mathf.Abs(helicopter.position.strafeSpeed);
        float verticalSpeed = helicopter.position.verticalSpeed;

        if (strafeSpeed < strafeLandingMax)
        {
            if (forwardSpeed < forwardLandingForced)
            {
                if (helicopter.control.down || helicopter.control.collective < -0.3f)
                {
                    return true;
                }
                else if (verticalSpeed < 0 && forwardSpeed < forwardLandingFree)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void LandingStarted() 
    {

        if (Time.time > relandingTimeout && !helicopter.position.landing) 
        {
            helicopter.position.landing = true;

            float forwardSpeed = helicopter.position.GetForwardSpeed();
			float strafeSpeed = helicopter.position.strafeSpeed;
            float yawSpeed = helicopter.position.yawSpeed * Mathf.Sign(Mathf.DeltaAngle(helicopter.position.direction.y, helicopter.control.desiredY));

            helicopter.position.NilMovement();

            rigidbody.useGravity = true;
            rigidbody.constraints = RigidbodyConstraints.None;
            rigidbody.AddForce(-transform.up * 20);

            rigidbody.AddForce(transform.forward * forwardSpeed * forwardSlideCoef);
            rigidbody.AddForce(transform.right * strafeSpeed * strafeSlideCoef);
            if (yawSpeed != 0) 
            {
                StartCoroutine(LandingTorque(yawSpeed * yawSlideCoeff, 1f));
            }
        }
    }

    IEnumerator LandingTorque(float speed, float time) 
    {
        float tillTime = Time.time + time;
        while (Time.time < tillTime) 
        {
            float torqueSpeed = speed * (tillTime - Time.time) / time;
            rigidbody.AddTorque(transform.up * torqueSpeed);
            yield return new WaitForFixedUpdate();
        }
    }

    public void TakingOff() 
    {
        helicopter.position.landing = false;
        relandingTimeout = Time.time + 1;

        rigidbody.useGravity = false;
        rigidbody.velocity = Vector3.zero;
        rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;

        SendMessage("TakeoffStarted", 1f, SendMessageOptions.DontRequireReceiver);
    }

    void CheckTakeoff(float timepart) 
    {
        if (helicopter.control.up || helicopter.control.collective > 0.3f)
        {
            landingBar += timepart;
        }
        else 
        {
            landingBar = 0;
        }

        if (landingBar > startTakeoffTime) 
        {
            TakingOff();
        }
    }
    public void CargoAttached()
    {
        helicopter.position.carryingCargo = true;        
    }
    public void CargoDetached()
    {
        helicopter.position.carryingCargo = false;
    }
    public void Dead() 
    {
        if (!dead)
        {
            dead = true;
        }
    }

    private Vector3 GetPositionSmoothing(float timepart)
    {
        if (positionDelta == Vector3.zero)
        {
            return Vector3.zero;
        }

        if (Vector3.Distance(compensatedDelta, positionDelta) > 0.1f)
        {
            var prev = compensatedDelta;
            compensatedDelta = Vector3.MoveTowards(compensatedDelta, positionDelta,
                timepart * positionDelta.magnitude / smoothingPeriod);
            var now = compensatedDelta;

            var result = (now - prev); 
            return result;
        }
        else
            return Vector3.zero;
    }

    void FixedUpdate()
    {
        if (!dead)
        {
            if (helicopter.position.landing)
            {
                rigidbody.AddForce(-transform.up * 5 + -Vector3.up * 15);
                CheckTakeoff(Time.fixedDeltaTime);

                Vector3 smoothedPosition = GetPositionSmoothing(Time.fixedDeltaTime);
                if(smoothedPosition != Vector3.zero)
                {
                    rigidbody.MovePosition(rigidbody.position + smoothedPosition);
                }
            }
            else 
            {
                rigidbody.rotation = Quaternion.RotateTowards(rigidbody.rotation, Quaternion.identity, 0.5f * Time.fixedDeltaTime);
            }
        }
    }
    void Update()
    {
        float timepart = Time.deltaTime + Time.deltaTime * (combinedMessageDelayInMS / 1000);
        if(timepart < 0)
        {
            timepart = 0;
        }

		if (!dead) {
            if (!helicopter.position.landing) 
            {
                helicopter.position.ReEvaluate (perf, helicopter.control, timepart, IsRemote ());
                processedControl = helicopter.control;
                RotateHelicopter (timepart);
                MoveHelicopter (timepart);
                Vector3 smoothedPosition = GetPositionSmoothing (timepart);
                if (smoothedPosition != Vector3.zero) {
                    transform.position += smoothedPosition;
                }
            }
		}
		helicopter.position.position = new Vector3(base.transform.position.x, base.transform.position.y, base.transform.position.z);
		helicopter.position.direction = new Vector3(body.localEulerAngles.x, base.transform.eulerAngles.y, body.localEulerAngles.z);
        if (helicopter.control.shots != null) 
        {
            for (int i = 0, j = helicopter.control.shots.Length; i < j; i++)
            {
                int s = helicopter.control.shots[i];
                Shoot(s);
            }
        }
        TargetWeapons();
        if (newcamera != null)
        {
            newcamera.CameraUpdate(this, helicopter);
        }
        if (together.Count > 0) 
        {
            for (int i = 0, j = together.Count; i < j; i++)
            {
                together[i].position = transform.position;
            }
        }
    }
#if UNITY_EDITOR
    public Vector3 RadioHeightHoveringCursor = new Vector3();

    void OnDrawGizmosSelected()
    {

        if (!Application.isPlaying)
            return;

        var p = new Vector3(transform.position.x, RadioHeightHoveringCursor.y, transform.position.z); 
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(p, RadioHeightHoveringCursor);
    }
#endif
    private IEnumerator RadioAltimeterCoroutine(float radioAltimeterCoroutineFrequency)
    {
        WaitForSeconds pauseWait = new WaitForSeconds(radioAltimeterCoroutineFrequency);
        while (!dead)
        {
            RadioAltimeterReading();
            yield return pauseWait;
        }
    }
    private void RadioAltimeterReading()
    {
        RaycastHit hit;
        float resultHeight = 400f;
        if (Physics.Raycast(transform.position + Vector3.down * (helicopterHeight-2), Vector3.down, out hit, 400f, Helper.ObstaclesLayers))
        {
#if UNITY_EDITOR
            RadioHeightHoveringCursor = hit.point;
#endif
            resultHeight = transform.position.y - helicopterHeight - hit.point.y;
        }
        helicopter.position.radioHeight = resultHeight;
    }

    public float GetHelicopterHeight()
    {
        return helicopterHeight;
    }

    public float GetSizeCoefficient() 
    {
        return perf.size;
    }
    public bool IsHovering()
    {
        return Mathf.Approximately(StaticFor, StaticForMax);
    }

    public float GetSpottingDistance()
    {
        return GetSpottingDistance(perf.size, helicopter.position.radioHeight, Mathf.Approximately(StaticFor, StaticForMax));
    }

    public static float GetSpottingDistance(float size, float altitude, bool isHovering = false )
    {
        float metersPerHeightMod = metersPerHeight + (altitude > 25 ? (isHovering ? additionalMetersPerHeightIfStatic : 0) : 0);
        float resulting = Mathf.Min(maximumDistance, alwaysSeen + size * metersPerHeightMod * altitude);
        
        return resulting;
    }

    public float GetSpottingDistanceFromHelicopter(float viewerY, float standardVisibilityDistance = float.MaxValue)
    {
        float distanceFromHeli = this.GetSpottingDistance();

        float altitudePriority = 1;
        Transform heliT = this.transform;
        if (0.7f * Battlefield.GetCurrentMaxHeight() < heliT.position.y)
        {
            if (viewerY < heliT.position.y)
            {
                altitudePriority = 1.5f;
            }
        }
        return Mathf.Min(standardVisibilityDistance, altitudePriority * distanceFromHeli);

    }
    private void RotateHelicopter(float timepart) 
    {
        Helicopters.HeliData info = helicopter;

        Vector3 setDirection = new Vector3(info.position.currentTangage + perf.defaultTangage, 0, info.position.finalTilt);

        body.localRotation = Quaternion.Slerp(body.localRotation, Quaternion.Euler(setDirection), timepart * 3);

        base.transform.eulerAngles = new Vector3(
            Mathf.MoveTowardsAngle(base.transform.eulerAngles.x, 0, 10 * timepart),
            info.position.direction.y,
            Mathf.MoveTowardsAngle(base.transform.eulerAngles.z, 0, 10 * timepart));
    }
    private void MoveHelicopter(float timepart)
    {
        Helicopters.HeliData data = helicopter;
        
        Vector3 strafe = new Vector3(data.position.strafeSpeed, data.position.verticalSpeed, 0);

        if (base.transform.position.y > Battlefield.GetCurrentMaxHeight() && strafe.y > 0) 
        {
            strafe.y = 0;
        }

        Vector3 forward = base.transform.InverseTransformVector(data.position.forwardMovement);
        
        Vector3 summarMovement = (strafe + forward) * timepart;

        base.transform.Translate(summarMovement);
        if (summarMovement.magnitude < 10 * timepart)
        {
            StaticFor = Mathf.MoveTowards(StaticFor, StaticForMax, timepart);
        }
        else
        {
            StaticFor = Mathf.MoveTowards(StaticFor, 0, 1.5f * timepart);
        }
    }

    public Dictionary<int, ArmamentController> GetGunDict() 
    {
        return guns;
    }

    public void RegisterGun(ArmamentController.GunDescriptor gunDesc)
    {
        guns.Add(gunDesc.id, gunDesc.gunController);
        if(gunDesc.gunController is DoorGunnerController )
            doorGunners = (DoorGunnerController)gunDesc.gunController;
    }

    public bool HaveGunnerControl() 
    {
        return doorGunners != null;
    }

    public DoorGunnerController GetGunnerControl() 
    {
        return doorGunners;
    }

    void TargetWeapons() 
    {
        foreach (ArmamentController ac in guns.Values) 
        {
            ac.Target();
        }
    }

    void Shoot(int weapId) 
    {
        ArmamentController control = null;
        if (guns.TryGetValue(weapId, out control))
        {
            control.Shoot();
            var data = BattlefieldNotificationCenter.Instance.ShootingDataPool.Get();
            data.Reset();
            data.Shooter = control.transform;
            data.Direction = control.DirectionVector();

            BattlefieldNotificationCenter.Instance.ShootingWasStarted.Invoke(data);
            BattlefieldNotificationCenter.Instance.ShootingDataPool.Release(data);
        }
        else 
        {
            Debug.LogError("Request to shoot gun #" + weapId + " on " + gameObject.name + "'s ModelBehaviours: gun is not found");
        }
    }
}
