/*
 * Keeps the local player's record of one combat in static state: StartCombat clears it, and the
 * combat end screen reads it back later. Callers pass typed Event objects to AddEvent. AddEvent
 * merges streaks and repeated entries, records crashes for the tactical map, queues the entries
 * that are not silent, and passes each event to SaveEvent. SaveEvent turns an event into a Photon
 * Hashtable with a numeric stat id under key 0 and sends it through PhotonStarter. Rewards and
 * awards arrive as two-int arrays in ReceiveReward and ReceiveAward. These update the point
 * totals, the HUD messages and the progress of promoted awards. Time-windowed lists of kill
 * timestamps detect kill series.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using ExitGames.Client.Photon;
using ServerCommon.DataClasses;
using ServerCommon.Utility;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/*
 * Note: to make this serialization work, everything must be public.
 */
[Serializable]
public static class CombatLog
{
	/// <summary>
	/// Base of every log entry. The parameterless constructor copies the model last set by a
	/// SortieStart passing through AddEvent, so it stays null until a SortieStart has been added.
	/// </summary>
	[Serializable]
	public class Event
	{
		public string heli;

		public Event() {
			heli = CombatLog.lastHelicopterModel;
		}

		public Event(string mo) {
			heli = mo;
		}
	}
	
	/// <summary>
	/// AddEvent still passes these to SaveEvent for stats but never puts them in the visible queue.
	/// </summary>
	[Serializable]
	public abstract class SilentEvent : Event
	{
		protected SilentEvent(){}
	}
	
	/// <summary>
	/// The parameterless form marks the model as "unknown". AddEvent copies heli into
	/// lastHelicopterModel and helimodels.
	/// </summary>
	[Serializable]
	public class SortieStart : Event
	{
		public SortieStart() {
			heli = "unknown";
		}

		public SortieStart(string mo) : base(mo){}
	}
	
	/// <summary>
	/// SaveEvent sends the low-health-return stat only when healthLeft is in (0, 20]. The
	/// SortieEnd(0) that AddEvent adds after a Shotdown or Crash never qualifies.
	/// </summary>
	[Serializable]
	public class SortieEnd : Event
	{
		public float healthLeft;
		
		public SortieEnd (float h) {
			healthLeft = h;
		}
	}

	/// <summary>
	/// SaveEvent maps Guns, Rocket and MissileOrAtgm to the DT_FRAG_* detail codes. NonEssential
	/// sends nothing.
	/// </summary>
	[Serializable]
	public enum ShotdownType { NonEssential = 0, Guns = 1, Rocket = 2, MissileOrAtgm = 3}
	
	/// <summary>
	/// SaveEvent sends killerId under key 1 whenever it sends a save for one of these subclasses.
	/// </summary>
	[Serializable]
	public abstract class KilledByEvent : Event
	{
		public int killerId;

		public KilledByEvent (int k){
			killerId = k;
		}
	}

	[Serializable]
	public class Shotdown : KilledByEvent
	{
		public ShotdownType killType;

		public Shotdown (int k, ShotdownType kt) : base(k) {
			killType = kt;
		}
	}

	[Serializable]
	public class ShotdownAssist : KilledByEvent
	{
		public ShotdownAssist (int k) : base(k) {}
	}

	[Serializable]
	public class FraggedByManpad : KilledByEvent
	{
		public FraggedByManpad (int k) : base(k) {}
	}

	[Serializable]
	public class FraggedByRPG : KilledByEvent
	{
		public FraggedByRPG (int k) : base(k) {}
	}

	[Serializable]
	public class FraggedByAA : KilledByEvent
	{
		public FraggedByAA (int k) : base(k) {}
	}

	[Serializable]
	public class FraggedByDoorgunner : KilledByEvent
	{
		public FraggedByDoorgunner (int k) : base(k) {}
	}

	/// <summary>
	/// This is the only event that ProcessEventForTacticalHistory places on the map. AddEvent
	/// follows it with a SortieEnd(0).
	/// </summary>
	[Serializable]
	public class Crash : Event
	{}

	/// <summary>
	/// This is not a KilledByEvent, so SaveEvent handles it in its own branch. It is saved only
	/// when PhotonStarter reports the killer as not friendly.
	/// </summary>
	[Serializable]
	public class SnipedByATGM : Event
	{
		public int killerId;
		
		public SnipedByATGM (int k) {
			killerId = k;
		}	
	}

	[Serializable]
	public class ResupplyAtBase : Event
	{}

	/// <summary>
	/// amount starts at 1. AddEvent raises it when the next deployment has the same type, so one
	/// entry covers a run of consecutive deploys.
	/// </summary>
	[Serializable]
	public class SoldierDeployed : Event
	{
		public int type;
		public int amount;
		
		public SoldierDeployed (int t) {
			type = t;
			amount = 1;
		}
	}

	[Serializable]
	public class Capture : Event
	{}

	[Serializable]
	public class Recapture : Event
	{}

	[Serializable]
	public class Resupply : Event
	{}

	/// <summary>
	/// amount counts a streak: AddEvent increments it on the last queued frag when another frag of
	/// the same runtime type arrives. SaveEvent's branches read wasPainted and byDoorgunner.
	/// </summary>
	[Serializable]
	public class Frag : Event
	{
		public int team;
		public int amount = 1;
		public bool wasPainted;
		public bool byMortar;
		public bool byDoorgunner;

		public Frag (int t) {
			team = t;
		}
	}

	/// <summary>
	/// SaveEvent maps soldierType 1, 2 and 5 to LS_FRAG_MANPAD, LS_FRAG_RPG and LS_FRAG_HMG, and
	/// any other type to LS_FRAG_SOLDIER. shotFromGround stops the friendly-fire save.
	/// </summary>
	[Serializable]
	public class FragSoldier : Frag
	{
		public int soldierType;
		public bool shotFromGround;

		public FragSoldier(int t, int type, bool fromGround = false) : base(t) {
			soldierType = type;
			shotFromGround = fromGround;
		}
	}

	[Serializable]
	public class FragAA : Frag
	{
		public FragAA(int t) : base(t){}
	}

	[Serializable]
	public class FragMortar : Frag
	{
		public FragMortar(int t) : base(t){}
	}

	/// <summary>
	/// For enemy vehicles, SaveEvent counts vehicleMaxHealth of 200 or more as heavy. For friendly
	/// vehicles, more than 500 is reported as a lander.
	/// </summary>
	[Serializable]
	public class FragVehicle : Frag
	{
		public float vehicleMaxHealth;
		public int byDeployedUnitType = -1; //-1 none, 0 missileman, 1 hatman, 2 rpgman, 3 mortarman
		public bool nearEnemyLZ;

		public FragVehicle(int t, float h, int bydep, bool nearenem = false) : base(t){
			vehicleMaxHealth = h;
			byDeployedUnitType = bydep;
			nearEnemyLZ = nearenem;
		}

