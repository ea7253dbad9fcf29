/*
 * Represents another player's helicopter and drives it from network messages. After SetStarter and
 * InitializeComponents locate the ModelBehaviour and the components under the "Body" child, Start
 * registers it with the battlefield and sky scanner and collects its mesh renderers.
 * PositionUpdate and ControlsUpdate pass server state to the ModelBehaviour only while the dead
 * flag is false, and weapon messages reach the gun dictionary, the IRCM component or the one
 * tracked ATGM. Die turns the body into a physics wreck and schedules destruction, while
 * DieByClearing and LeftRoom destroy it at once; all three unregister it from HelicopterLoader,
 * Battlefield and the sky scanner.
 */
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Behaviours;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Maps;
using CombatHelicopters.Photon;
using ExitGames.Client.Photon;
using JEM.Unity.Common;
using UnityEngine;

public class PhotonRemoteHelicopter : PhotonHelicopterBase
{
	/// <summary>
	/// Filled by GatherAllRenderers; renderers on and under any RotorScript node are left out.
	/// </summary>
	private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
	/// <summary>
	/// Sign (+1 or -1) taken from the last RotorScript met while gathering renderers; Die hands it
	/// to DeadFlyingBehaviour.
	/// </summary>
	private float rotorRotationDirection = 1f;
	/// <summary>
	/// ATGM warning limits: the missile must be closer than 1600 units to the local pilot and aimed
	/// within 20 degrees of the line to the pilot.
	/// </summary>
	private readonly float atgmInformDistance = 1600f;
	private readonly float atgmInformAngle = 20f;
	private PhotonStarter starter;
	public HitRemoteDetector HitDetector { get; private set; }
	private EnhancedSoundWhenHit soundWhenHit;
	private SmokeWhenHit swh;
	public bool enableBattleBottle;
	private Transform collisionModelHierarchy;
	/// <summary>
	/// Maintained by MissileLocked and MissileUnlocked; List.Remove drops one occurrence, so a
	/// missile added twice needs two unlocks.
	/// </summary>
	private List<SAMBehaviour> lockedMissiles = new List<SAMBehaviour>();
	private string Name;
	private bool bottleEnabled;

	/// <summary>
	/// Starts as a no-op handler, so invoking it needs no null check unless someone assigns null.
	/// </summary>
	public static System.Action<PhotonRemoteHelicopter> OnIRCMSucceeded = (_) => { };

	public void SetStarter(PhotonStarter starter)
	{
		this.starter = starter;
		modelBeh = base.GetComponent<ModelBehaviour>();
	}

	public void SetBasePosition(Vector3 basePos)
	{
		basePosition = basePos;
	}

	/// <summary>
	/// Needs a child named "Body" holding the hit sound, landing centre and helicopter info;
	/// CollisionModel is looked up directly under Body first, then under Body's first child.
	/// </summary>
	public void InitializeComponents()
	{
		modelBeh = base.GetComponent<ModelBehaviour>();
		HitDetector = base.gameObject.AddComponent<HitRemoteDetector>();
		HitDetector.SetRemoteHelicopter(this);
		soundWhenHit = base.transform.Find("Body").GetComponent<EnhancedSoundWhenHit>();
		modelBeh.PrepareRemote();
		landingCenter = base.transform.Find("Body").GetComponent<EnhancedLandingCenter>();
		helicopterInfo = base.transform.Find("Body").GetComponent<EnhancedHelicopterInfo>();
		if (base.transform.Find("Body").Find("CollisionModel") != null)
		{
			collisionModelHierarchy = base.transform.Find("Body").Find("CollisionModel");
		}
		else
		{
			collisionModelHierarchy = base.transform.Find("Body").GetChild(0).Find("CollisionModel");
		}
		swh = collisionModelHierarchy.GetComponent<SmokeWhenHit>();
	}

