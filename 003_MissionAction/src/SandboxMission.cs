/*
 * Defines the common base for sandbox missions and several concrete mission kinds built around
 * landing zones and attack convoys. A mission is built either locally from zone references, where
 * Prepare spawns infantry or launches convoys, or from a network Hashtable through
 * UnpackNetworkMission, which picks the subclass by the "i" type code, restores the "u" id and the
 * "d" remaining seconds, then calls PrepareAfterNetwork. Missions serialize to Hashtables with
 * short keys: "t" message kind, "u" unique id, "i" type, "d" seconds left, plus subclass keys such
 * as "lz" or "tl". Progress is exposed as queries (IsCompleted, IsFailedAlready,
 * IsDelayedStartTime, IsDeadlineReached) that compare stored absolute times against Time.time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using CodeStage.AntiCheat.ObscuredTypes;


public abstract partial class MissionMaster : MonoBehaviour
{
	/// <summary>
	/// Base for every mission kind; subclasses set MissionType and zone references in both a local
	/// constructor and a Hashtable constructor, and the two must agree on the keys written by
	/// PrepareForNetwork.
	/// </summary>
	public abstract class SandboxMission
	{
		/// <summary>
		/// Shared by every subclass, so ids are unique across all mission kinds created in this
		/// process.
		/// </summary>
		static int MissionIdCounter = 1;
		/// <summary>
		/// Returns the current value, then advances it: the first call gives 1, the next 2.
		/// </summary>
		public static int NextMissionId()
		{
			int id = MissionIdCounter;
			MissionIdCounter++;

			return id;
		}

		/// <summary>
		/// Moves the counter past a known id: after SetLastMissionId(7) the next NextMissionId
		/// returns 8.
		/// </summary>
		public static void SetLastMissionId(int id)
		{
			MissionIdCounter = id + 1;
		}

		/// <summary>
		/// The initializer runs for every construction, network-unpacked missions included, so the
		/// counter advances even when UnpackNetworkMission later overwrites this with the received
		/// "u".
		/// </summary>
		public int UniqueId = NextMissionId();
		/// <summary>
		/// Holds one of the MISSION_* codes; it is sent as "i" and chooses the subclass in
		/// UnpackNetworkMission.
		/// </summary>
		public int MissionType;

		/// <summary>
		/// Set true by every mission class here except MissionHoldLZ, which leaves it false.
		/// </summary>
		public bool CheckCompletionRegulary;
		public bool DelayedStartPerformed = false;
		/// <summary>
		/// Absolute Time.time values held as ObscuredFloat; they are cast to float before each
		/// comparison.
		/// </summary>
		public ObscuredFloat delayedStartTime = 0f;
		public ObscuredFloat deadline = 0f;
		/// <summary>
		/// Zero means no floor; a non-zero value raises short deadlines in SetDeadline.
		/// </summary>
		protected float minimumDeadline = 0f;

		public bool isPrimary;
		public bool isSecondary;

		/// <summary>
		/// Numeric codes used as MissionType and as the "i" network value.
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
		/// Subclasses must supply setup, completion test, display text, equality and the "new"
		/// network payload.
		/// </summary>
		public abstract void Prepare(MissionMaster master);
		public abstract bool IsCompleted(MissionMaster master);
		public abstract string GetTaskString();
		public abstract bool IsEqual(MissionMaster.SandboxMission another);
		public abstract Hashtable PrepareForNetwork();

		/// <summary>
		/// Optional hooks; the defaults do nothing, and IsFailedAlready reports no failure.
		/// </summary>
		public virtual void RegularConditionRefresh(MissionMaster master) { }
		public virtual void PrepareAfterNetwork(MissionMaster master) { }
		public virtual void CleanUp(MissionMaster master) { }
		public virtual bool IsFailedAlready(MissionMaster master) { return false; }

		//delayed start
		public virtual bool HasDelayedStart()
		{
			return false;
		}
		/// <summary>
		/// True only for subclasses that opt in, only before the start has been marked performed,
		/// and only strictly after delayedStartTime.
		/// </summary>
		public bool IsDelayedStartTime()
		{
			return HasDelayedStart() && !DelayedStartPerformed && Time.time > (float)delayedStartTime;
		}
		public bool IsDelayedStartPerformed()
		{
			return this.DelayedStartPerformed;	
		}
		/// <summary>
		/// Data is applied before the flag is set, so the subclass state is in place when the start
		/// counts as performed.
		/// </summary>
		public virtual void DelayedStartPerformedOverNetwork(Hashtable data)
		{
			DelayedStartReceiveData(data);
			DelayedStartPerformed = true;
		}
		public virtual void DelayedStartReceiveData(Hashtable data) { }
		public virtual void DelayedStartSaveData(Hashtable data) { }
		public virtual void PerformDelayedStart(MissionMaster master) { }

		//deadline
		public bool IsDeadlineReached()
		{
			// Strictly later than the stored time; with the default deadline of 0 this is true as
			// soon as Time.time is positive.
			return Time.time > (float)deadline;
		}
		/// <summary>
		/// Applies the floor: with minimumDeadline 240, SetDeadline(100) gives now+240 while
		/// SetDeadline(300) gives now+300; with minimumDeadline 0 the request is used as is.
		/// </summary>
		public virtual void SetDeadline(float inSeconds)
		{
			if (this.minimumDeadline != 0 && inSeconds < minimumDeadline)
				this.deadline = Time.time + minimumDeadline;
			else
				this.deadline = Time.time + inSeconds;
		}

		//grid text on text map
		public virtual List<Vector3> GetMapGridPositions() { return new List<Vector3>(); }
		/// <summary>
		/// Grid text is opt-in per subclass, while the grid map is shown by default.
		/// </summary>
		public virtual bool ShouldShowGridText() { return false; }
		public virtual bool ShouldShowGridMap() { return true; }
		/// <summary>
		/// Uses only the first grid position, converts it to map grid coordinates and fills the
		/// localized pattern with x and y; returns empty when text is off or there are no
		/// positions.
		/// </summary>
		public virtual string GetMapGridText()
		{
			if (ShouldShowGridText())
			{
				List<Vector3> positions = this.GetMapGridPositions();
				if (positions.Count == 0) return string.Empty;

				Vector2 c = IngameHUD.Ref.MapHUD.GetMapGridCoordinates(positions[0], false);
				return string.Format(Localization.Get("Sandbox.Mission.GridPattern"), c.x, c.y);
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds a "delayed" message keyed by UniqueId, then lets the subclass append its start
		/// data through DelayedStartSaveData.
		/// </summary>
		public Hashtable DelayedStartForNetwork()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("t", "delayed");
			hashtable.Add("u", this.UniqueId);

			DelayedStartSaveData(hashtable);

			return hashtable;
		}

		/// <summary>
		/// Fail and done messages carry only the kind and the id, so the receiver must already hold
		/// a mission with that UniqueId.
		/// </summary>
		public Hashtable FailedForNetwork()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("t", "fail");
			hashtable.Add("u", this.UniqueId);

			return hashtable;
		}

		public Hashtable DoneForNetwork()
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("t", "done");
			hashtable.Add("u", this.UniqueId);

			return hashtable;
		}

		/// <summary>
		/// "d" is the remaining time truncated to whole seconds: deadline 130.7 at Time.time 100.2
		/// gives 30; a passed deadline gives a negative value.
		/// </summary>
		protected Hashtable GetMissionHashtable(string type = "new")
		{
			Hashtable hashtable = new Hashtable();

			hashtable.Add("t", type);
			hashtable.Add("u", this.UniqueId);
			hashtable.Add("i", this.MissionType);
			hashtable.Add("d", (int)((float)deadline - Time.time));

			return hashtable;
		}

		/// <summary>
		/// Expects "i", "u" and "d" as boxed ints; the subclass constructor then reads its own keys
		/// from the same table.
		/// </summary>
		public static SandboxMission UnpackNetworkMission(Hashtable hashtable, MissionMaster master)
		{
			int id = (int)hashtable["i"];
			int u = (int)hashtable["u"];
			int sec = (int)hashtable["d"];
			SandboxMission mission = null;

			// Codes with no case here (0, 11, 12, 13, 30 and 38) fall to the default, log an error
			// and return null.
			switch (id)
			{
			case 1:
				mission = new MissionCaptureLZ(hashtable, master);
				break;
			case 2:
				mission = new MissionClearLZ(hashtable, master);
				break;
			case 3:
				mission = new MissionClearAroundLZ(hashtable, master);
				break;
			case 4:
				mission = new MissionResupply(hashtable, master);
				break;
			case 5:
				mission = new MissionHoldLZ(hashtable, master);
				break;
			case 6:
				mission = new MissionStopSingleAttack(hashtable, master);
				break;
			case 7:
				mission = new MissionSupportVehicleAttack(hashtable, master);
				break;
			case 8:
				mission = new MissionStopConvoy(hashtable, master);
				break;
			case 9:
				mission = new MissionDestroyVehicles(hashtable, master);
				break;
			case 10:
				mission = new MissionSearchAndDestroyInfantry(hashtable, master);
				break;
		case 14:
			mission = new MissionEvacCasualties(hashtable, master);
			break;
			case 15:
				mission = new MissionExfilUnderFire(hashtable, master);
				break;
			case 16:
				mission = new MissionReconLZAndDefenses(hashtable, master); 
				break;
			case 17:
				mission = new MissionCaptureLZUnderFire(hashtable, master);
				break;
			case 18:
				mission = new MissionDestroyInfantryBuildup(hashtable, master);
				break;
			case 19:
				mission = new MissionDestroyVehicleBuildup(hashtable, master);
				break;
			case 20:
				mission = new MissionEstablishTemporaryLZ(hashtable, master);
				break;
			case 21:
				mission = new MissionReinforceTemporaryLZ(hashtable, master);
				break;
			case 22:
				mission = new MissionEvacuateTemporaryLZ(hashtable, master);
				break;
			case 23:
				mission = new MissionRescueDownedPilots(hashtable, master);
				break;
			case 24:
				mission = new MissionRescueVehicleConvoy(hashtable, master);
				break;
			case 25:
				mission = new MissionRescuePatrol(hashtable, master);
				break;
			case 26:
				mission = new MissionTransferCargo(hashtable, master);
				break;
			case 27:
				mission = new MissionReconVehicleOutpost(hashtable, master);
				break;
			case 28:
				mission = new MissionDestroyAttackFromOutpost(hashtable, master);
				break;
			case 29:
				mission = new MissionEscortVehicleConvoy(hashtable, master);
				break;
			case 31:
				mission = new MissionExfilUnderFireToLZ(hashtable, master);
				break;
			case 32: // MISSION_RECON_INFANTRY_POST
				mission = new ReconEnemyInfantryPost(hashtable, master);
				break;
			case 33: // MISSION_INFIL_RECON_POST
				mission = new InfiltrateReconGroup(hashtable, master);
				break;
			case 34:
				mission = new PreventNavalLanding(hashtable, master);
				break;
			case 35:
				mission = new SupportNavalLanding(hashtable, master);
				break;
			case 37:
				mission = new StopTankAttack(hashtable, master);
				break;
			case 36:
				mission = new ArtilleryHunt(hashtable, master);
				break;
			case 0:
			default:
				Debug.LogError("SandboxMission.UnpackNetworkMission cant find id " + id + " ");
				return null;
			}

			// Overrides the id drawn by the field initializer so both sides refer to the mission
			// by the sender's id.
			mission.UniqueId = u;
			// Rebases the deadline on the local clock: "d" 30 received at local Time.time 500
			// gives deadline 530.
			mission.deadline = Time.time + sec;

			// Runs last so the hook sees the final id and deadline.
			mission.PrepareAfterNetwork(master);

			return mission;
		}

		/// <summary>
		/// Maps with a diagonal above 8000 get 360 seconds; any other size, 8000 exactly included,
		/// gets 240.
		/// </summary>
		public static float CalculateMinimumDeadlineFromMapSize()
		{
			if (MapBound.Kill.Diagonal > 8000)
				return 360f; //huge
			else
				return 240;
		}
	}


	/// <summary>
	/// Completes once the zone belongs to the player's team.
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
		/// The zone is resolved by the name sent as "lz" in PrepareForNetwork.
		/// </summary>
		public MissionCaptureLZ(Hashtable hash, MissionMaster master)
		{
			LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

			landingZone = lz;
			MissionType = MISSION_CAPTURE_LZ;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("lz", landingZone.name);

			return hashtable;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// Ownership is checked on each call, so losing the zone again makes this false.
			return landingZone.team == master.PlayerTeam;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionCaptureLZ)) return false;

			return ((MissionCaptureLZ)another).landingZone == this.landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.CaptureLZ"), landingZone.Alias);
		}
	}
	/// <summary>
	/// Completes when the zone's team value is 0.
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
		public MissionClearLZ(Hashtable hash, MissionMaster master)
		{
			LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

			landingZone = lz;
			MissionType = MISSION_CLEAR_LZ;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("lz", landingZone.name);
			return hashtable;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		/// <summary>
		/// Checked against the literal 0 rather than a team of the master.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			return landingZone.team == 0;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionClearLZ)) return false;

			return ((MissionClearLZ)another).landingZone == this.landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.ClearLZ"), landingZone.Alias);
		}
	}
	/// <summary>
	/// Spawns infantry around a zone and completes when no enemy soldiers remain within the
	/// surrounding radius.
	/// </summary>
	public class MissionClearAroundLZ : SandboxMission
	{
		public LandingZone landingZone;

		public MissionClearAroundLZ(LandingZone lz)
		{
			this.MissionType = MISSION_CLEAR_AROUND_LZ;
			this.CheckCompletionRegulary = true;
			this.landingZone = lz;
		}
		public MissionClearAroundLZ(Hashtable hash, MissionMaster master)
		{
			LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

			this.landingZone = lz;
			this.MissionType = MISSION_CLEAR_AROUND_LZ;
			this.CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("lz", landingZone.name);
			return hashtable;
		}

		public override void Prepare(MissionMaster master)
		{
			master.SpawnInfantryAroundLZ(landingZone);
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// The enemy is the other of teams X and Y; any player team other than X yields X.
			int enemyTeam = (master.PlayerTeam == (int)Teams.Team.X ? (int)Teams.Team.Y : (int)Teams.Team.X);

			// Search radius is the zone's own radius plus the master's LZSurroundRadius, around
			// the zone's position.
			return !Battlefield.CheckSoldiersInRange(enemyTeam, this.landingZone.transform.position, landingZone.zoneRadius + master.LZSurroundRadius, false);
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionClearAroundLZ)) return false;

			return ((MissionClearAroundLZ)another).landingZone == this.landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.ClearAroundLZ"), landingZone.Alias);
		}

		/// <summary>
		/// Gives the zone position as the single grid position for GetMapGridText.
		/// </summary>
		public override List<Vector3> GetMapGridPositions()
		{
			return new List<Vector3>() { landingZone.transform.position };
		}
	}
	public class MissionResupply : SandboxMission
	{
		public LandingZone landingZone;

		public MissionResupply(LandingZone lz)
		{
			MissionType = MISSION_RESUPPLY_LZ;
			CheckCompletionRegulary = true;
			landingZone = lz;
		}
		public MissionResupply(Hashtable hash, MissionMaster master)
		{
			LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

			landingZone = lz;
			MissionType = MISSION_RESUPPLY_LZ;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("lz", landingZone.name);
			return hashtable;
		}

		public override void Prepare(MissionMaster master)
		{
		}

		public override bool IsCompleted(MissionMaster master)
		{
			// Needs both ownership and a soldier percent of exactly 100.
			return landingZone.team == master.PlayerTeam && landingZone.GetSoldierPercent() == 100;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionResupply)) return false;

			return ((MissionResupply)another).landingZone == this.landingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.Resupply"), landingZone.Alias);
		}
	}
	/// <summary>
	/// A timed hold: success is judged only once the deadline passes, failure as soon as the enemy
	/// takes the zone before it.
	/// </summary>
	public class MissionHoldLZ : SandboxMission
	{
		public LandingZone landingZone;

		/// <summary>
		/// Sets the deadline to 300 seconds directly, bypassing SetDeadline; the 240 floor applies
		/// only to later SetDeadline calls.
		/// </summary>
		public MissionHoldLZ(LandingZone lz)
		{
			MissionType = MISSION_HOLD_LZ;
			minimumDeadline = 240f;
			deadline = Time.time + 300f;

			landingZone = lz;
		}
		/// <summary>
		/// Sets no deadline; UnpackNetworkMission assigns it from "d" after construction.
		/// </summary>
		public MissionHoldLZ(Hashtable hash, MissionMaster master)
		{
			LandingZone lz = Battlefield.GetLandingZone((string)hash["lz"]);

			landingZone = lz;
			minimumDeadline = 240f;
			MissionType = MISSION_HOLD_LZ;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("lz", landingZone.name);
			return hashtable;
		}

		/// <summary>
		/// Only a ConvoyZone triggers attacks: each enemy zone returned by GetAllEnemyCZs that is
		/// itself a ConvoyZone sends an attack convoy at it, and the returned vehicle ids are not
		/// kept.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			if (landingZone is ConvoyZone)
			{
				ConvoyZone cz = (ConvoyZone)landingZone;

				UnityEngine.Debug.Log("launching attack from all enemies of " + cz.name + ", total of " + cz.GetAllEnemyCZs(false, false).Count);

				foreach (LandingZone attackFrom in cz.GetAllEnemyCZs(false, false))
				{
					if (attackFrom is ConvoyZone)
					{
						UnityEngine.Debug.Log("producing convoy from " + attackFrom.name);
						((ConvoyZone)attackFrom).ProduceAttackConvoyTo(cz, null ,0);
					}
				}
			}
		}

		/// <summary>
		/// Before the deadline this is always false; at or after it, the result depends only on who
		/// owns the zone.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			if (Time.time >= (float)deadline)
				return landingZone.team == master.PlayerTeam;

			return false;
		}

		/// <summary>
		/// Enemy ownership counts as failure up to and including the deadline moment.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			if (landingZone.team == master.EnemyTeam && Time.time <= (float)deadline)
				return true;

			return false;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionHoldLZ)) return false;

			return ((MissionHoldLZ)another).landingZone == this.landingZone;

		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.HoldLZ"), landingZone.Alias);
		}

	}
	/// <summary>
	/// Completes when every vehicle of one attack convoy on a defended zone is gone.
	/// </summary>
	public class MissionStopSingleAttack : SandboxMission
	{
		/// <summary>
		/// Filled by Prepare when attackingZone is a ConvoyZone, or from "tl" when unpacked; the
		/// local constructor does not set it.
		/// </summary>
		public List<int> targetList;
		protected LandingZone defensiveZone;
		protected LandingZone attackingZone;

		public MissionStopSingleAttack(LandingZone lz, LandingZone fromLZ)
		{
			MissionType = MISSION_STOP_SINGLE_ATTACK;
			minimumDeadline = 240f;
			CheckCompletionRegulary = true;

			defensiveZone = lz;
			attackingZone = fromLZ;
		}
		/// <summary>
		/// Reads "de", "at" and "tl"; "tl" must be an int[] as written by PrepareForNetwork.
		/// </summary>
		public MissionStopSingleAttack(Hashtable hash, MissionMaster master)
		{
			LandingZone defensizeZone = Battlefield.GetLandingZone((string)hash["de"]);
			LandingZone attackingZone = Battlefield.GetLandingZone((string)hash["at"]);
			List<int> targetList = new List<int>((int[])hash["tl"]);

			this.defensiveZone = defensizeZone;
			this.attackingZone = attackingZone;
			this.targetList = targetList;
			this.MissionType = MISSION_STOP_SINGLE_ATTACK;
			this.minimumDeadline = 240f;
			this.CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("de", defensiveZone.name);
			hashtable.Add("at", attackingZone.name);
			hashtable.Add("tl", targetList.ToArray());

			return hashtable;
		}

		/// <summary>
		/// Under a COINMissionMaster the free vehicle fortify positions at the defended zone for
		/// the enemy team decide how many outpost entries are created and passed along with the
		/// convoy; other masters pass null.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			if (attackingZone is ConvoyZone)
			{
				ConvoyZone cz = (ConvoyZone)attackingZone;

				if( master is COINMissionMaster)
				{
					int free = Battlefield.GetAmountOfFreeVehicleFortifyPositions(defensiveZone, master.EnemyTeam);
					List<string> outposts = ((COINMissionMaster)master).CreateOutpostConvoy(free);

					targetList = cz.ProduceAttackConvoyTo(defensiveZone, outposts, 0);
				}
				else
					targetList = cz.ProduceAttackConvoyTo(defensiveZone, null, 0);

			}
		}

		/// <summary>
		/// Vehicles missing from Battlefield count as destroyed; an empty list completes at once.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			foreach (int id in targetList)
			{
				Vehicle v = Battlefield.GetVehicle(id);
				if (v != null && !v.IsDead())
					return false;
			}

			return true;
		}

		/// <summary>
		/// Losing the defended zone to the enemy before the deadline fails the mission.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			if (defensiveZone.team == master.EnemyTeam && Time.time <= (float)deadline)
				return true;

			return false;
		}
		/// <summary>
		/// Equality compares both zones only, not the target vehicles.
		/// </summary>
		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionStopSingleAttack)) return false;

			return ((MissionStopSingleAttack)another).defensiveZone == this.defensiveZone && ((MissionStopSingleAttack)another).attackingZone == this.attackingZone;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.StopAttack"), defensiveZone.Alias, attackingZone.Alias);
		}
	}
	/// <summary>
	/// The player must help a friendly convoy take a zone: success needs the zone owned and a
	/// convoy vehicle still alive.
	/// </summary>
	public class MissionSupportVehicleAttack : SandboxMission
	{
		protected LandingZone attackFrom;
		protected LandingZone attackOn;
		public List<int> vehiclesToSupport;

		public MissionSupportVehicleAttack(LandingZone from, LandingZone to)
		{
			MissionType = MISSION_SUPPORT_VEHICLE_ATTACK;

			minimumDeadline = 240f;
			CheckCompletionRegulary = true;

			attackFrom = from;
			attackOn = to;
		}
		public MissionSupportVehicleAttack(Hashtable hash, MissionMaster master)
		{
			LandingZone from = Battlefield.GetLandingZone((string)hash["fr"]);
			LandingZone to = Battlefield.GetLandingZone((string)hash["on"]);
			List<int> vehicles = new List<int>((int[])hash["vs"]);

			attackFrom = from;
			attackOn = to;
			vehiclesToSupport = vehicles;

			MissionType = MISSION_SUPPORT_VEHICLE_ATTACK;
			minimumDeadline = 240f;
			CheckCompletionRegulary = true;
		}

		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("vs", vehiclesToSupport.ToArray());
			hashtable.Add("fr", this.attackFrom.name);
			hashtable.Add("on", this.attackOn.name);

			return hashtable;
		}

		/// <summary>
		/// The convoy ids become the vehicles to support; non-ConvoyZone origins leave the list
		/// unset.
		/// </summary>
		public override void Prepare(MissionMaster master)
		{
			if (this.attackFrom is ConvoyZone)
			{
				ConvoyZone from = (ConvoyZone)attackFrom;
				vehiclesToSupport = from.ProduceAttackConvoyTo(attackOn, null, 0);
			}
		}

		/// <summary>
		/// Completion needs both player ownership of the target zone and at least one living,
		/// present convoy vehicle.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			if (this.attackOn.team == master.PlayerTeam)
			{
				foreach (int id in vehiclesToSupport)
				{
					Vehicle v = Battlefield.GetVehicle(id);
					if (v != null && !v.IsDead())
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Fails as soon as no listed vehicle is alive or present; an empty list fails immediately.
		/// </summary>
		public override bool IsFailedAlready(MissionMaster master)
		{
			bool oneAlive = false;
			foreach (int id in vehiclesToSupport)
			{
				Vehicle v = Battlefield.GetVehicle(id);
				if (v != null && !v.IsDead())
				{
					oneAlive = true;
					break;
				}
			}

			return !oneAlive;
		}

		public override bool IsEqual(SandboxMission another)
		{
			if (!(another is MissionSupportVehicleAttack)) return false;

			return ((MissionSupportVehicleAttack)another).attackFrom == this.attackFrom && ((MissionSupportVehicleAttack)another).attackOn == this.attackOn;
		}

		public override string GetTaskString()
		{
			return string.Format(Localization.Get("Sandbox.Mission.SupportConvoy"), attackFrom.Alias, attackOn.Alias);
		}
	}
	public partial class MissionStopConvoy : SandboxMission
	{
		private LandingZone convoyFrom;
		private LandingZone convoyTo;
		public List<int> targetList = new List<int>();

		/// <summary>
		/// Set when the origin zone is no longer enemy-held at the delayed start; it is not part of
		/// the network payload.
		/// </summary>
		private bool wonBeforeStart = false;

		/// <summary>
		/// The convoy is launched 50 seconds after creation by PerformDelayedStart, not by Prepare,
		/// so targetList starts empty.
		/// </summary>
		public MissionStopConvoy(LandingZone from, LandingZone to)
		{
			MissionType = MISSION_STOP_CONVOY;
			CheckCompletionRegulary = true;
			convoyFrom = from;
			convoyTo = to;

			minimumDeadline = 180f;
			delayedStartTime = Time.time + 50;
		}
		/// <summary>
		/// Reads "fr", "to" and "tl"; "tl" must be present as an int[] even before the start.
		/// </summary>
		public MissionStopConvoy(Hashtable hash, MissionMaster master)
		{
			LandingZone from = Battlefield.GetLandingZone((string)hash["fr"]);
			LandingZone to = Battlefield.GetLandingZone((string)hash["to"]);
			List<int> vehicles = new List<int>((int[])hash["tl"]);

			convoyFrom = from;
			convoyTo = to;
			targetList = vehicles;

			this.minimumDeadline = 180f;
			this.delayedStartTime = Time.time + 50;
			this.MissionType = MISSION_STOP_CONVOY;
			this.CheckCompletionRegulary = true;

			// A "delay" key means the sender already started the convoy, so the targets are taken
			// from the data, the start is marked done and its time is put 2 seconds in the past so
			// IsDelayedStartTime stays false.
			if (this.HasDelayedStart() && hash.ContainsKey("delay"))
			{
				DelayedStartReceiveData(hash);
				this.DelayedStartPerformed = true;
				this.delayedStartTime = Time.time - 2;
			}
		}

		/// <summary>
		/// "delay" and the start data are included only after the delayed start has happened.
		/// </summary>
		public override Hashtable PrepareForNetwork()
		{
			Hashtable hashtable = GetMissionHashtable("new");

			hashtable.Add("tl", this.targetList.ToArray());
			hashtable.Add("fr", this.convoyFrom.name);
			hashtable.Add("to", this.convoyTo.name);

			if (this.HasDelayedStart() && this.DelayedStartPerformed)
			{
				hashtable.Add("delay", true);
				DelayedStartSaveData(hashtable);
			}

			return hashtable;
		}

		public override void Prepare(MissionMaster master)
		{
		}


		/// <summary>
		/// Opts this mission into the delayed start checks of the base class.
		/// </summary>
		public override bool HasDelayedStart()
		{
			return true;
		}

		/// <summary>
		/// Launches the convoy only if the origin is a ConvoyZone still held by the enemy; if it is
		/// not enemy-held the mission counts as won. The start is marked done in every case.
		/// </summary>
		public override void PerformDelayedStart(MissionMaster master)
		{
			if (convoyFrom is ConvoyZone)
			{
				if (convoyFrom.team != master.EnemyTeam)
				{
					wonBeforeStart = true;
				}
				else
				{
					ConvoyZone cz = (ConvoyZone)convoyFrom;
					targetList = cz.ProduceAttackConvoyTo(this.convoyTo, null, 0);
				}
			}

			DelayedStartPerformed = true;
		}

		/// <summary>
		/// Uses the indexer rather than Add because PrepareForNetwork has already added "tl", and
		/// Hashtable.Add throws on a duplicate key.
		/// </summary>
		public override void DelayedStartSaveData(Hashtable data)
		{
			data["tl"] = this.targetList.ToArray();
		}

		/// <summary>
		/// Replaces the whole target list with the received array.
		/// </summary>
		public override void DelayedStartReceiveData(Hashtable data)
		{
			this.targetList = new List<int>((int[])data["tl"]);
		}

		/// <summary>
		/// An early win completes at once and nothing completes before the start. After that, every
		/// target must be missing or dead, so an empty list completes immediately.
		/// </summary>
		public override bool IsCompleted(MissionMaster master)
		{
			if (wonBeforeStart) return true;
			if (!this.DelayedStartPerformed) return false;

			foreach (int id in this.targetList)
			{
				Vehicle v = Battlefield.GetVehicle(id);
				if (v != null && !v.IsDead())
					return false;
			}

			return true;
		}
	}
}