		public bool ByDeployedUnit { 
			get { return byDeployedUnitType != -1; }
		}

		public bool ByMortar { 
			get { return byDeployedUnitType == 3; }
		}

		public bool ByRPG {
			get {
				return byDeployedUnitType == 2;
			}
		}
	}

	[Serializable]
	public class FragByTroops : Frag
	{
		public FragByTroops (int t) : base(t){}
	}

	/// <summary>
	/// This derives from Event, not Frag, so AddEvent never merges it into a streak. A
	/// HealthPercent from 0 to 5 inclusive adds the low-HP frag stat.
	/// </summary>
	[Serializable]
	public class FragHelicopter : Event
	{
		public int team;
		public string model;
		public float HealthPercent;
		public bool doorgunnerDidIt;
		public bool shotComeFromGround;

		public FragHelicopter (int t, string m, float hpercent, bool byDoorgunner = false, bool shotFromGround = false) {
			team = t;
			model = m;
			HealthPercent = hpercent;
			doorgunnerDidIt = byDoorgunner;
			shotComeFromGround = shotFromGround;
		}
	}
	
	/// <summary>
	/// SaveEvent sends supplier under key 1 with LS_MORTAR_SUPPORT.
	/// </summary>
	[Serializable]
	public class MortarFragSupply : Event
	{
		public int supplier;
		
		public MortarFragSupply (int supplierId) {
			supplier = supplierId;
		}
	}
	
	/// <summary>
	/// ATGMLaunch and ATGMDone only move the atgmKillSerieAttempt / atgmKillSerie state in
	/// SaveEvent. They send nothing.
	/// </summary>
	[Serializable]
	public class ATGMLaunch : SilentEvent
	{}

	[Serializable]
	public class ATGMDone : SilentEvent
	{}
	
	/// <summary>
	/// SaveEvent reads only vehicleTeam. The kill counts toward the ATGM series and stats only when
	/// that team differs from the player's.
	/// </summary>
	[Serializable]
	public class ATGMGroundKill : SilentEvent
	{
		public float vehicleMaxHealth;
		public float atgmDamageInduced;
		public int vehicleTeam;

		public ATGMGroundKill (float max, float dam, int vehTeam) {
			vehicleMaxHealth = max;
			atgmDamageInduced = dam;
			vehicleTeam = vehTeam;
		}
	}

	/// <summary>
	/// SaveEvent always sends LS_ENEMY_PAINTED. The subclass picks the DT_PAINTED_* detail, but
	/// only when unitTeam is the enemy team.
	/// </summary>
	[Serializable]
	public class PaintedUnit : SilentEvent
	{
		public int unitTeam;

		public PaintedUnit(int team)
		{
			unitTeam = team;
		}
	}

	[Serializable]
	public class PaintedVehicle : PaintedUnit
	{
		public PaintedVehicle(int team) : base(team)
		{
		}
	}

	[Serializable]
	public class PaintedSoldier : PaintedUnit
	{
		public PaintedSoldier(int team) : base(team)
		{
		}
	}

	[Serializable]
	public class PaintedPosition : PaintedUnit
	{
		public PaintedPosition(int team) : base(team)
		{}
	}

	[Serializable]
	public class PaintedMortar : PaintedUnit
	{
		public PaintedMortar(int team) : base(team)
		{}
	}

	/// <summary>
	/// A plain PaintedKill with no subclass makes SaveEvent return without sending anything.
	/// </summary>
	[Serializable]
	public class PaintedKill : SilentEvent
	{
		public PaintedKill()
		{
		}
	}

	[Serializable]
	public class PaintedVehicleKill : PaintedKill
	{
		public PaintedVehicleKill()
		{
		}
	}

	[Serializable]
	public class PaintedSoldierKill : PaintedKill
	{
		public PaintedSoldierKill()
		{
		}
	}
	
	[Serializable]
	public class PaintedPositionKill : PaintedKill
	{
		public PaintedPositionKill()
		{
		}
	}
	
	/// <summary>
	/// SaveEvent sends LS_AVOIDED_MISSILE_SERIE once per event, whatever howManyTimes holds.
	/// </summary>
	[Serializable]
	public class AvoidedMissile : SilentEvent
	{
		public int howManyTimes;
		
		public AvoidedMissile (int hmt) {
			howManyTimes = hmt;
		}
	}



	/// <summary>
	/// AddEvent adds amount onto a PointsReceived that is directly before it in the queue instead
	/// of queuing a new entry.
	/// </summary>
	[Serializable]
	public class PointsReceived : Event
	{
		public int amount;
		
		public PointsReceived (int am) {
			amount = am;
		}
	}
	
	/// <summary>
	/// SaveEvent attaches the sandbox difficulty minus one, floored at zero, as the detail.
	/// </summary>
	[Serializable]
	public class CooperativeTaskDone : Event
	{
		public CooperativeTaskDone()
		{
		}
	}

	/// <summary>
	/// A helperId of 0 makes SaveEvent skip the save.
	/// </summary>
	[Serializable]
	public class FieldRepairDone : SilentEvent
	{
		public int helperId;

		public FieldRepairDone(int thankPlayerId) {
			helperId = thankPlayerId;
		}
	}

	/// <summary>
	/// One Steam inventory item reported by SteamItemsReceived: the table key becomes itemDef and
	/// the value becomes itemId.
	/// </summary>
	[Serializable]
	public class ReceivedSteamItem
	{
		public string itemDef;
		public string itemId;

		public ReceivedSteamItem(string def, string id) {
			itemDef = def;
			itemId = id;
		}
	}
	
	/// <summary>
	/// events is null when nothing was pending at the time RecordHeloMovement took the snapshot.
	/// </summary>
	[Serializable]
	public class TacticalSnapshot
	{
		public HeloMovement movement;
		public List<TacticalEvent> events;
	}

	[Serializable]
	public class TacticalEvent
	{
		public Event what;
		public Vector3 where;
	}
	
	[Serializable]
	public struct HeloMovement
	{
		public float time;
		public Vector3 position;
		public float direction;
	}

	/// <summary>
	/// Captured once in StartCombat from the HUD map and the loaded map name, so the end screen can
	/// draw the history even after the map changes.
	/// </summary>
	[Serializable]
	public struct LastMapDetails
	{
		public string Mapname;
		public Rect MapBounds;
	}

	private static LastMapDetails lastMapDetails;
	private static List<TacticalSnapshot> tacticalHistory = new List<TacticalSnapshot>();
	/// <summary>
	/// Visible log read by the end screen. Silent events and merged duplicates never enter it.
	/// </summary>
	private static Queue<Event> events = new Queue<Event>();
	private static List<string> helimodels = new List<string>();
	/// <summary>
	/// Set by AddEvent on each SortieStart. StartCombat does not reset it, so it carries over
	/// between combats.
	/// </summary>
	private static string lastHelicopterModel;