	/// <summary>
	/// Uses the team stored by Modelname, so that call has to come before the first frame for the
	/// sky scanner to get the right team.
	/// </summary>
	private void Start()
	{
		Battlefield.RemoteHelicopterAppeared(this);
		JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.HelicopterChanged(transform, team);
		BroadcastMessage("DisableExhaust", SendMessageOptions.DontRequireReceiver);
		StartCoroutine(ControlNavigationLights());
		GatherAllRenderers();
	}

	private void GatherAllRenderers()
	{
		meshRenderers.Clear();
		GatherAllRenderersRecursive(meshRenderers, base.transform);
	}

	/// <summary>
	/// Depth-first walk; a node with a RotorScript ends that branch, so neither its renderers nor
	/// its children are added. Example: direction -1 and rotorSpeed 300 give Sign(-300) = -1.
	/// </summary>
	private void GatherAllRenderersRecursive(List<MeshRenderer> listToAdd, Transform child)
	{
		if ((bool)child.GetComponent<RotorScript>())
		{
			rotorRotationDirection = Mathf.Sign(child.GetComponent<RotorScript>().direction * child.GetComponent<RotorScript>().rotorSpeed);
			return;
		}
		MeshRenderer meshRenderer = child.GetComponent<MeshRenderer>();
		if (meshRenderer != null)
		{
			listToAdd.Add(meshRenderer);
		}
		foreach (Transform item in child)
		{
			GatherAllRenderersRecursive(listToAdd, item);
		}
	}

	public void Modelname(string modelName, int armId, EnhancedNationTeam nteam, int newGunners, bool newFlares, int newCamo)
	{
		modelname = modelName;
		armamentId = armId;
		team = nteam;
		gunners = newGunners;
		flares = newFlares;
		camoNum = newCamo;
	}

	public override bool IsLocalHelicopter()
	{
		return false;
	}

	public override bool IsRemoteHelicopter()
	{
		return true;
	}

	public override string GetPlayerName()
	{
		return GetName();
	}

	public Transform GetHeliTransform()
	{
		return base.transform;
	}

	public GameObject GetHeliGameObject()
	{
		return base.gameObject;
	}

	public int GetGameObjectId()
	{
		return base.gameObject.GetInstanceID();
	}

	public void SetName(string name)
	{
		Name = name;
	}

	/// <summary>
	/// actorNr is also the key under which PositionUpdate writes to Map and LeftRoom removes from
	/// it.
	/// </summary>
	public void ActorNr(int anr, string pname)
	{
		actorNr = anr;
		Name = pname;
		IngameHUD.Ref.Frags.AddPlayerSelectedHelicopterMessage(anr);
	}

	public string GetName()
	{
		return Name;
	}

	/// <summary>
	/// Parameter key 10 holds the model name passed to the loader and key 1 the world position; the
	/// model is parented at local origin.
	/// </summary>
	public void Init(Dictionary<byte, object> parameters)
	{
		GameObject model = (JEMSingletonBehaviour<HelicopterLoader>.Instance.LoadHelicopter((string)parameters[10]) as GameObject);
		model.transform.parent = this.transform;
		model.transform.localPosition = Vector3.zero;
		base.transform.position = (Vector3)parameters[1];
	}

	/// <summary>
	/// Ignored once dead. bottleEnabled remembers whether a bottle is attached, so a bottle is
	/// instantiated only on the change to enabled and cleared only on the change back, not on every
	/// update.
	/// </summary>
	public void PositionUpdate(HeliPosition position)
	{
		if (!dead)
		{
			if (enableBattleBottle && !bottleEnabled)
			{
				GameObject bottle = UnityEngine.Object.Instantiate(JEMSingletonBehaviour<HelicopterLoader>.Instance.battleBottlePrefab, Vector3.zero, Quaternion.identity) as GameObject;
				modelBeh.ReceiveBattleBottle(bottle.transform);
				bottleEnabled = true;
			}
			else
			{
				if (!enableBattleBottle && bottleEnabled)
				{
					modelBeh.ClearBattleBottle();
					bottleEnabled = false;
				}
			}
			// FromFloat runs before position and direction are read for the map and the model.
			position.FromFloat();
			Map.UpdatePos(actorNr, position.position, position.direction.y);
			modelBeh.ReceiveServerPosition(position);
		}
	}

