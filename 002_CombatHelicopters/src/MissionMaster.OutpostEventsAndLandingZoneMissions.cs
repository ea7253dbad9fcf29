/*
 * Defines sandbox events that start outpost convoys and landing-zone ambush or cover actions, and
 * the base for sandbox missions along with the missions tied to a single landing zone. Each event
 * stores its target, and Execute hands it to a MissionMaster method. Each event can build its
 * localized message from live objects, or statically from the string array that its
 * GetEventArguments produces. Missions take ids from one static counter shared by every mission
 * type and keep absolute deadlines in Time.time seconds. They are packed into short-keyed Photon
 * Hashtables and rebuilt by UnpackNetworkMission, which maps the type id to a constructor,
 * restores the id and deadline, and then calls PrepareAfterNetwork.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
	public partial class EstablishAttackOutpost : SandboxEvent
	{
		/// <summary>
		/// Converts atSpawn's world position to map grid coordinates and puts x and y into the {0}
		/// and {1} slots of the positive or negative template.
		/// </summary>
		public override string GetEventMessage(bool positive)
		{
			Vector2 coordinates = IngameHUD.Ref.MapHUD.GetMapGridCoordinates(atSpawn.transform.position);
			return positive
				? string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Positive"), coordinates.x.ToString(), coordinates.y.ToString())
				: string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Negative"), coordinates.x.ToString(), coordinates.y.ToString());
		}

		/// <summary>
		/// The coordinates depend only on atSpawn's position, so both outcomes get the same value.
		/// </summary>
		protected Vector2 GetGridCoordinates(bool positive)
		{
			return IngameHUD.Ref.MapHUD.GetMapGridCoordinates(atSpawn.transform.position);
		}

		/// <summary>
		/// Emits x then y, the same order GetEventMessage uses, so passing this list as an array to
		/// GetEventMessageWithArguments gives the same text.
		/// </summary>
		public override List<string> GetEventArguments(bool positive)
		{
			var coordinates = GetGridCoordinates(positive);
			var list = new List<string>();
			list.Add(coordinates.x.ToString());
			list.Add(coordinates.y.ToString());
			return list;
		}

		/// <summary>
		/// Static, so the message can be rebuilt without an event instance; element 0 of
		/// stringParams fills {0}, element 1 fills {1}.
		/// </summary>
		public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Positive"), stringParams)
				: string.Format(Localization.Get("Sandbox.Event.EstablishAttackOutpost.Negative"), stringParams);
		}

	}

	/// <summary>
	/// Event that sends one convoy from an outpost toward a chosen landing zone.
	/// </summary>
	public class AttackFromOutpost : SandboxEvent
	{
		UnitSpawn fromSpawn;
		LandingZone toLZ;

		public AttackFromOutpost(UnitSpawn outpost, LandingZone landingZone) : base()
		{
			SandboxEventId = SandboxEntryType.AttackFromOutpost;
			fromSpawn = outpost;
			toLZ = landingZone;
		}

		/// <summary>
		/// Only a VehicleOutpost spawns anything. An InfantryOutpost logs an error and returns, and
		/// any other UnitSpawn subtype falls through both checks and does nothing.
		/// </summary>
		public override void Execute(MissionMaster master, EnhancedNationTeam team)
		{
			if (fromSpawn is InfantryOutpost)
			{
				Debug.LogErrorFormat("AttackFromOutpost not implemented from InfantryOutpost");
				return;
			}

			if (fromSpawn is VehicleOutpost)
			{
				VehicleOutpost vehOutpost = (VehicleOutpost)fromSpawn;
				// The team passed to Execute owns the convoy, and toLZ is its destination.
				master.SpawnOneConvoyFromOutpost(vehOutpost, team, toLZ);
			}
		}

		public override bool HasMessage()
		{
			return true;
		}

		/// <summary>
		/// The landing zone's Alias is the only template argument, {0}.
		/// </summary>
		public override string GetEventMessage(bool positive)
		{
				return positive
					? string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Positive"), toLZ.Alias)
					: string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Negative"), toLZ.Alias);
		}

		/// <summary>
		/// One element, the Alias, matching the single {0} used by GetEventMessage.
		/// </summary>
		public override List<string> GetEventArguments(bool positive)
		{
			var list = new List<string>();
			list.Add(toLZ.Alias);
			return list;
		}

		public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Positive"), stringParams)
				: string.Format(Localization.Get("Sandbox.Event.AttackFromOutpost.Negative"), stringParams);
		}

	}

	/// <summary>
	/// Same dispatch as AttackFromOutpost, except that no destination landing zone is given to the
	/// convoy.
	/// </summary>
	public class PatrolFromOutpost : SandboxEvent
	{
		UnitSpawn fromSpawn;

		public PatrolFromOutpost(UnitSpawn outpost) : base()
		{
			SandboxEventId = SandboxEntryType.PatrolFromOutpost;
			fromSpawn = outpost;
		}

		public override void Execute(MissionMaster master, EnhancedNationTeam team)
		{
			if (fromSpawn is InfantryOutpost)
			{
				Debug.LogErrorFormat("PatrolFromOutpost not implemented from InfantryOutpost");
				return;
			}

			if (fromSpawn is VehicleOutpost)
			{
				VehicleOutpost vehOutpost = (VehicleOutpost)fromSpawn;
				// A null destination is what separates a patrol from an attack in
				// SpawnOneConvoyFromOutpost.
				master.SpawnOneConvoyFromOutpost(vehOutpost, team, null);
			}
		}

		public override bool HasMessage()
		{
			return true;
		}

		/// <summary>
		/// No format arguments are passed, so the templates must contain no placeholders; a {0} in
		/// them would make string.Format throw FormatException.
		/// </summary>
		public override string GetEventMessage(bool positive)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Positive"))
				: string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Negative"));
		}

		/// <summary>
		/// Formats no arguments, so its text is identical to GetEventMessage for the same outcome.
		/// </summary>
		public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Positive"))
				: string.Format(Localization.Get("Sandbox.Event.PatrolFromOutpost.Negative"));
		}

	}

	/// <summary>
	/// Event that has MissionMaster prepare an ambush at one landing zone for the executing team.
	/// </summary>
	public class AmbushLandingZone : SandboxEvent
	{
		LandingZone landingZone;
		
		public AmbushLandingZone(LandingZone lz) : base()
		{
			SandboxEventId = SandboxEntryType.AmbushLandingZone;
			landingZone = lz;
		}

		public override void Execute(MissionMaster master, EnhancedNationTeam byTeam)
		{
			master.PrepareAmbushLandingZone(landingZone, byTeam);
		}

		public override bool HasMessage()
		{
			return true;
		}

		/// <summary>
		/// The landing zone's Alias fills {0} in either template.
		/// </summary>
		public override string GetEventMessage(bool positive)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Positive"), landingZone.Alias)
				: string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Negative"), landingZone.Alias);
		}

		/// <summary>
		/// A single Alias argument, matching the {0} of GetEventMessage.
		/// </summary>
		public override List<string> GetEventArguments(bool positive)
		{
			var list = new List<string>();
			list.Add(landingZone.Alias);
			return list;
		}

		public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Positive"), stringParams)
				: string.Format(Localization.Get("Sandbox.Event.AmbushLandingZone.Negative"), stringParams);
		}
	}

	/// <summary>
	/// Event that has MissionMaster prepare cover for one landing zone. Its message and arguments
	/// have the same shape as AmbushLandingZone.
	/// </summary>
	public class CoverLandingZone : SandboxEvent
	{
		LandingZone landingZone;
		
		public CoverLandingZone(LandingZone lz) : base()
		{
			SandboxEventId = SandboxEntryType.CoverLandingZone;
			landingZone = lz;
		}

		/// <summary>
		/// byTeam is the team that provides the cover.
		/// </summary>
		public override void Execute(MissionMaster master, EnhancedNationTeam byTeam)
		{
			master.PrepareCoverLandingZone(landingZone, byTeam);
		}

		public override bool HasMessage()
		{
			return true;
		}

		public override string GetEventMessage(bool positive)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Positive"), landingZone.Alias)
				: string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Negative"), landingZone.Alias);
		}

		public override List<string> GetEventArguments(bool positive)
		{
			var list = new List<string>();
			list.Add(landingZone.Alias);
			return list;
		}

		public static string GetEventMessageWithArguments(bool positive, string[] stringParams)
		{
			return positive
				? string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Positive"), stringParams)
				: string.Format(Localization.Get("Sandbox.Event.CoverLandingZone.Negative"), stringParams);
		}
	}

	/// <summary>
	/// Base for all sandbox missions. It holds the unique id, type id, delayed-start state and
	/// deadline, and builds the "delayed", "fail", "done" and "new" network hashtables that all
	/// share the "t" and "u" keys.
	/// </summary>
	public abstract class SandboxMission
	{
		/// <summary>
		/// Type ids, sent under key "i" and switched on in UnpackNetworkMission. Values 0, 11, 12,
		/// 13, 30 and 38 have no case there, so they unpack to null.
		/// </summary>
		public const int MISSION_UNDEFINED = 0;
		public const int MISSION_CAPTURE_LZ = 1;
		public const int MISSION_CLEAR_LZ = 2;
		public const int MISSION_CLEAR_AROUND_LZ = 3;
		public const int MISSION_RESUPPLY_LZ = 4;
		public const int MISSION_HOLD_LZ = 5;
		public const int MISSION_STOP_SINGLE_ATTACK = 6;
		public const int MISSION_SUPPORT_VEHICLE_ATTACK = 7;
		public const int MISSION_STOP_CONVOY = 8;
		public const int MISSION_DESTROY_VEHICLES = 9;
		public const int MISSION_SEARCH_AND_DESTROY_INFANTRY = 10;
		public const int MISSION_EVACUATE_INFANTRY = 11;
		public const int MISSION_ESCORT_HELO = 12;
		public const int MISSION_DESTROY_EQUIPMENT = 13;
		public const int MISSION_EVAC_CASUALTIES = 14;
		public const int MISSION_EXFIL_UNDER_FIRE = 15;
		public const int MISSION_RECON_LZ_AND_DEFENSES = 16;
		public const int MISSION_CAPTURE_UNDER_FIRE = 17;
		public const int MISSION_DESTROY_INFANTRY_BUILDUP = 18;
		public const int MISSION_DESTROY_VEHICLE_BUILDUP = 19;
		public const int MISSION_ESTABLISH_TEMP_LZ = 20;
		public const int MISSION_REINFORCE_TEMP_LZ = 21;
		public const int MISSION_EVACUATE_TEMP_LZ = 22;
		public const int MISSION_RESCUE_PILOTS = 23;
		public const int MISSION_RESCUE_VEHICLE_CONVOY = 24;
		public const int MISSION_RESCUE_PATROL = 25;
		public const int MISSION_TRANSFER_CARGO = 26;
		public const int MISSION_RECON_VEHICLE_OUTPOST = 27;
		public const int MISSION_DESTROY_VEHICLE_OUTPOST_ATTACK = 28;
		public const int MISSION_ESCORT_VEHICLE_CONVOY = 29;
		public const int MISSION_STOP_RUNAWAY_CONVOY = 30;
		public const int MISSION_EXFIL_UNDER_FIRE_TO_LZ = 31;
		public const int MISSION_RECON_INFANTRY_POST = 32;
		public const int MISSION_INFIL_RECON_POST = 33;
		public const int MISSION_PREVENT_NAVAL_LANDING = 34;
		public const int MISSION_SUPPORT_NAVAL_LANDING = 35;
		public const int MISSION_ARTILLERY_HUNT = 36;
		public const int MISSION_STOP_TANK_ATTACK = 37;
		public const int MISSION_SUPPORT_TANK_BATTLE = 38;

		/// <summary>
		/// Taken from the static counter when the object is built, so the network constructors also
		/// consume an id before UnpackNetworkMission overwrites it.
		/// </summary>
		public int UniqueId = NextMissionId();

		public int MissionType = 0;
		/// <summary>
		/// Set to true by the landing-zone missions here except MissionHoldLZ.
		/// </summary>
		public bool CheckCompletionRegulary = false;

		/// <summary>
		/// Becomes true once DelayedStartPerformedOverNetwork runs, and from then on
		/// IsDelayedStartTime returns false.
		/// </summary>
		public bool DelayedStartPerformed = false;
		/// <summary>
		/// Absolute Time.time after which IsDelayedStartTime can report true.
		/// </summary>
		public ObscuredFloat delayedStartTime = 0f;

		/// <summary>
		/// Absolute Time.time in seconds. Left at 0, IsDeadlineReached is true as soon as Time.time
		/// is positive.
		/// </summary>
		public ObscuredFloat deadline = 0f;

		/// <summary>
		/// A value of 0 turns off the floor in SetDeadline; subclasses here use 4 * 60.
		/// </summary>
		protected float minimumDeadline = 0f;
		public bool isPrimary = false;
		public bool isSecondary = false;

		/// <summary>
		/// Shared by every mission type and starts at 1, so the first mission created gets id 1.
		/// </summary>
		static int MissionIdCounter = 1;

		/// <summary>
		/// Prepare sets up world state for a new mission, IsCompleted is polled for success, and
		/// PrepareForNetwork must begin from GetMissionHashtable so that UnpackNetworkMission finds
		/// "i", "u" and "d".
		/// </summary>
		public abstract void Prepare(MissionMaster master);
		public abstract bool IsCompleted(MissionMaster master);
		public abstract string GetTaskString();
		public abstract bool IsEqual(SandboxMission another);
		public abstract Hashtable PrepareForNetwork();

		public virtual void RegularConditionRefresh(MissionMaster master) { }
		public virtual void PrepareAfterNetwork(MissionMaster master) { }
		public virtual void CleanUp(MissionMaster master) { }

		/// <summary>
		/// Post-increment: with the counter at 5 this returns 5 and leaves 6.
		/// </summary>
		public static int NextMissionId()
		{
			int id = MissionIdCounter;
			MissionIdCounter++;
			return id;
		}

		/// <summary>
		/// Sets the counter so the next id follows the given one, e.g. SetLastMissionId(41) makes
		/// NextMissionId return 42.
		/// </summary>
		public static void SetLastMissionId(int id)
		{
			MissionIdCounter = id + 1;
		}

		public virtual bool IsFailedAlready(MissionMaster master)
		{
			return false;
		}

		public virtual bool HasDelayedStart()
		{
			return false;
		}

		/// <summary>
		/// True only when a subclass opts in through HasDelayedStart, the start has not yet been
		/// applied, and the clock has passed delayedStartTime.
		/// </summary>
		public bool IsDelayedStartTime()
		{
			return HasDelayedStart()
				&& !DelayedStartPerformed
				&& Time.time > delayedStartTime;
		}

		public bool IsDelayedStartPerformed()
		{
			return DelayedStartPerformed;
		}
		 
		/// <summary>
		/// Applies the received data before setting the flag, so overrides of
		/// DelayedStartReceiveData still see DelayedStartPerformed as false.
		/// </summary>
		public virtual void DelayedStartPerformedOverNetwork(Hashtable data)
		{
			DelayedStartReceiveData(data);
			DelayedStartPerformed = true;
		}

		/// <summary>
		/// Hook that reads the fields DelayedStartSaveData wrote into the "delayed" hashtable.
		/// </summary>
		public virtual void DelayedStartReceiveData(Hashtable data)
		{
		}
		public virtual void DelayedStartSaveData(Hashtable data)
		{
		}

		public virtual void PerformDelayedStart(MissionMaster master)
		{
		}

		/// <summary>
		/// Strict comparison, so a deadline equal to the current time is not yet reached.
		/// </summary>
		public bool IsDeadlineReached()
		{
			return Time.time > deadline;
		}

		/// <summary>
		/// Applies the floor only when minimumDeadline is set. With a 240 s minimum,
		/// SetDeadline(120) gives now + 240 while SetDeadline(300) gives now + 300; with minimum 0,
		/// inSeconds is always used.
		/// </summary>
		public virtual void SetDeadline(float inSeconds)
		{
			if (minimumDeadline != 0f
				&& inSeconds < minimumDeadline)
			{
				deadline = Time.time + minimumDeadline;
			}
			else
			{
				deadline = Time.time + inSeconds;
			}
		}

		public virtual List<Vector3> GetMapGridPositions()
		{
			return new List<Vector3>();
		}

		public virtual bool ShouldShowGridText()
		{
			return false;
		}

		public virtual bool ShouldShowGridMap()
		{
			return true;
		}

		/// <summary>
		/// Shows only the first position from GetMapGridPositions. In the base class, where
		/// ShouldShowGridText is false and the list is empty, the result is "".
		/// </summary>
		public virtual string GetMapGridText()
		{
			if(ShouldShowGridText())
			{
				List<Vector3> gridPositions = GetMapGridPositions();
				if (gridPositions.Count == 0)
					return "";
				Vector2 gridPos = IngameHUD.Ref.MapHUD.GetMapGridCoordinates(gridPositions[0]);
				return string.Format(Localization.Get("Sandbox.Mission.GridPattern"), gridPos.x, gridPos.y);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Base keys "t" = "delayed" and "u" are written first, and then the subclass adds its own
		/// fields through DelayedStartSaveData.
		/// </summary>
		public Hashtable DelayedStartForNetwork()
		{
			var hash = new Hashtable();
			hash.Add("t", "delayed");
			hash.Add("u", UniqueId);
			DelayedStartSaveData(hash);
			return hash;
		}

		/// <summary>
		/// Carries only the type tag and the id; the receiver identifies the mission by "u".
		/// </summary>
		public Hashtable FailedForNetwork()
		{
			var hash = new Hashtable();
			hash.Add("t", "fail");
			hash.Add("u", UniqueId);
			return hash;
		}

		public Hashtable DoneForNetwork()
		{
			var hash = new Hashtable();
			hash.Add("t", "done");
			hash.Add("u", UniqueId);
			return hash;
		}

		/// <summary>
		/// "d" is the remaining time truncated to whole seconds, e.g. deadline 530.7 at time 500.2
		/// gives 30. It goes negative once the deadline has passed.
		/// </summary>
		protected Hashtable GetMissionHashtable(string type = "new")
		{
			var hash = new Hashtable();
			hash.Add("t", type);
			hash.Add("u", UniqueId);
			hash.Add("i", MissionType);
			hash.Add("d", (int)(deadline - Time.time)); //remaining time
			return hash;
		}

		/// <summary>
		/// Rebuilds a mission from a "new" hashtable. Keys "i", "u" and "d" are unboxed straight to
		/// int, so each must be present and hold an int.
		/// </summary>
		public static SandboxMission UnpackNetworkMission(Hashtable hashtable, MissionMaster master)
		{
			int id = (int)hashtable["i"];
			int uniqueId = (int)hashtable["u"];
			int deadline = (int)hashtable["d"];
			SandboxMission mission;

			switch (id)
			{
				case MISSION_CAPTURE_LZ:
					mission = new MissionCaptureLZ(hashtable, master);
					break;
				
				case MISSION_CLEAR_LZ:
					mission = new MissionClearLZ(hashtable, master);
					break;

				case MISSION_CLEAR_AROUND_LZ:
					mission = new MissionClearAroundLZ(hashtable, master);
					break;

				case MISSION_RESUPPLY_LZ:
					mission = new MissionResupply(hashtable, master);
					break;

				case MISSION_HOLD_LZ:
					mission = new MissionHoldLZ(hashtable, master);
					break;

				case MISSION_STOP_SINGLE_ATTACK:
					mission = new MissionStopSingleAttack(hashtable, master);
					break;

				case MISSION_SUPPORT_VEHICLE_ATTACK:
					mission = new MissionSupportVehicleAttack(hashtable, master);
					break;

				case MISSION_STOP_CONVOY:
					mission = new MissionStopConvoy(hashtable, master);
					break;
				
				case MISSION_DESTROY_VEHICLES:
					mission = new MissionDestroyVehicles(hashtable, master);
					break;

				case MISSION_SEARCH_AND_DESTROY_INFANTRY:
					mission = new MissionSearchAndDestroyInfantry(hashtable, master);
					break;

				case MISSION_EVAC_CASUALTIES:
					mission = new MissionEvacCasualties(hashtable, master);
					break;
				case MISSION_EXFIL_UNDER_FIRE:
					mission = new MissionExfilUnderFire(hashtable, master);
					break;
				case MISSION_RECON_LZ_AND_DEFENSES:
					mission = new MissionReconLZAndDefenses(hashtable, master);
					break;
				case MISSION_CAPTURE_UNDER_FIRE:
					mission = new MissionCaptureLZUnderFire(hashtable, master);
					break;
				case MISSION_DESTROY_INFANTRY_BUILDUP:
					mission = new MissionDestroyInfantryBuildup(hashtable, master);
					break;
				case MISSION_DESTROY_VEHICLE_BUILDUP:
					mission = new MissionDestroyVehicleBuildup(hashtable, master);
					break;

				case MISSION_ESTABLISH_TEMP_LZ:
					mission = new MissionEstablishTemporaryLZ(hashtable, master);
					break;

				case MISSION_REINFORCE_TEMP_LZ:
					mission = new MissionReinforceTemporaryLZ(hashtable, master);
					break;

				case MISSION_EVACUATE_TEMP_LZ:
					mission = new MissionEvacuateTemporaryLZ(hashtable, master);
					break;

				case MISSION_RESCUE_PILOTS:
					mission = new MissionRescueDownedPilots(hashtable, master);
					break;

				case MISSION_RESCUE_VEHICLE_CONVOY:
					mission = new MissionRescueVehicleConvoy(hashtable, master);
					break;

				case MISSION_RESCUE_PATROL:
					mission = new MissionRescuePatrol(hashtable, master);
					break;

				case MISSION_TRANSFER_CARGO:
					mission = new MissionTransferCargo(hashtable, master);
					break;

				case MISSION_RECON_VEHICLE_OUTPOST:
					mission = new MissionReconVehicleOutpost(hashtable, master);
					break;

				case MISSION_DESTROY_VEHICLE_OUTPOST_ATTACK:
					mission = new MissionDestroyAttackFromOutpost(hashtable, master);
					break;

				case MISSION_ESCORT_VEHICLE_CONVOY:
					mission = new MissionEscortVehicleConvoy(hashtable, master);
					break;

				case MISSION_EXFIL_UNDER_FIRE_TO_LZ:
					mission = new MissionExfilUnderFireToLZ(hashtable, master);
					break;

				case MISSION_RECON_INFANTRY_POST:
					mission = new ReconEnemyInfantryPost(hashtable, master);
					break;

				case MISSION_INFIL_RECON_POST:
					mission = new InfiltrateReconGroup(hashtable, master);
					break;

				case MISSION_PREVENT_NAVAL_LANDING:
					mission = new PreventNavalLanding(hashtable, master);
					break;

				case MISSION_SUPPORT_NAVAL_LANDING:
					mission = new SupportNavalLanding(hashtable, master);
					break;

				case MISSION_STOP_TANK_ATTACK:
					mission = new StopTankAttack(hashtable, master);
					break;

				case MISSION_ARTILLERY_HUNT:
					mission = new ArtilleryHunt(hashtable, master);
					break;
				// Unknown ids log and return null before the id, deadline or PrepareAfterNetwork
				// are applied.
				case MISSION_UNDEFINED:
				default:
					Debug.LogError("SandboxMission.UnpackNetworkMission cant find id " + id + " ");
					return null;
			}

			// Replaces the id the constructor drew from the local counter with the sender's id, so
			// both sides refer to the mission by the same "u".
			mission.UniqueId = uniqueId;
			// Turns the sent remaining seconds back into an absolute time on the local clock,
			// since Time.time differs between machines. This also overrides any deadline a
			// constructor set.
			mission.deadline = Time.time + deadline;
			mission.PrepareAfterNetwork(master);
			return mission;
		}

		/// <summary>
		/// Maps larger than a diagonal of 8000 get 360 s; exactly 8000 or less gets 240 s.
		/// </summary>
		public static float CalculateMinimumDeadlineFromMapSize()
		{
			if (MapBound.Kill.Diagonal > 8000)
			{
				return 6f * 60f;
			}
			else
			{
				return 4f * 60f;
			}
		}

	}

	/// <summary>
	/// Completed once the landing zone's team equals the player's team.
	/// </summary>
	public class MissionCaptureLZ : SandboxMission
	{
		public LandingZone landingZone;

		public MissionCaptureLZ(LandingZone lz)
		{
			MissionType = MISSION_CAPTURE_LZ;
			CheckCompletionRegulary = true;
			landingZone = lz;
		}

		/// <summary>
		/// The landing zone is sent by GameObject name and looked up again by
		/// Battlefield.GetLandingZone, so names must match on every client.
		/// </summary>
		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("lz", landingZone.name);
			return hash;
		}


		/// <summary>
		/// Network constructor. It sets the same type and polling flag as the local constructor,
		/// and UnpackNetworkMission sets the id and deadline afterwards.
		/// </summary>
		public MissionCaptureLZ(Hashtable hash, MissionMaster master)
		{
			var lz = Battlefield.GetLandingZone((string)hash["lz"]);
			landingZone = lz;
			MissionType = MISSION_CAPTURE_LZ;
			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		/// <summary>
		/// Compares the landing zone's int team against the player team cast to int.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			return landingZone.team == (int)master.PlayerTeam;
		}

		/// <summary>
		/// Equal only for the same mission class and the same LandingZone instance.
		/// </summary>
		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionCaptureLZ
				&& ((MissionCaptureLZ)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.CaptureLZ"), landingZone.Alias);
		}
	}

	/// <summary>
	/// Completed when the landing zone's team becomes TeamNeutral, whichever side held it before.
	/// </summary>
	public class MissionClearLZ : SandboxMission
	{
		public LandingZone landingZone;

		public MissionClearLZ(LandingZone lz)
		{
			MissionType = MISSION_CLEAR_LZ;
			CheckCompletionRegulary = true;
			landingZone = lz;
		}

		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("lz", landingZone.name);
			return hash;
		}


		public MissionClearLZ(Hashtable hash, MissionMaster master)
		{
			var lz = Battlefield.GetLandingZone((string)hash["lz"]);
			landingZone = lz;
			MissionType = MISSION_CLEAR_LZ;
			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		public override bool IsCompleted(MissionMaster master)
		{
			return landingZone.team == (int)EnhancedNationTeam.TeamNeutral;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionClearLZ
				&& ((MissionClearLZ)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.ClearLZ"), landingZone.Alias);
		}
	}

	/// <summary>
	/// Spawns infantry around the landing zone, then counts as complete once no opposing soldiers
	/// remain within the zone radius plus the master's surround radius.
	/// </summary>
	public class MissionClearAroundLZ : SandboxMission
	{
		public LandingZone landingZone;

		public MissionClearAroundLZ(LandingZone lz)
		{
			MissionType = MISSION_CLEAR_AROUND_LZ;
			CheckCompletionRegulary = true;
			landingZone = lz;
		}

		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("lz", landingZone.name);
			return hash;
		}


		public MissionClearAroundLZ(Hashtable hash, MissionMaster master)
		{
			var lz = Battlefield.GetLandingZone((string)hash["lz"]);
			landingZone = lz;
			MissionType = MISSION_CLEAR_AROUND_LZ;
			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
		{
			master.SpawnInfantryAroundLZ(landingZone);
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// The opposing team is TeamB when the player is TeamA, and TeamA for any other player
			// team.
			return !Battlefield.CheckSoldiersInRange(
				master.PlayerTeam == EnhancedNationTeam.TeamA
					? EnhancedNationTeam.TeamB
					: EnhancedNationTeam.TeamA, 
				landingZone.transform.position, 
				landingZone.zoneRadius + master.LZSurroundRadius, 
				false);
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionClearAroundLZ
				&& ((MissionClearAroundLZ)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.ClearAroundLZ"), landingZone.Alias);
		}

		/// <summary>
		/// Supplies the landing zone's position for the map grid; the base GetMapGridText uses it
		/// only when ShouldShowGridText is true.
		/// </summary>
		public override List<Vector3> GetMapGridPositions()
		{
			var list = new List<Vector3>();
			list.Add(landingZone.transform.position);
			return list;
		}
	}

	/// <summary>
	/// Needs both player ownership and a soldier percentage of exactly 100; 99 does not count.
	/// </summary>
	public class MissionResupply : SandboxMission
	{
		public LandingZone landingZone;

		public MissionResupply(LandingZone lz)
		{
			MissionType = MISSION_RESUPPLY_LZ;
			CheckCompletionRegulary = true;
			landingZone = lz;
		}

		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("lz", landingZone.name);
			return hash;
		}


		public MissionResupply(Hashtable hash, MissionMaster master)
		{
			var lz = Battlefield.GetLandingZone((string)hash["lz"]);
			landingZone = lz;
			MissionType = MISSION_RESUPPLY_LZ;
			CheckCompletionRegulary = true;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		public override bool IsCompleted(MissionMaster master)
		{
			return landingZone.team == (int)master.PlayerTeam
				&& landingZone.GetSoldierPercent() == 100;
		}

		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionResupply
				&& ((MissionResupply)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.Resupply"), landingZone.Alias);
		}
	}

	/// <summary>
	/// Timed defence. It succeeds only if the player still owns the zone at the deadline, and fails
	/// as soon as the enemy owns it before then.
	/// </summary>
	public class MissionHoldLZ : SandboxMission
	{
		public LandingZone landingZone;

		public MissionHoldLZ(LandingZone lz)
		{
			MissionType = MISSION_HOLD_LZ;
			// Floor used by SetDeadline. The 5-minute deadline on the next line applies until
			// SetDeadline is called.
			minimumDeadline = 4 * 60;
			deadline = Time.time + 5 * 60;
			landingZone = lz;
		}

		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("lz", landingZone.name);
			return hash;
		}

		public MissionHoldLZ(Hashtable hash, MissionMaster master)
		{
			var lz = Battlefield.GetLandingZone((string)hash["lz"]);
			landingZone = lz;
			// No deadline is set here; UnpackNetworkMission sets it from the sent "d" value.
			minimumDeadline = 4 * 60;
			MissionType = MISSION_HOLD_LZ;
		}

		/// <summary>
		/// Only a ConvoyZone triggers counterattacks. Each enemy zone that is also a ConvoyZone
		/// produces one attack convoy toward it, while a plain LandingZone gets no preparation.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			if (landingZone is ConvoyZone)
			{
				var cz = (ConvoyZone)landingZone;
				Debug.Log("launching attack from all enemies of " + cz.name + ", total of " + cz.GetAllEnemyCZs(false, false).Count);
				foreach (var enemyZone in cz.GetAllEnemyCZs(false, false))
				{
					if (enemyZone is ConvoyZone)
					{
						Debug.Log("producing convoy from " + enemyZone.name);
						((ConvoyZone)enemyZone).ProduceAttackConvoyTo(cz);
					}
				}
			}
		}

		/// <summary>
		/// Both conditions must hold, so ownership before the deadline does not complete the
		/// mission.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			return Time.time >= deadline
				&& landingZone.team == (int)master.PlayerTeam;
		}

		/// <summary>
		/// At Time.time equal to deadline, enemy ownership still counts as failure. Player
		/// ownership at that same moment counts as completion, and the two cannot both hold because
		/// the team values differ.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			if (landingZone.team == (int)master.EnemyTeam
				&& Time.time <= deadline)
				return true;
			return false;
		}

		/// <summary>
		/// Equal for the same class and the same landing zone instance.
		/// </summary>
		public override bool IsEqual(SandboxMission another)
		{
			return another is MissionHoldLZ
				&& ((MissionHoldLZ)another).landingZone == landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.HoldLZ"), landingZone.Alias);
		}
	}

	public partial class MissionStopSingleAttack : SandboxMission
	{
		/// <summary>
		/// Sent as an int array under "tl".
		/// </summary>
		public List<int> targetList;

		protected LandingZone defensiveZone;
		protected LandingZone attackingZone;

		/// <summary>
		/// Records the zone to defend and the zone the attack comes from, with a 4-minute deadline
		/// floor.
		/// </summary>
		public MissionStopSingleAttack(LandingZone lz, LandingZone fromLZ)
		{
			MissionType = MISSION_STOP_SINGLE_ATTACK;
			minimumDeadline = 4 * 60;
			CheckCompletionRegulary = true;
			defensiveZone = lz;
			attackingZone = fromLZ;
		}

		/// <summary>
		/// Besides the base keys, it sends both zone names under "de" and "at" and the target list
		/// under "tl".
		/// </summary>
		public override Hashtable PrepareForNetwork()
		{
			var hash = GetMissionHashtable("new");
			hash.Add("de", defensiveZone.name);
			hash.Add("at", attackingZone.name);
			hash.Add("tl", targetList.ToArray());
			return hash;
		}
	}
}