	/// <summary>
	/// Keyed by award id. StartCombat refills this, and the matching progress entries start at zero
	/// so SaveReceivedReward can index them directly.
	/// </summary>
	private static Dictionary<int,AwardCriteria> promotedAwards = new Dictionary<int,AwardCriteria>();
	private static Dictionary<int,int> promotedAwardsProgress = new Dictionary<int,int>();
	
	//the two current history/mission booleans are true as soon
	//as one combat end and is on screen, these are set to false at the next start combat
	private static bool missionLog = false;
	private static bool historicLog = false;
	/// <summary>
	/// Set only when the combat is historic. GetLastHistoricCampaign checks historicLog before
	/// returning it.
	/// </summary>
	private static GameData.HistoricCampaign lastHistoricCampaign;
	private static List<AwardCriteria> awards = new List<AwardCriteria>();
	private static bool newRankAcquired = false;

	/// <summary>
	/// Tactical events collected since the last snapshot. RecordHeloMovement attaches them to its
	/// snapshot, then clears this list.
	/// </summary>
	private static List<TacticalEvent> tacticalEventsForNextSnapshot = new List<TacticalEvent>();
	private static List<ReceivedSteamItem> receivedItems = new List<ReceivedSteamItem>();

	/// <summary>
	/// True while the queue holds entries. Nothing shown here dequeues it, so it stays true until
	/// the next StartCombat.
	/// </summary>
	public static bool IsUnread()
	{
		return (events.Count > 0);
	}
	
	/// <summary>
	/// Must run before a combat's events arrive. It reads IngameHUD.Ref and PhotonLauncher.Ref, so
	/// both must already exist. It clears the per-combat collections, totals and reward counts, and
	/// records the mode flags and the map bounds.
	/// </summary>
	public static void StartCombat()
	{
		newRankAcquired = false;
		tacticalHistory.Clear();
		tacticalEventsForNextSnapshot.Clear();
		lastMapDetails = new LastMapDetails() { 
			MapBounds = IngameHUD.Ref.MapHUD.GetMapBounds(), 
			Mapname = PhotonLauncher.Ref.LoadedMapName
		};
		events.Clear();
		helimodels.Clear();
		awards.Clear();
		receivedItems.Clear();
		NegativeReward = 0;
		LatestReward = 0;
		CombatPointsEarned = 0;
		ReceivedRewards.Clear();

		historicLog = PlayerData.IsHistoric;
		missionLog = PlayerData.IsMission;
		if(historicLog) {
			lastHistoricCampaign = PlayerData.HistoricSettings.campaign;
		}

		// Each promoted award gets a progress counter of 0, matching the key set
		// SaveReceivedReward later indexes.
		promotedAwards = GameData.GetPromotionAwardsWithCriteria();
		promotedAwardsProgress.Clear();
		if(promotedAwards.Count > 0) {
			foreach(KeyValuePair<int,AwardCriteria> pair in promotedAwards) {
				promotedAwardsProgress.Add(pair.Key, 0);
			}
		}
		// ClearSaves resets the helicopter streak and the ATGM series. The doorgunner, vehicle and
		// ATGM timestamp lists are kept.
		ClearSaves();
	}

	public static bool IsLogFromHistoric() 
	{
		return historicLog;
	}

	public static bool IsLogFromMission() 
	{
		return missionLog;
	}