	public void ControlsUpdate(HeliControl control, float tripTimeMS)
	{
		if (!dead)
		{
			modelBeh.ReceiveControl(control, tripTimeMS);
		}
	}

	public void HitUpdate(UnityEngine.Object param)
	{
	}

	/// <summary>
	/// Does nothing when the helicopter has no heat seeker in its gun dictionary.
	/// </summary>
	public void NetworkAirMissileDeploy()
	{
		if (modelBeh.GetGunDict().ContainsKey(PhotonLauncher.WEAPON_HEATSEEKER))
		{
			HeatSeekerController hs = modelBeh.GetGunDict()[PhotonLauncher.WEAPON_HEATSEEKER] as HeatSeekerController;
			hs.NetworkMissileLaunch();
		}
	}

	private bool IRCMAvailible => IRCMComponent != null;
	private DropIRCM IRCMComponent;

	/// <summary>
	/// A second registration logs an error but still replaces the earlier component; the cast
	/// throws if the object is not a DropIRCM.
	/// </summary>
	public void RegisterIRCM(object ircmComponent) {
		if (IRCMComponent != null) {
			Debug.LogError("Duplicate IRCM component found!");
		}
		IRCMComponent = (DropIRCM)ircmComponent;
	}

	/// <summary>
	/// OnIRCMSucceeded is raised in both branches, after the deploy and launch record when a
	/// component exists.
	/// </summary>
	public void NetworkIRCMDeploy() {
		if (IRCMAvailible) {
			IRCMComponent.DeployIRCM(true);
			RecordIRCMLaunch();
		} else {
			Debug.LogError("Trying to start IRCM on remote helicopter with no IRCM Component");
		}

		OnIRCMSucceeded(this);
	}

	/// <summary>
	/// At most one ATGM is tracked; set on launch and cleared by ATGMisDead, ATGMhitHeli and
	/// NetworkATGMDead.
	/// </summary>
	private ATGMBehaviour atgmMissile;

	/// <summary>
	/// A launch that arrives while a missile is still tracked is dropped. The ATGM launcher is read
	/// with the indexer, so the gun dictionary must hold it. The warning is scheduled only when a
	/// local helicopter exists on another team.
	/// </summary>
	public void NetworkATGMDeploy(int atgmId, float tripTimeMS)
	{
		if (atgmMissile != null) {
			return;
		}

		if (GameSettings.DebugModeBool)
		{
			Debug.Log("NetworkATGMDeploy " + Name + ": got network atgm launch");
		}
		ATGMController atgmController = modelBeh.GetGunDict()[PhotonLauncher.WEAPON_ATGM_LAUNCHER] as ATGMController;
		ATGMBehaviour atgmBehaviour = atgmController.DeployATGM(atgmId);
		atgmMissile = atgmBehaviour;
		atgmBehaviour.SentBy(base.transform, GetLastPosition().GetForwardSpeed(), tripTimeMS);
		if (JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter != null && JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter.GetTeam() != GetTeam())
		{
			StartCoroutine(InformPlayerAboutATGMLaunch(0.15f));
		}
	}

	/// <summary>
	/// Polls every inSeconds until the missile reports non-zero target coordinates, which count as
	/// no target yet; the loop also ends when the missile or the local helicopter goes away. The
	/// warning needs distance, aim angle and a line to the pilot with no ground layer in between.
	/// </summary>
	private IEnumerator InformPlayerAboutATGMLaunch(float inSeconds)
	{
		yield return new WaitForSeconds(inSeconds);
		PhotonLocalHelicopter plh = JEMSingletonBehaviour<PhotonLauncher>.Instance.CurrentLocalHelicopter;
		Vector3 targetPosition = atgmMissile.GetLastTargetCoordinates();
		while (atgmMissile != null && plh != null && targetPosition == Vector3.zero)
		{
			yield return new WaitForSeconds(inSeconds);
			targetPosition = atgmMissile.GetLastTargetCoordinates();
		}
		if (!(plh == null) && !(atgmMissile == null) && Vector3.Distance(plh.GetCenterPosition(), atgmMissile.transform.position) < atgmInformDistance && !(targetPosition == Vector3.zero))
		{
			Vector3 toPilot = (plh.GetCenterPosition() - atgmMissile.transform.position).normalized;
			Vector3 missileAim = (targetPosition - atgmMissile.transform.position).normalized;
			if (Vector3.Angle(toPilot, missileAim) < atgmInformAngle && !Physics.Linecast(atgmMissile.transform.position, plh.GetCenterPosition(), Helper.GroundLayers))
			{
				// The missile offset is moved into the pilot's local frame and flattened; the
				// angle from forward (0 to 180) becomes 360 minus itself when the offset points
				// left. Example: a missile straight to the left is 90 from forward and 180 from
				// right, so the result is 270.
				Vector3 toProject = plh.transform.InverseTransformDirection(atgmMissile.transform.position - plh.GetCenterPosition());
				Vector3 from = Vector3.ProjectOnPlane(toProject, Vector3.up);
				float angle = Vector3.Angle(Vector3.forward, from);
				angle = ((Vector3.Angle(Vector3.right, from) > 90f) ? (360f - angle) : angle);
				int oclockFromAngle = GetOclockFromAngle(angle);
				bool playHigh = true;
				AudioInHUD.PlayIncomingMissile(oclockFromAngle, playHigh);
				IngameHUD.Ref.ShowATGMIncoming(oclockFromAngle, playHigh);
			}
		}
	}

	/// <summary>
	/// Angles under 15 get 360 added and are clamped, so the front sector maps to 12. Examples: 10
	/// becomes 370, clamps to 360, 360/30 gives 12; 270/30 gives 9; 100/30 = 3.33 rounds up to 4.
	/// </summary>
	private int GetOclockFromAngle(float angle)
	{
		angle = Mathf.Clamp((angle < 15f) ? (360f + angle) : angle, 0f, 360f);
		float degreesPerHour = 30f;
		return Mathf.CeilToInt(angle / degreesPerHour);
	}

	public void NetworkATGMControl(Vector3 position)
	{
		if (atgmMissile != null)
		{
			atgmMissile.TargetCoordinates(position);
		}
	}