	/// <summary>
	/// Returns null for a combat that was not historic.
	/// </summary>
	public static GameData.HistoricCampaign GetLastHistoricCampaign() 
	{
		if(historicLog) {
			return lastHistoricCampaign;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the live queue itself, so any change a caller makes alters the log.
	/// </summary>
	public static Queue<Event> GetLatestCombatResult()
	{
		return events;
	}

	public static List<TacticalSnapshot> GetTacticalHistory()
	{
		return tacticalHistory;
	}

	public static LastMapDetails GetLatestMapBounds()
	{
		return lastMapDetails;
	}

	/// <summary>
	/// Returns how many rewards with this event id arrived this combat, or 0 when there were none.
	/// </summary>
	public static int GetReceivedReward(int eventId)
	{
		int count = 0;
		ReceivedRewards.TryGetValue(eventId, out count);
		return count;
	}

	public static int GetLatestPointsEarned()
	{
		return LatestReward;
	}

	/// <summary>
	/// Medals are the awards whose Type is "medal". GetLatestCombatStripes selects "ribbon" the
	/// same way.
	/// </summary>
	public static List<int> GetLatestCombatMedals()
	{
		List<int> medals = awards.FindAll(a => (a.Type == "medal")).ConvertAll<int>(a => a.AwardId);
		return medals;
	}

	public static List<int> GetLatestCombatStripes()
	{
		List<int> stripes = awards.FindAll(a => (a.Type == "ribbon")).ConvertAll<int>(a => a.AwardId);
		return stripes;
	}

	public static bool IsAwardEarnedInCombat(int awardId)
	{
		return awards.Exists(a => a.AwardId == awardId);
	}

	public static List<string> GetHeliModelsUsedSoFar()
	{
		return helimodels;
	}

	public static bool IsNewRankAcquired()
	{
		return newRankAcquired;
	}

	public static void NewRankAcquired()
	{
		newRankAcquired = true;
	}

	/// <summary>
	/// The pending events are copied into a new list so that clearing the pending list below does
	/// not empty the stored snapshot. Only position and direction are filled in.
	/// </summary>
	public static void RecordHeloMovement(Vector3 pos, float dir)
	{
		List<TacticalEvent> events = null;
		if(tacticalEventsForNextSnapshot.Count > 0) {
			events = new List<TacticalEvent>(tacticalEventsForNextSnapshot);
		}
		tacticalHistory.Add(new TacticalSnapshot() {
			movement = new HeloMovement() {
				position = pos,
				direction = dir
			},
			events = events
		});
		tacticalEventsForNextSnapshot.Clear();
	}
	
	/// <summary>
	/// Only a Crash is placed, at the local helicopter's current centre. Other event types add
	/// nothing to the tactical history.
	/// </summary>
	private static void ProcessEventForTacticalHistory(Event ev)
	{
		if(ev is Crash) {
			tacticalEventsForNextSnapshot.Add(new TacticalEvent() {
				what = ev,
				where = PhotonLauncher.Ref.CurrentLocalHelicopter.GetCenterPosition()
			});
		}
	}

	/// <summary>
	/// Every key and value is cast to string, so other types throw. The LOOT achievement check runs
	/// even when the table is empty.
	/// </summary>
	public static void SteamItemsReceived(Hashtable itemInfo)
	{
		foreach(DictionaryEntry entry in itemInfo) {
			receivedItems.Add(new ReceivedSteamItem((string)entry.Key, (string)entry.Value));
			Debug.Log("CombatLog: Received Steam item " + (string)entry.Key + " with id " + (string)entry.Value);
		}

		Singleton<AchievementsManager>.Instance.CheckAndSetAchieved(AchievementsManager.Achievement.LOOT);
	}

	public static bool AnySteamItemsReceived()
	{
		return receivedItems.Count > 0;
	}

	public static List<ReceivedSteamItem> GetSteamItems()
	{
		return receivedItems;
	}

	/// <summary>
	/// Expects exactly [awardId, points] and ignores any other shape. The new award is added, then
	/// every award whose Name equals its PreviousStage is removed, so only the highest stage stays
	/// listed. For example, a second-stage award removes the earlier first-stage entry.
	/// </summary>
	public static void ReceiveAward(int[] awardAndPoints)
	{
		if(awardAndPoints == null || awardAndPoints.Length != 2) {
			return;
		}
		int awardId = awardAndPoints[0];
		int points = awardAndPoints[1];

		AwardCriteria award = GameData.GetAward(awardId);
		LatestReward += points;
		awards.Add(award);
		awards.RemoveAll((AwardCriteria a) => { return award.PreviousStage == a.Name; });
		IngameHUD.Ref.Frags.AddAwardReceivedMessage(points, award.Name, points > 0);
		if(points != 0) {
			CombatPointsEarned += points;
			// Example: a total of 10 and an award worth -15 gives -5, which is floored to 0 before
			// the HUD update.
			if(CombatPointsEarned < 0) {
				CombatPointsEarned = 0;
			}
			EarnedPointsHUD.UpdateAmountGlobal(CombatPointsEarned);
		}
		Singleton<AchievementsManager>.Instance.AwardReceived(awardId);
	}

	/// <summary>
	/// Running point total shown by EarnedPointsHUD, never below zero.
	/// </summary>
	private static int CombatPointsEarned = 0;
	private static int LatestReward = 0;
	/// <summary>
	/// Counts how many rewards were received per event id. StartCombat clears it, and
	/// SaveReceivedReward compares it against award criteria.
	/// </summary>
	private static Dictionary<int, int> ReceivedRewards = new Dictionary<int, int>();
	//-30 is bad. after it, you are kicked out.
	private static int NegativeReward = 0;

	/// <summary>
	/// Expects exactly [eventId, points]. The count is saved first, so the partial-progress check
	/// already includes this reward. Negative points also add to NegativeReward. For example, -20
	/// and then -15 gives -35, which is below -30, so the local actor gets a teamkill strike and
	/// the sum restarts at 0. A sum of exactly -30 does not trigger it.
	/// </summary>
	public static void ReceiveReward(int[] rewardAndPoints)
	{
		if(rewardAndPoints == null || rewardAndPoints.Length != 2) {
			return;
		}
		int eventId = rewardAndPoints[0];
		int points = rewardAndPoints[1];
		
		SaveReceivedReward(eventId, points);
		LatestReward += points;
		if (LatestReward < 0){
			LatestReward = 0;
		}
		
		// A zero-point reward shows a HUD message only for ids in LocalPositiveRewards, and that
		// message is passed false instead of true.
		if (points == 0) {
			if(LocalPositiveRewards.Contains(eventId)) {
				IngameHUD.Ref.Frags.AddRewardReceivedMessage(points, eventId, false);
			}
		} else if (points > 0) {
			IngameHUD.Ref.Frags.AddRewardReceivedMessage(points, eventId, true);
		} else if (points < 0){
			IngameHUD.Ref.Frags.AddNegativeRewardReceivedMessage(points, eventId, true);
			NegativeReward += points;
		}
		if(points != 0) {
			CombatPointsEarned += points;
			if(CombatPointsEarned < 0) {
				CombatPointsEarned = 0;
			}
			EarnedPointsHUD.UpdateAmountGlobal(CombatPointsEarned);
		}
		if(NegativeReward < -30){
			PhotonStarter.Ref.StrikeTeamkill(Battlefield.ActorId());
			NegativeReward = 0;
		}
		Singleton<AchievementsManager>.Instance.EventReceived(eventId, false);
	}

	/// <summary>
	/// For each promoted award whose criteria include this event, progress rises once when the
	/// received count equals the criterion's Amount exactly. Progress is capped at PartialAmount,
	/// or at 1 when PartialAmount is 0. Find returns only the first matching criterion. Example:
	/// Amount 3 and PartialAmount 0. The third reward of that event moves progress from 0 to 1. The
	/// fourth reward does nothing, because 4 is not 3.
	/// </summary>
	private static void SaveReceivedReward(int eventId, int points)
	{
		if(ReceivedRewards.ContainsKey(eventId)) {
			ReceivedRewards[eventId]++;
		} else {
			ReceivedRewards.Add(eventId, 1);
		}
		//progress towards criteria for promoting combat personalized stripes
		// show any progress they earned to the local player
		if(promotedAwards.Count > 0) {
			foreach(KeyValuePair<int, AwardCriteria> pair in promotedAwards) {
				int awardId = pair.Key;
				AwardCriteria award = pair.Value;
				StatEventAmount stat = award.Criteria.Find((StatEventAmount cr) => { return cr.Event == eventId; });
				if(stat != null) {
					int progressBefore = promotedAwardsProgress[awardId];
					int statEventAmount = award.PartialAmount > 0 ? award.PartialAmount : 1;
					if(progressBefore < statEventAmount && stat.Amount == ReceivedRewards[eventId]) {
						promotedAwardsProgress[awardId]++;
						// also check requiredAwards and adjust to these as partial amounts
						int progress = promotedAwardsProgress[awardId];
						// The displayed total adds one per required award, and progress adds one
						// per required award already met. Example: PartialAmount 2, progress 1 and
						// one required award owned (counting one earned this combat) shows 2 of 3.
						int totalPartial = statEventAmount;
						if(award.RequiredAwards != null && award.RequiredAwards.Count > 0) {
							totalPartial += award.RequiredAwards.Count;
							foreach(AwardAmount requiredAward in award.RequiredAwards) {
								int amountOwned = Singleton<AwardsManager>.Instance.GetOwnAwardAmount(requiredAward.AwardId);
								if(IsAwardEarnedInCombat(requiredAward.AwardId)) {
									amountOwned++;
								}
								if(amountOwned >= requiredAward.Amount) {
									progress++;
								}
							}
						}
						IngameHUD.Ref.Frags.AddPartialProgressMessage(award.Name, eventId, progress, totalPartial);
					}
				}
			}
		}
	}

	//local mode doesn't send events to server, so we do this setup to give in-session rewards on the client
	private static List<int> LocalPositiveRewards = new List<int>() { 
		1, 2, 3, 4, 5, 9, 10, 11, 14, 15, 21, 23, 25, 27, 29, 30, 31 };
	/// <summary>
	/// Ids in this list get the negative HUD message in ReceiveRewardLocalMode.
	/// </summary>
	private static List<int> LocalNegativeRewards = new List<int>() { 28 };

	//should only be called if local mode!
	public static void ReceiveRewardLocalMode(Hashtable details)
	{
		int eventId = (int)details[0];
		if(LocalPositiveRewards.Contains(eventId)) {
			IngameHUD.Ref.Frags.AddRewardReceivedMessage(0, eventId, false);
		} else if(LocalNegativeRewards.Contains(eventId)) {
			IngameHUD.Ref.Frags.AddNegativeRewardReceivedMessage(0, eventId, false);
		}
		Singleton<AchievementsManager>.Instance.EventReceived(eventId, true);
	}
	
	/// <summary>
	/// The order of steps matters. Merged PointsReceived entries and repeated ResupplyAtBase
	/// entries return before SaveEvent. Soldier and frag merges happen after SaveEvent, so each
	/// merged kill or deploy still sends its stat. Finding the last entry copies the whole queue
	/// with ToArray.
	/// </summary>
	public static void AddEvent(Event ev)
	{
		if(ev is PointsReceived && events.Count > 0) {
			// A PointsReceived arriving before any other event in the combat is simply enqueued,
			// since there is no earlier entry to merge into.
			Event lastEvent = events.ToArray()[events.Count - 1];
			if(lastEvent is PointsReceived) {
				// last event was points already, so just add these points to it.
				PointsReceived priorPointsReceived = (PointsReceived)lastEvent;
				priorPointsReceived.amount += ((PointsReceived)ev).amount;
				return;
			}
		}

		if(ev is ResupplyAtBase && events.Count > 0) {
			// don't add more than one Resupply At Base event in a row
			if(events.ToArray()[events.Count-1] is ResupplyAtBase) {
				return;
			}
		}

		// Tactical history and stats are handled before the merge checks below. A crash is mapped
		// and every merged kill is still reported.
		ProcessEventForTacticalHistory(ev);
		SaveEvent(ev);

		if(ev is SoldierDeployed) {
			//we want to know how many soldiers were deployed at ones in the eventual consecutive deploys
			//thus, if the last deploy was of the same type as this one, add +1 and exit (not enqueue)
			Event[] events_array = events.ToArray();
			// Only the final index can match, so a deploy merges only with the last queued entry
			// and only when that entry has the same type.
			for(int i = 0; i < events_array.Length; i++) {
				if(i == (events_array.Length - 1) && events_array[i] is SoldierDeployed) {
					SoldierDeployed soldier = events_array[i] as SoldierDeployed;
					if(soldier != null && soldier.type == ((SoldierDeployed)ev).type) {
						//same as the last soldier of this combat
						soldier.amount++;
						return;
					}
				}
			}
		}
		
		// The merge compares exact runtime types only. A FragSoldier after a FragSoldier merges
		// even if team or soldierType differ. A FragSoldier after a FragVehicle does not merge.
		if(ev is Frag && events.Count > 0) {
			//if it's a killing spree, add up!
			Event lastEvent = events.ToArray()[events.Count-1];
			if(lastEvent.GetType().Equals(ev.GetType()) ){
				Frag prior = (Frag)lastEvent;
				prior.amount++;
				return;
			}
		}

		if(!(ev is SilentEvent)) {
			events.Enqueue(ev);
		}

		// The model is recorded after queuing, and each distinct model is listed once for
		// GetHeliModelsUsedSoFar.
		if(ev is SortieStart) {
			lastHelicopterModel = ev.heli;
			if(!helimodels.Contains(lastHelicopterModel)) {
				helimodels.Add(lastHelicopterModel);
			}
		}
		
		// The recursive SortieEnd(0) closes the sortie. Its zero health fails SaveEvent's
		// greater-than-zero check, so no low-HP return stat is sent.
		if(ev is Shotdown || ev is Crash) {
			AddEvent(new SortieEnd(0));
		}
	}

	/// <summary>
	/// Example: a flag lost at Time.time 100 and taken back at 125 gives 25 &lt; 30, which counts
	/// as a Recapture. A gap of exactly 30 seconds does not count.
	/// </summary>
	public static void PossibleRecapture(float lastTimeLost) 
	{
		if(Time.time - lastTimeLost < 30f) {
			// last time the party lost flag equals 30s or less, this is recapture
			AddEvent(new Recapture());
		}
	}
	
	/// <summary>
	/// Set when an ATGM is launched. Cleared when a ground kill lands or the missile finishes
	/// without a hit.
	/// </summary>
	private static bool atgmKillSerieAttempt = false;
	private static int atgmKillSerie = 0;
	/// <summary>
	/// Each list holds the times of recent kills of one kind. Entries older than that kind's window
	/// are dropped when a new kill is recorded.
	/// </summary>
	private static List<float> atgmKillTimestamp = new List<float>();
	private static List<float> freshHeliKills = new List<float>();
	private static float freshKillCooldown = 61f; //61 to be sure interval of keypressing doesn't kill that small window
	private static List<float> doorgunnerKillTimestamp = new List<float>();
	private static List<float> vehicleKillTimestamp = new List<float>();

	public static int GetATGMKillSerie()
	{
		return atgmKillSerie;
	}
	
	/// <summary>
	/// Sliding 12-second window. Example: kills at 0, 3, 6, 9 and 11 leave five entries, which
	/// records a doorgunner series and clears the list. The return value tells whether a series
	/// fired.
	/// </summary>
	private static bool ProcessDoorgunnerKill()
	{
		doorgunnerKillTimestamp.Add(Time.time);
		doorgunnerKillTimestamp.RemoveAll((t) => (t < Time.time - 12f));
		if(doorgunnerKillTimestamp.Count >= 5) {
			doorgunnerKillTimestamp.Clear();
			Singleton<GeforceHighlightsManager>.Instance.RecordDoorgunnerKillSerie();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same scheme as the doorgunner check with a 10-second window. RPG kills never reach it.
	/// </summary>
	private static bool ProcessVehicleKill()
	{
		vehicleKillTimestamp.Add(Time.time);
		vehicleKillTimestamp.RemoveAll((t) =>  (t < Time.time - 10f) );
		if(vehicleKillTimestamp.Count >= 5) {
			vehicleKillTimestamp.Clear();
			Singleton<GeforceHighlightsManager>.Instance.RecordVehicleKillSerie();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Old entries are removed before the new one is added. Four ATGM kills within 20 seconds
	/// record a series and empty the list.
	/// </summary>
	private static bool ProcessATGMKill()
	{
		atgmKillTimestamp.RemoveAll((t) => (t < Time.time - 20f));
		atgmKillTimestamp.Add(Time.time);
		if(atgmKillTimestamp.Count >= 4) {
			atgmKillTimestamp.Clear();
			Singleton<GeforceHighlightsManager>.Instance.RecordATGMKillSerie();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Called from StartCombat. Only the helicopter streak and the ATGM series state are reset
	/// here.
	/// </summary>
	private static void ClearSaves()
	{
		freshHeliKills.Clear();
		atgmKillSerieAttempt = false;
		atgmKillSerie = 0;
	}

	/// <summary>
	/// LS_ values go under key 0 as the stat event id. DT_ values go under key 2 as a detail. Key 1
	/// carries another player's id, such as a killer, supplier or helper.
	/// </summary>
	private const int LS_CAPTURE = 1;
	private const int LS_RECAPTURE = 2;
	private const int LS_FRAG_AA = 3;
	private const int LS_FRAG_HEAVY = 4;
	private const int LS_FRAG_LIGHT = 5;
	private const int LS_SNIPED_BY_ATGM = 8;
	private const int LS_FRAG_MANPAD = 9;
	private const int LS_FRAG_RPG = 10;
	private const int LS_FRAG_MORTAR = 11;
	private const int LS_ATGM_4 = 12;
	private const int LS_ATGM_8 = 13;
	private const int LS_PAINTED_KILL = 14;
	private const int DT_PAINTED_VEHICLE = 1;
	private const int DT_PAINTED_SOLDIER = 2;
	private const int DT_PAINTED_POSITION = 3;
	private const int DT_PAINTED_MORTAR = 4;
	private const int LS_FRAG_VEHICLE_BY_UNIT = 15;
	private const int LS_KILLED_BY_UNIT = 16;
	private const int LS_KILLED_BY_POSITION = 17;
	private const int LS_KILLED_BY_HELICOPTER = 18;
	private const int DT_FRAG_GUNS = 1;
	private const int DT_FRAG_ROCKET = 2;
	private const int DT_FRAG_MISSILE = 3;
	private const int LS_FRAG_HELICOPTER = 19;
	private const int LS_FRAG_HELICOPTER_LOW_HP = 20;
	private const int LS_RESUPPLY_LZ = 21;
	private const int LS_AVOIDED_MISSILE_SERIE = 22;
	private const int LS_RETURN_LOWHP = 23;
	private const int LS_KILLED_BY_DOORGUNNER = 24;
	private const int LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ = 25;
	private const int LS_HELI_FRAG_SERIE = 26;
	private const int LS_FRAG_WITH_MORTAR = 27;
	private const int LS_FRIENDLY_FIRE = 28;
	private const int DT_FRIENDLY_AA = 1;
	private const int DT_FRIENDLY_VEHICLE = 2;
	private const int DT_FRIENDLY_SOLDIER = 3;
	private const int DT_FRIENDLY_LANDER = 4;
	private const int LS_FRAG_SOLDIER = 29;
	private const int LS_FRAG_HMG = 30;
	private const int LS_COOP_TASK_DONE = 31;
	private const int DT_EASY = 0;
	private const int DT_MEDIUM = 1;
	private const int DT_HARD = 2;
	private const int DT_VERY_HARD = 3;
	private const int LS_SHOTDOWN_ASSIST = 32;
	public const int LS_MORTAR_SUPPORT = 33;
	private const int LS_ENEMY_PAINTED = 34;
	private const int LS_ATGM_VEHICLE_KILL = 35;
	private const int LS_DOORGUNNER_GROUND_KILL = 36;
	private const int LS_SPECIAL_SOLDIER_KILL = 37;
	private const int LS_FIELD_REPAIR_HELP = 38;

	/// <summary>
	/// One branch per event type, tried in order. Frag subclasses, painted events and KilledByEvent
	/// subclasses are told apart by their runtime type. Frags whose team is neither the player's
	/// team nor the enemy team, plain Frag, FragByTroops and types with no branch send nothing.
	/// </summary>
	private static void SaveEvent(Event combatEvent)
	{
		if(combatEvent is Capture) {
			Hashtable captureEvent = new Hashtable();
			captureEvent.Add(0, LS_CAPTURE);
			// calculates number in the list of surrounding capture zones/flags that have been captured
			int numNear = 0;
			// The detail depends on the record count: 1 gives 1, 0 or 2–4 gives 2, 5–6 gives 3,
			// 7–8 gives 4, and 9 or more gives 5. Example: 6 records send 3.
			if(CombatStatistics.CombatRecords.Count == 1) {
				numNear = 1;
			} else if(CombatStatistics.CombatRecords.Count <= 4) {
				numNear = 2;
			} else if(CombatStatistics.CombatRecords.Count <= 6) {
				numNear = 3;
			} else if(CombatStatistics.CombatRecords.Count <= 8) {
				numNear = 4;
			} else if(CombatStatistics.CombatRecords.Count > 8) {
				numNear = 5;
			}
			captureEvent.Add(2, numNear); 
			SendSave(captureEvent);
		} else if(combatEvent is Recapture) {
			Hashtable recaptureEvent = new Hashtable();
			recaptureEvent.Add(0, LS_RECAPTURE);
			SendSave(recaptureEvent);
		} else if(combatEvent is FragAA) {
			FragAA fragAA = (FragAA)combatEvent;
			if(fragAA.team == PlayerData.CurrentEnemyTeam) {
				Hashtable fragEvent = new Hashtable();
				fragEvent.Add(0, LS_FRAG_AA);
				SendSave(fragEvent);

				if(fragAA.byDoorgunner) {
					SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
					ProcessDoorgunnerKill();
				}
				
				if(fragAA.wasPainted) {
					Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
				}
			} else if(fragAA.team == PlayerData.CurrentTeam) {
				Hashtable friendlyFireEvent = new Hashtable();
				friendlyFireEvent.Add(0, LS_FRIENDLY_FIRE);
				friendlyFireEvent.Add(2, DT_FRIENDLY_AA); 
				SendSave(friendlyFireEvent);
			}
		} else if(combatEvent is FragMortar) {
			FragMortar fragMortar = (FragMortar)combatEvent;
			if(fragMortar.team == PlayerData.CurrentEnemyTeam) {
				Hashtable fragEvent = new Hashtable();
				fragEvent.Add(0, LS_FRAG_MORTAR);
				SendSave(fragEvent);
				SendSimpleSave(LS_SPECIAL_SOLDIER_KILL);

				if(fragMortar.byDoorgunner) {
					SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
					ProcessDoorgunnerKill();
				}
			} else if(fragMortar.team == PlayerData.CurrentTeam) {
				Hashtable friendlyFireEvent = new Hashtable();
				friendlyFireEvent.Add(0, LS_FRIENDLY_FIRE);
				friendlyFireEvent.Add(2, DT_FRIENDLY_SOLDIER); 
				SendSave(friendlyFireEvent);
			}
		} else if(combatEvent is FragVehicle) {
			FragVehicle fragVehicle = (FragVehicle)combatEvent;
			if(fragVehicle.team == PlayerData.CurrentEnemyTeam) {
				Hashtable fragEvent = new Hashtable();
				// An RPG kill sends LS_FRAG_VEHICLE_BY_UNIT. It skips the heavy/light split, the
				// painted-kill chatter and the vehicle series count.
				if(fragVehicle.ByRPG) {
					fragEvent.Add(0, LS_FRAG_VEHICLE_BY_UNIT);
					SendSave(fragEvent);
				} else {
					// Example: a max health of exactly 200 is heavy, and 199.9 is light.
					if(fragVehicle.vehicleMaxHealth >= 200f) {
						fragEvent.Add(0, LS_FRAG_HEAVY); 
					} else {
						fragEvent.Add(0, LS_FRAG_LIGHT); 
					}
					SendSave(fragEvent);
					//Kill is sent
					if(fragVehicle.wasPainted) {
						Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
					}
				}

				if(fragVehicle.byDoorgunner) {
					SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
					ProcessDoorgunnerKill();
				}
				
				if(fragVehicle.nearEnemyLZ) {
					SendSimpleSave(LS_FRAG_VEHICLE_NEAR_FRIENDLY_LZ);
				}
				if(!fragVehicle.ByRPG) {
					ProcessVehicleKill();
				}
				
			} else if(fragVehicle.team == PlayerData.CurrentTeam) {
				Hashtable friendlyFireEvent = new Hashtable();
				friendlyFireEvent.Add(0, LS_FRIENDLY_FIRE);
				// Example: a friendly vehicle with 600 max health is reported as a lander, and 500
				// exactly as a vehicle.
				if(fragVehicle.vehicleMaxHealth > 500f) {
					friendlyFireEvent.Add(2, DT_FRIENDLY_LANDER); 
				} else {
					friendlyFireEvent.Add(2, DT_FRIENDLY_VEHICLE); 
				}
				SendSave(friendlyFireEvent);
			}
		} else if(combatEvent is SnipedByATGM) {
			SnipedByATGM sniped = (SnipedByATGM)combatEvent;
			if(!PhotonStarter.Ref.IsFriendly(sniped.killerId)) {
				Hashtable snipedEvent = new Hashtable();
				snipedEvent.Add(0, LS_SNIPED_BY_ATGM);
				snipedEvent.Add(1, sniped.killerId);
				SendSave(snipedEvent);
			}
		} else if(combatEvent is FragSoldier) {
			FragSoldier fragSoldier = (FragSoldier)combatEvent;
			if(fragSoldier.team == PlayerData.CurrentEnemyTeam) {
				bool special = false;
				Hashtable fragEvent = new Hashtable();
				// Only types 1, 2 and 5 are special. Those also send LS_SPECIAL_SOLDIER_KILL.
				if(fragSoldier.soldierType == 1) { 
					fragEvent.Add(0, LS_FRAG_MANPAD);
					special = true;
				} else if(fragSoldier.soldierType == 2) { 
					fragEvent.Add(0, LS_FRAG_RPG);
					special = true;
				} else if(fragSoldier.soldierType == 5) { 
					fragEvent.Add(0, LS_FRAG_HMG);
					special = true;
				} else {
					fragEvent.Add(0, LS_FRAG_SOLDIER);
				}
				SendSave(fragEvent);
				if(special) {
					SendSimpleSave(LS_SPECIAL_SOLDIER_KILL);
				}
				if(fragSoldier.byDoorgunner) {
					SendSimpleSave(LS_DOORGUNNER_GROUND_KILL);
					ProcessDoorgunnerKill();
				}
				if(fragSoldier.wasPainted) {
					Singleton<RadioChatterSystem>.Instance.RequestLocalChatterChance(PhotonLauncher.Ref.CurrentLocalHelicopter.GetActorId(), RadioChatterSystem.ChatterType.HELO_PAINTED_TARGET_KILL);
				}
			} else if(fragSoldier.team == PlayerData.CurrentTeam) {
				Hashtable friendlyFireEvent = new Hashtable();
				friendlyFireEvent.Add(0, LS_FRIENDLY_FIRE);
				friendlyFireEvent.Add(2, DT_FRIENDLY_SOLDIER); 
				// A friendly soldier hit by a shot from the ground sends no friendly-fire save.
				if (!fragSoldier.shotFromGround)
					SendSave(friendlyFireEvent);
			}
		} else if(combatEvent is ATGMLaunch) {
			//ATGM branch first check
			//see whether the missile hasn't missed
			if (atgmKillSerieAttempt){
				//missed!
				atgmKillSerie = 0;
			}
			else
			{
				//start
				atgmKillSerieAttempt = true;
			}
		} else if(combatEvent is ATGMDone) {
			//ATGM branch reset
			if (atgmKillSerieAttempt){
				//hasn't hit anything
				atgmKillSerieAttempt = false;
				atgmKillSerie = 0;
			}
		} else if(combatEvent is ATGMGroundKill) {
			//ATGM branch
			ATGMGroundKill event_ = (ATGMGroundKill)combatEvent;
			// ATGM series state: a launch arms the attempt. A second launch while still armed
			// means the previous missile hit nothing, so the series resets. An enemy ground kill
			// while armed increments the series and disarms. Example: four launch-and-kill pairs
			// in a row reach 4. The timestamp series and the vehicle-kill stat are sent for every
			// non-friendly kill, armed or not.
			if (event_.vehicleTeam != PlayerData.CurrentTeam) {
				if (atgmKillSerieAttempt){
					//hasn't missed
					atgmKillSerie++;
					//not starting
					atgmKillSerieAttempt = false;
					
					// Equality checks send ATGM_4 and ATGM_8 only once each. Counts past 8 send no
					// further series stat.
					if (atgmKillSerie == 4){
						Hashtable fourInRow = new Hashtable();
						fourInRow.Add(0, LS_ATGM_4);
						SendSimpleSave(LS_ATGM_4);
					} else if(atgmKillSerie == 8){
						Hashtable eightInRow = new Hashtable();
						eightInRow.Add(0, LS_ATGM_8);
						SendSimpleSave(LS_ATGM_8);
					}
				}
				ProcessATGMKill();
				SendSimpleSave(LS_ATGM_VEHICLE_KILL);
			}
		} else if(combatEvent is PaintedKill) {
			// A PaintedKill with no known subclass returns here without sending.
			Hashtable paintedKillEvent = SetupSimpleSave(LS_PAINTED_KILL);
			if(combatEvent is PaintedSoldierKill) {
				paintedKillEvent.Add(2, DT_PAINTED_SOLDIER);
			} else if(combatEvent is PaintedVehicleKill) {
 				paintedKillEvent.Add(2, DT_PAINTED_VEHICLE);
			} else if(combatEvent is PaintedPositionKill) {
				paintedKillEvent.Add(2, DT_PAINTED_POSITION);
			} else {
				return;
			}
			SendSave(paintedKillEvent);
		} else if(combatEvent is KilledByEvent) {
			Hashtable killedByEvent = new Hashtable();
			// A Shotdown sends nothing when the killer is a teammate or the type is NonEssential.
			if(combatEvent is Shotdown) {
				if(PhotonStarter.Ref.IsInOurTeam(((KilledByEvent)combatEvent).killerId)) {
					return;
				}
				Shotdown shotdown = (Shotdown)combatEvent;
				if(shotdown.killType == ShotdownType.NonEssential) {
					return;
				}
				killedByEvent.Add(0, LS_KILLED_BY_HELICOPTER);
				if(shotdown.killType == ShotdownType.Guns) {
					killedByEvent.Add(2, DT_FRAG_GUNS);
				} else if(shotdown.killType == ShotdownType.Rocket) {
					killedByEvent.Add(2, DT_FRAG_ROCKET);
				} else if(shotdown.killType == ShotdownType.MissileOrAtgm) {
					killedByEvent.Add(2, DT_FRAG_MISSILE);
				}
			} else if(combatEvent is ShotdownAssist) {
				if(PhotonStarter.Ref.IsInOurTeam(((KilledByEvent)combatEvent).killerId)) {
					return;
				}
				killedByEvent.Add(0, LS_SHOTDOWN_ASSIST);
			} else if(combatEvent is FraggedByAA) {
				// The AA, MANPAD and RPG cases have no teammate check, unlike Shotdown,
				// ShotdownAssist and doorgunner kills.
				killedByEvent.Add(0, LS_KILLED_BY_POSITION);
			} else if(combatEvent is FraggedByManpad || combatEvent is FraggedByRPG) {
				killedByEvent.Add(0, LS_KILLED_BY_UNIT);
			} else if(combatEvent is FraggedByDoorgunner) {
				FraggedByDoorgunner doorgunner = (FraggedByDoorgunner)combatEvent;
				if(PhotonStarter.Ref.IsInOurTeam(doorgunner.killerId)) {
					return;
				}
				killedByEvent.Add(0, LS_KILLED_BY_DOORGUNNER);
			} else {
				// Any other KilledByEvent subclass is logged as an error and sends nothing.
				Debug.LogError("CombatLog Unknown KilledByEvent");
				return;
			}
			killedByEvent.Add(1, ((KilledByEvent)combatEvent).killerId);
			SendSave(killedByEvent);
		} else if(combatEvent is FragHelicopter) {
			FragHelicopter frag = (FragHelicopter)combatEvent;
			if(frag.team == PlayerData.CurrentEnemyTeam) {
				SendSimpleSave(LS_FRAG_HELICOPTER);
				// The bounds are inclusive: 0 and 5 both add the low-HP frag.
				if(frag.HealthPercent >= 0f && frag.HealthPercent <= 5f) {
					SendSimpleSave(LS_FRAG_HELICOPTER_LOW_HP);
				}
				//Achievements
				Singleton<AchievementsManager>.Instance.HelicopterFraged(frag.heli, frag.model, frag.shotComeFromGround, frag.doorgunnerDidIt, frag.HealthPercent);
				
				// Five enemy helicopter kills, each no more than 61 seconds older than the newest,
				// send LS_HELI_FRAG_SERIE and restart the count.
				freshHeliKills.Add(Time.time);
				freshHeliKills.RemoveAll((t) => (Time.time > t + freshKillCooldown));
				if(freshHeliKills.Count >= 5){
					SendSimpleSave(LS_HELI_FRAG_SERIE);
					freshHeliKills.Clear();
				}
			}
		} else if(combatEvent is MortarFragSupply) {
			MortarFragSupply mortarFrag = (MortarFragSupply)combatEvent;
			//same as regular frag, but query supplier
			Hashtable supply = SetupSimpleSave(LS_MORTAR_SUPPORT);
			supply.Add(1, mortarFrag.supplier); 
			SendSave(supply);
		} else if(combatEvent is Resupply) {
			SendSimpleSave(LS_RESUPPLY_LZ);
		} else if(combatEvent is AvoidedMissile) {
			SendSimpleSave(LS_AVOIDED_MISSILE_SERIE);
		} else if(combatEvent is SortieEnd) {
			SortieEnd sortieEnd = (SortieEnd)combatEvent;
			// Example: returning with 15 health sends the stat. Returning with 0 or 25 does not.
			if(sortieEnd.healthLeft > 0f  && sortieEnd.healthLeft <= 20f) {
				SendSimpleSave(LS_RETURN_LOWHP);
			}
		} else if(combatEvent is CooperativeTaskDone) {
			Hashtable simpleEvent = SetupSimpleSave(LS_COOP_TASK_DONE);
			// Example: difficulty 3 sends 2, and difficulty 0 or 1 both send 0.
			simpleEvent.Add(2, Mathf.Max(0, (PlayerData.SandboxSettings.Difficulty-1)));
			SendSave(simpleEvent);
		} else if(combatEvent is PaintedUnit) {
			PaintedUnit painted = (PaintedUnit)combatEvent;
			// A unit that is not on the enemy team still sends LS_ENEMY_PAINTED, but with only the
			// id under key 0.
			Hashtable paintedEvent = SetupSimpleSave(LS_ENEMY_PAINTED);
			if(painted.unitTeam == PlayerData.CurrentEnemyTeam) {
				if(combatEvent is PaintedMortar) {
					paintedEvent.Add(2, DT_PAINTED_MORTAR);
				} else if(combatEvent is PaintedVehicle) {
					paintedEvent.Add(2, DT_PAINTED_VEHICLE);
				} else if(combatEvent is PaintedSoldier) {
					paintedEvent.Add(2, DT_PAINTED_SOLDIER);
				} else if(combatEvent is PaintedPosition) {
					paintedEvent.Add(2, DT_PAINTED_POSITION);
				}
			}
			SendSave(paintedEvent);
		} else if (combatEvent is FieldRepairDone) {
			FieldRepairDone repairDone = (FieldRepairDone)combatEvent;
			// A helperId of 0 sends nothing.
			if(repairDone.helperId != 0) {
				Hashtable repairEvent = SetupSimpleSave(LS_FIELD_REPAIR_HELP);
				repairEvent.Add(1, repairDone.helperId);
				SendSave(repairEvent);
			}
		}
	}

	/// <summary>
	/// Builds a table that holds only the stat id under key 0. Callers add keys 1 or 2 before
	/// sending.
	/// </summary>
	private static Hashtable SetupSimpleSave(int eventType)
	{
		Hashtable ht = new Hashtable();
		ht.Add(0, eventType);
		return ht;
	}
	
	private static void SendSimpleSave(int eventType)
	{
		SendSave(SetupSimpleSave(eventType));
	}
	
	/// <summary>
	/// Any table without key 0 is logged and dropped. After sending, in local mode the same table
	/// also goes to ReceiveRewardLocalMode, which shows the HUD reward on the client.
	/// </summary>
	private static void SendSave(Hashtable data)
	{
		if(!data.ContainsKey(0)) {
			Debug.LogError("CombatLog: Unknown combat event or event without id specified! amount of properties: " + data.Count);
			return;
		}
		PhotonStarter.Ref.SendLocalStatsEvent(data);
		if(PhotonStarter.Ref.IsInLocalMode()) {
			ReceiveRewardLocalMode(data);
		}
	}
	
}