	/// <summary>
	/// Clears the tracked missile whatever missile is passed in.
	/// </summary>
	public void ATGMisDead(ATGMBehaviour whichOne)
	{
		if (atgmMissile != null)
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("ATGMisDead " + Name + ": got ATGM is dead");
			}
			atgmMissile = null;
		}
	}

	/// <summary>
	/// Reports the hit with this helicopter's actor number and the passed missile's id, only while
	/// a missile is tracked and a starter was set.
	/// </summary>
	public void ATGMhitHeli(ATGMBehaviour whichOne)
	{
		if (atgmMissile != null)
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("ATGMhitHeli " + Name + ":got ATGM hit Heli");
			}
			atgmMissile = null;
			if (starter != null)
			{
				starter.SendATGMHit(actorNr, whichOne.GetATGMId());
			}
		}
	}

	/// <summary>
	/// Unity's bool conversion also treats a destroyed missile object as absent.
	/// </summary>
	public void NetworkATGMDead()
	{
		if ((bool)atgmMissile)
		{
			atgmMissile.DeadFromNetwork();
			atgmMissile = null;
		}
	}

	/// <summary>
	/// Receivers under this object get the refill type; objects without the handler are skipped.
	/// </summary>
	public void NetworkHelicopterRefilled(int type)
	{
		BroadcastMessage("NetworkRefilled", type, SendMessageOptions.DontRequireReceiver);
	}

	public void MissileLocked(SAMBehaviour missileScript)
	{
		lockedMissiles.Add(missileScript);
	}

	public void MissileUnlocked(SAMBehaviour missileScript)
	{
		lockedMissiles.Remove(missileScript);
	}

	public void ReceiveDoorGunnerMessage(ExitGames.Client.Photon.Hashtable mes)
	{
		if (modelBeh.GetGunDict().ContainsKey(PhotonLauncher.WEAPON_DOOR_GUNNERS))
		{
			DoorGunnerController dg = modelBeh.GetGunDict()[PhotonLauncher.WEAPON_DOOR_GUNNERS] as DoorGunnerController;
			dg.ReceiveMessageFromNetwork(mes);
		}
	}

	/// <summary>
	/// The dead flag makes later calls no-ops and stops further position and control updates. The
	/// rigidbody becomes a free, gravity-driven body with drag 0.5. The wreck starts with a local
	/// velocity built from strafe and vertical speed plus the forward movement turned into local
	/// space. Destroying ModelBehaviour ends model-driven motion; a wreck within 100 units of
	/// basePosition goes after 4 seconds, otherwise after 90.
	/// </summary>
	public void Die()
	{
		if (dead)
		{
			return;
		}
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("PhotonRemoteHelicopter " + base.transform.name + ": DEAD DEAD DEAD from network");
		}
		BattlefieldNotificationCenter.OnHelicopterWasShootdown(this, GetTeam());
		CombatStatistics.PlayerDead(actorNr);
		dead = true;
		gameObject.name = "(Dead) " + gameObject.name;

		StartCoroutine(WaitThenDead());
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		GetComponent<Rigidbody>().useGravity = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().drag = 0.5f;
		GetComponent<Rigidbody>().angularDrag = 0.5f;
		CombatHelicopters.Common.HeliPosition lastPosition = modelBeh.GetLastPosition();
		float forwardSpeed = lastPosition.GetForwardSpeed();
		float strafeSpeed = lastPosition.strafeSpeed;
		float yawSpeed = lastPosition.yawSpeed;
		float yawDirection = Mathf.Sign(Mathf.DeltaAngle(lastPosition.direction.y, modelBeh.GetLastControl().desiredY));
		DeadFlyingBehaviour deadFlyingBehaviour = gameObject.AddComponent<DeadFlyingBehaviour>();
		deadFlyingBehaviour.Initialize(new Vector3(modelBeh.GetLastPosition().strafeSpeed, modelBeh.GetLastPosition().verticalSpeed, 0f) + base.transform.InverseTransformVector(modelBeh.GetLastPosition().forwardMovement), modelBeh.GetFlightPerformance(), rotorRotationDirection);

		deadFlyingBehaviour.ReceiveAfterHitDestructionValues(basePosition, 2f);

		BroadcastMessage("Dead", SendMessageOptions.DontRequireReceiver);
		HelicopterLoader.HelicopterIsDead(base.transform, basePosition);
		Battlefield.HelicopterDisappered(this);
		Object.Destroy(modelBeh);
		Object.Destroy(this, 90f);
		JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
		if (Vector3.Distance(base.transform.position, basePosition) < 100f)
		{
			Object.Destroy(this, 4f);
			Object.Destroy(base.gameObject, 4f);
		}
		else
		{
			Object.Destroy(this, 90f);
			Object.Destroy(base.gameObject, 90f);
		}
	}

	/// <summary>
	/// Yields one frame so "SwitchToDead" is broadcast after the "Dead" broadcast that Die sends in
	/// the same call.
	/// </summary>
	private IEnumerator WaitThenDead()
	{
		yield return null;
		BroadcastMessage("SwitchToDead", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Unlike Die, there is no shootdown notice, physics or wreck; the object is destroyed at once.
	/// </summary>
	public void DieByClearing()
	{
		if (!dead)
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("PhotonRemoteHelicopter " + base.transform.name + ": CLEARED from network");
			}
			CombatStatistics.PlayerDead(actorNr);
			dead = true;
			HelicopterLoader.HelicopterIsDead(base.transform, basePosition);
			Battlefield.HelicopterDisappered(this);
			JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
			Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Forces fall off linearly to zero over time and stop early on water. Example: forward 100 and
	/// time 2, one second in, gives 50 that fixed step.
	/// </summary>
	private IEnumerator FlyingDeathForce(float forward, float right, float torque, float time)
	{
		float tillTime = Time.time + time;
		while (Time.time < tillTime && !deadHitWater)
		{
			float forwardForce = forward * (tillTime - Time.time) / time;
			float rightForce = right * (tillTime - Time.time) / time;
			float yawTorque = torque * (tillTime - Time.time) / time;
			GetComponent<Rigidbody>().AddForce(base.transform.forward * forwardForce);
			GetComponent<Rigidbody>().AddForce(base.transform.right * rightForce);
			GetComponent<Rigidbody>().AddTorque(base.transform.up * yawTorque);
			yield return new WaitForFixedUpdate();
		}
	}

	public void HitSmoke(int colliderId, int amount)
	{
		if ((bool)swh)
		{
			swh.ExternalHitWith(colliderId, amount);
		}
	}

	/// <summary>
	/// Set at most once after death; a water hit also sets it, so later ground contact raises no
	/// FirstHitGround.
	/// </summary>
	private bool deadHitGround;

	private bool deadHitWater;

	/// <summary>
	/// Alive helicopters ignore collisions here. Water moves the whole hierarchy to layer 13 and
	/// reports the first contact point once.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (!dead)
		{
			return;
		}
		if (PhotonLauncher.IsWater(collision.gameObject.layer))
		{
			if (!deadHitWater)
			{
				deadHitWater = true;
				deadHitGround = true;
				SetLayerRecursively(base.gameObject, 13);
				if (GameSettings.DebugModeBool)
				{
					Debug.Log("PhotonRemoteHelicopter " + base.transform.name + ": First hit water!");
				}
				BroadcastMessage("FirstHitWater", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
			}
		}
		else if (!deadHitGround)
		{
			deadHitGround = true;
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("PhotonRemoteHelicopter " + base.transform.name + ": First hit ground!");
			}
			BroadcastMessage("FirstHitGround", collision.contacts[0].point, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Particle hits play the hit sound only while alive and a sound component was found.
	/// </summary>
	private void OnParticleCollision(GameObject other)
	{
		if (!dead && soundWhenHit != null)
		{
			soundWhenHit.PlayByCaliber();
		}
	}

	/// <summary>
	/// Also clears cargo and removes the Map entry under actorNr before the object is destroyed.
	/// </summary>
	public void LeftRoom()
	{
		CargoSystem.ClearHelicopter(this);
		Map.Remove(actorNr);
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("PhotonRemoteHelicopter " + base.transform.name + ": our remote left room, destroying gameobj");
		}
		HelicopterLoader.HelicopterIsDead(base.transform, basePosition);
		Battlefield.HelicopterDisappered(this);
		JEMSingletonBehaviour<MatchLogic>.Instance.SkyScanner.Remove(base.transform);
		Object.Destroy(base.gameObject);
	}

	public void MissileBlastDamage(ExplosionData data)
	{
	}

	/// <summary>
	/// Passes the weapon id to the OnWeaponSwitched handler with this helicopter as sender.
	/// </summary>
	public void NetworkWeaponSwitch(int newWeaponID)
	{
		OnWeaponSwitched(this, newWeaponID);
	}

	private static void SetLayerRecursively(GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform item in go.transform)
		{
			SetLayerRecursively(item.gameObject, layer);
		}
	}
}
