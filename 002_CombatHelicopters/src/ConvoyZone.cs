/*
 * Spawns vehicle columns from authored example transforms and sends them along named paths to
 * other landing zones, and can also respawn its own guard vehicles. PostStart hides the templates
 * and queues the guards. PostUpdate then raises attackReadiness while the zone is held. Every
 * checkDeltaTime seconds it produces any guard vehicles that are due, then walks convoys in order
 * and launches at most one column through ProduceConvoy. VehicleReport and VehicleDead keep the
 * guard list and respawn queue in step with vehicles on guard routes. A route name is "<zone
 * name>,<destination>" unless useManualRoute supplies destinationRoute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CombatHelicopters.Client;
using CombatHelicopters.Common;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using UnityEngine;

[SkipRename]
public class ConvoyZone : LandingZone
{
    /// <summary>
    /// When true, PostUpdate returns after the guard-respawn step and never launches automatic
    /// convoys; ProduceAttackConvoyTo and ProduceConvoyExternally do not read this flag.
    /// </summary>
    [SkipRename]
	[Header("Controlled by scripts")]
	public bool controlled;

    [SkipRename]
	[Header("Show / hide positions of generated vehicles")]
	public bool showExamples;

    /// <summary>
    /// Order matters: PostUpdate launches the first eligible entry and returns, so earlier entries
    /// take priority.
    /// </summary>
    [SkipRename]
	[Header("Possible columns at this point")]
	public ConvoyZone.Convoy[] convoys;

    /// <summary>
    /// Automatic convoys are held back while IsReinforcedWithVehicles() is false.
    /// </summary>
    [SkipRename]
	[Header("Requires strengthening equipment to create a convoy")]
	public bool reinforcementRequired;

    [SkipRename]
	[Header("Produces security equipment for himself")]
	public bool isSelfReinforced;

    /// <summary>
    /// When true, guard vehicles appear only as a whole group: the queue must hold an entry for
    /// every example, the zone must have no vehicle reinforcement, and every entry must be due.
    /// </summary>
    [SkipRename]
	[Header("Produce security equipment with the whole group and if there is no other equipment at the point")]
	public bool reinforceFullyAndWithoutVehicles;

    [SkipRename]
	[Header("The path the security equipment will follow")]
	public string reinforcementRoute;

    /// <summary>
    /// Each transform supplies position, rotation and prefab name (its GameObject name).
    /// VehicleDead finds the example to requeue by matching its position with the dead vehicle's
    /// start position.
    /// </summary>
    [SkipRename]
	[Header("Examples of security technology")]
	public Transform[] reinforcementExamples;

    /// <summary>
    /// Index-aligned with reinforcementExamples; entry i replaces reinforcementRoute for example i.
    /// </summary>
    [SkipRename]
	[Header("List of personal reinforcement paths (if necessary)")]
	public List<string> reinforcementRoutesPersonal;

    /// <summary>
    /// Pushed 20 s ahead on every check while the zone is neutral, so a freshly captured zone
    /// cannot launch for up to 20 s.
    /// </summary>
    private float minimumRespawnOffset;

    /// <summary>
    /// Earliest time for the next convoy: start time + 4 s at first, then launch time +
    /// respawnCooldown.
    /// </summary>
    private float respawnTime;

    private float checkTime;

    /// <summary>
    /// Ranges over 0..100 and is reported as the zone's action readiness; a value of 100 unlocks
    /// attacks on neutral and enemy destinations.
    /// </summary>
    private float attackReadiness;

    private Coroutine SecondConvoy;

    /// <summary>
    /// Next time the costly target scan may run; it is randomised 5–10 s ahead so the scan does not
    /// run every frame.
    /// </summary>
    private float attackTargetCheck;

    private bool attackTargetAvailable;

    /// <summary>
    /// Set while the delayed coroutine waits; it blocks automatic and scripted launches until it
    /// clears.
    /// </summary>
    private bool secondConvoyOnTheWay;

    /// <summary>
    /// The guard examples are queued one second out, and every template is hidden so it serves only
    /// as a spawn pose. The route test is deferred one second through Invoke.
    /// </summary>
    protected override void PostStart()
	{
		if (this.isSelfReinforced)
		{
			foreach (Transform example in this.reinforcementExamples)
			{
				this.respawns.Add(new ConvoyZone.RespawnVehicle(Time.time + 1f, example));
				example.gameObject.SetActive(false);
			}
		}
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			foreach (Transform example in convoy.examples)
			{
				example.gameObject.SetActive(false);
			}
		}
		this.respawnTime = Time.time + 4f;
		this.checkTime = Time.time + this.checkDeltaTime;
		base.Invoke("TestConvoyRoutes", 1f);
	}

    /// <summary>
    /// Returns the index of the first example with that name, or -1 when the array is null, empty
    /// or has no match.
    /// </summary>
    private int FindReinforcementExampleIndex(string name)
	{
		if (this.reinforcementExamples == null || this.reinforcementExamples.Length == 0)
		{
			return -1;
		}
		for (int i = 0; i < this.reinforcementExamples.Length; i++)
		{
			if (name == this.reinforcementExamples[i].name)
			{
				return i;
			}
		}
		return -1;
	}

    /// <summary>
    /// Only automatic "&lt;zone&gt;,&lt;destination&gt;" paths are checked; manual routes are not
    /// looked up.
    /// </summary>
    private void TestConvoyRoutes()
	{
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if (!convoy.useManualRoute && Battlefield.GetPath(this.GetName() + "," + convoy.destinationLZ) == null)
			{
				Debug.LogError("ConvoyZone " + this.GetName() + " path to " + convoy.destinationLZ + " CANNOT BE found!");
			}
		}
	}

    protected override float ProvideActionReadinessPercent()
	{
		return this.attackReadiness;
	}

    /// <summary>
    /// Cancels a pending delayed convoy so it cannot launch after the zone changes hands.
    /// </summary>
    protected override void PostZoneLost()
	{
		if (this.secondConvoyOnTheWay)
		{
			this.StopSecondConvoy();
		}
	}

    /// <summary>
    /// Outside a Photon room nothing updates, including readiness.
    /// </summary>
    protected override void PostUpdate()
	{
		if (PhotonLauncher.Instance == null || !PhotonLauncher.Instance.IsInRoom())
		{
			return;
		}
		// Readiness builds only while the zone has vehicle reinforcement and captured or occupied
		// positions; otherwise it drops straight to 0.
		if (this.convoys != null && this.IsReinforcedWithVehicles())
		{
			if (this.positionsCaptured || this.warriorsInside)
			{
				float fullReadinessTime = this.attackFullReadinessTime;
				if (Time.time > this.attackTargetCheck)
				{
					this.attackTargetCheck = Time.time + UnityEngine.Random.Range(5f, 10f);
					this.attackTargetAvailable = this.AreTherePossibleAttackConvoyTargets();
				}
				if (this.attackTargetAvailable)
				{
					// Step is 100·dt/180 with the default, so 0 to 100 takes 180 s of frames with
					// a target available. While no target is available, the value holds rather
					// than decays.
					this.attackReadiness = Mathf.MoveTowards(this.attackReadiness, 100f, 100f * Time.deltaTime / fullReadinessTime);
				}
			}
			else
			{
				this.attackReadiness = 0f;
			}
		}
		else
		{
			this.attackReadiness = 0f;
		}
		// A neutral zone drops any pending delayed convoy.
		if (this.team == Convoy.AllTeam && this.secondConvoyOnTheWay)
		{
			this.StopSecondConvoy();
		}
		// Everything below runs at most once per checkDeltaTime (10 s by default).
		if (Time.time < this.checkTime)
		{
			return;
		}
		if (this.team == Convoy.AllTeam)
		{
			this.minimumRespawnOffset = Time.time + 20f;
		}
		this.checkTime = Time.time + this.checkDeltaTime;
		if (this.infantryRequired && !this.positionsCaptured && !this.warriorsInside)
		{
			return;
		}
		// The guard-respawn step runs only while the zone is owned by reinforcementTeam.
		if (this.isSelfReinforced && this.team == this.reinforcementTeam)
		{
			// Collects the handled entries; they are removed after the loop so the indexed loop
			// over respawns is not disturbed.
			List<ConvoyZone.RespawnVehicle> list = new List<ConvoyZone.RespawnVehicle>();
			if (!this.reinforceFullyAndWithoutVehicles || (this.respawns.Count == this.reinforcementExamples.Length && !this.IsReinforcedWithVehicles()))
			{
				List<ConvoyZone.RespawnVehicle> dueRespawns;
				if (this.respawns == null)
				{
					dueRespawns = null;
				}
				else
				{
					dueRespawns = this.respawns.FindAll((RespawnVehicle rv) => Time.time > rv.when);
				}
				// Example: three examples and three queued entries, two of them past their time,
				// give 2 ≠ 3. In full mode nothing spawns until the third is due.
				bool allDue = ((dueRespawns != null) ? dueRespawns.Count : 0) == this.reinforcementExamples.Length;
				int i = 0;
				int count = this.respawns.Count;
				while (i < count)
				{
					ConvoyZone.RespawnVehicle respawnVehicle = this.respawns[i];
					if (Time.time > respawnVehicle.when && (!this.reinforceFullyAndWithoutVehicles || allDue))
					{
						// Only the leading instance spawns the vehicle, but every instance drops
						// the due entry, so the queues stay aligned.
						if (this.IsLeading())
						{
							string pathToGo = this.reinforcementRoute;
							if (this.reinforcementRoutesPersonal != null)
							{
								int exampleIndex = this.FindReinforcementExampleIndex(respawnVehicle.example.name);
								if (this.reinforcementRoutesPersonal.Count > exampleIndex)
								{
									pathToGo = this.reinforcementRoutesPersonal[exampleIndex];
								}
							}
							// Each guard vehicle starts with convoy number 0 and the zone's own
							// team.
							this.ProduceVehicle(respawnVehicle.example.position, respawnVehicle.example.rotation, respawnVehicle.example.name, pathToGo, 0, EnhancedNationTeam.Unknown);
						}
						list.Add(respawnVehicle);
					}
					i++;
				}
			}
			foreach (ConvoyZone.RespawnVehicle item in list)
			{
				this.respawns.Remove(item);
			}
		}
		if (this.controlled || Battlefield.IsSandboxGame())
		{
			return;
		}
		if (this.reinforcementRequired && !this.IsReinforcedWithVehicles())
		{
			return;
		}
		if (!this.IsVehicleSpawnAllowed(this.team))
		{
			return;
		}
		// Gate for an automatic launch: leading instance, zone owned by a team, both delays
		// passed, and no delayed convoy pending.
		if (this.IsLeading() && this.team != Convoy.AllTeam && Time.time > this.minimumRespawnOffset && Time.time > this.respawnTime && this.convoys != null && !this.secondConvoyOnTheWay)
		{
			foreach (ConvoyZone.Convoy convoy in this.convoys)
			{
				if (convoy.team == Convoy.AllTeam || convoy.team == this.team)
				{
					string route = this.GetName() + "," + convoy.destinationLZ;
					if (convoy.useManualRoute)
					{
						route = convoy.destinationRoute;
					}
					LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
					if (landingZone == null)
					{
						continue;
					}
					// Neutral destination. A vehicle-capture-only zone is reinforced without
					// waiting for readiness and then gets a per-destination cooldown. Other
					// neutral zones need full readiness and trigger radio chatter.
					if (landingZone.team == Convoy.AllTeam)
					{
						if (landingZone.onlyVehicleCapture)
						{
							if (this.IfReinforcementCanBeSent(route, landingZone.GetName()))
							{
								this.StopSecondConvoy();
								this.ProduceConvoy(convoy, route, null, EnhancedNationTeam.Unknown);
								this.respawnTime = Time.time + this.respawnCooldown;
								this.ReinforcementSent(landingZone.GetName());
								return;
							}
						}
						else if (this.attackReadiness >= 100f && this.IfReinforcementCanBeSent(route, landingZone.GetName()))
						{
							this.StopSecondConvoy();
							this.ProduceConvoy(convoy, route, null, EnhancedNationTeam.Unknown);
							this.attackReadiness = 0f;
							this.respawnTime = Time.time + this.respawnCooldown;
							RadioChatterSystem.Instance.RequestBattlefieldChatter("cnv", RadioChatterSystem.ChatterType.LZ_ATTACK_CONVOY_OUT);
							return;
						}
					}
					else if (landingZone.team == this.team)
					{
						if (landingZone.NeedsVehicleReinforcement() && this.IfReinforcementCanBeSent(route, landingZone.GetName()))
						{
							this.StopSecondConvoy();
							this.ProduceConvoy(convoy, route, null, EnhancedNationTeam.Unknown);
							this.attackReadiness = 0f;
							this.respawnTime = Time.time + this.respawnCooldown;
							this.ReinforcementSent(landingZone.GetName());
							return;
						}
					}
					else if (this.attackReadiness >= 100f && this.IfReinforcementCanBeSent(route, landingZone.GetName()))
					{
						this.StopSecondConvoy();
						this.ProduceConvoy(convoy, route, null, EnhancedNationTeam.Unknown);
						this.attackReadiness = 0f;
						this.respawnTime = Time.time + this.respawnCooldown;
						return;
					}
				}
			}
		}
	}

    /// <summary>
    /// With no coroutine started, this only clears the flag.
    /// </summary>
    private void StopSecondConvoy()
	{
		if (this.SecondConvoy != null)
		{
			base.StopCoroutine(this.SecondConvoy);
		}
		this.secondConvoyOnTheWay = false;
	}

    /// <summary>
    /// Keeps the handle so StopSecondConvoy can cancel the wait.
    /// </summary>
    private void StartSecondConvoy(float cooldown, ConvoyZone.Convoy possible, string route)
	{
		this.SecondConvoy = base.StartCoroutine(this.WaitThenProduceConvoy(cooldown, possible, route));
	}

    /// <summary>
    /// The flag is set before waiting, so other launches hold off. After cooldown + 1 s the
    /// automatic-launch conditions are checked again (team 0 is neutral), and the flag clears
    /// whether or not a column is produced.
    /// </summary>
    private IEnumerator WaitThenProduceConvoy(float cooldown, ConvoyZone.Convoy possible, string route)
	{
		this.secondConvoyOnTheWay = true;
		yield return new WaitForSeconds(cooldown + 1f);
		if (this.IsLeading() && this.team != 0 && Time.time > this.minimumRespawnOffset && Time.time > this.respawnTime)
		{
			this.ProduceConvoy(possible, route, null, EnhancedNationTeam.Unknown);
			this.respawnTime = Time.time + this.respawnCooldown;
			this.attackReadiness = 0f;
		}
		this.secondConvoyOnTheWay = false;
		yield break;
	}

    /// <summary>
    /// A destination seen for the first time is registered with time 0, meaning it is available at
    /// once. After that, the route must also be empty.
    /// </summary>
    private bool IfReinforcementCanBeSent(string route, string lzName)
	{
		if (this.nextTimeLZCanBeReinforced.ContainsKey(lzName))
		{
			if (Time.time < this.nextTimeLZCanBeReinforced[lzName])
			{
				return false;
			}
		}
		else
		{
			this.nextTimeLZCanBeReinforced.Add(lzName, 0f);
		}
		return !this.IfRouteIsTakenOrConvoyAlreadyMovingToLZ(route, lzName);
	}

    /// <summary>
    /// Example: with attackFullReadinessTime at 180, the destination is blocked for 0.75·180 = 135
    /// s.
    /// </summary>
    private void ReinforcementSent(string lzName)
	{
		if (this.nextTimeLZCanBeReinforced.ContainsKey(lzName))
		{
			this.nextTimeLZCanBeReinforced[lzName] = Time.time + 0.75f * this.attackFullReadinessTime;
			return;
		}
		this.nextTimeLZCanBeReinforced.Add(lzName, Time.time + 0.75f * this.attackFullReadinessTime);
	}

    /// <summary>
    /// The route counts as taken whenever Battlefield reports any team other than Unknown on it.
    /// </summary>
    private bool IfRouteIsTakenOrConvoyAlreadyMovingToLZ(string route, string lzName)
	{
		return (EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(route, null) != EnhancedNationTeam.Unknown;
	}

    /// <summary>
    /// Needs a full garrison (100 %). Returns true once any reachable neutral or enemy destination
    /// has a clear route; friendly destinations never count.
    /// </summary>
    private bool AreTherePossibleAttackConvoyTargets()
	{
		if (this.GetSoldierPercent() != 100)
		{
			return false;
		}
		bool result = false;
		if (this.convoys != null)
		{
			foreach (ConvoyZone.Convoy convoy in this.convoys)
			{
				if (convoy.team == Convoy.AllTeam || convoy.team == this.team)
				{
					string route = this.GetName() + "," + convoy.destinationLZ;
					if (convoy.useManualRoute)
					{
						route = convoy.destinationRoute;
					}
					LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
					if (!(landingZone == null))
					{
						if (landingZone.team == Convoy.AllTeam)
						{
							if (!this.IfRouteIsTakenOrConvoyAlreadyMovingToLZ(route, landingZone.GetName()))
							{
								result = true;
								break;
							}
						}
						else if (landingZone.team != this.team && !this.IfRouteIsTakenOrConvoyAlreadyMovingToLZ(route, landingZone.GetName()))
						{
							result = true;
							break;
						}
					}
				}
			}
		}
		return result;
	}

    /// <summary>
    /// routeByAnyTeam also admits entries restricted to other teams. Only ConvoyZones owned by this
    /// zone's team qualify, never neutral ones. Two entries to the same zone add it twice.
    /// </summary>
    public List<ConvoyZone> GetAllFriendlyCZs(bool routeByAnyTeam = false)
	{
		List<ConvoyZone> list = new List<ConvoyZone>();
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if (routeByAnyTeam || convoy.team == Convoy.AllTeam || convoy.team == this.team)
			{
				LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
				if (!(landingZone == null) && landingZone is ConvoyZone && landingZone.team != Convoy.AllTeam && landingZone.team == this.team)
				{
					list.Add((ConvoyZone)landingZone);
				}
			}
		}
		return list;
	}

    /// <summary>
    /// Checks the reverse direction: each destination ConvoyZone is asked for its route back here,
    /// and the result is true when a vehicle of this zone's team is on that route.
    /// </summary>
    public bool HasFriendlyConvoyInbound(bool routeByAnyTeam = false)
	{
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if (!(convoy.destinationLZ == ""))
			{
				LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
				if (!(landingZone == null) && landingZone is ConvoyZone)
				{
					string convoyRouteTo = ((ConvoyZone)landingZone).GetConvoyRouteTo(this, routeByAnyTeam);
					if (convoyRouteTo != "" && (EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(convoyRouteTo, null) == (EnhancedNationTeam)this.team)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Both the entry's team and the destination's owner are compared with connectionTeam, not with
    /// this zone's team.
    /// </summary>
    public List<LandingZone> GetAllRelatedWithTeam(EnhancedNationTeam connectionTeam)
	{
		List<LandingZone> list = new List<LandingZone>();
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if (convoy.team == Convoy.AllTeam || convoy.team == (int)connectionTeam)
			{
				LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
				if (!(landingZone == null) && landingZone is ConvoyZone && landingZone.team == (int)connectionTeam)
				{
					list.Add(landingZone);
				}
			}
		}
		return list;
	}

    /// <summary>
    /// Only links that are two-way qualify: the destination must be a ConvoyZone not owned by this
    /// team that has its own entry back here. includeNeutrals lets neutral zones through.
    /// </summary>
    public List<LandingZone> GetAllEnemyCZs(bool includeNeutrals = false, bool routeByAnyTeam = false)
	{
		List<LandingZone> list = new List<LandingZone>();
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if (routeByAnyTeam || convoy.team == Convoy.AllTeam || convoy.team == this.team)
			{
				LandingZone landingZone = Battlefield.GetLandingZone(convoy.destinationLZ);
				if (!(landingZone == null))
				{
					if (includeNeutrals || landingZone.team != Convoy.AllTeam)
					{
						if (landingZone is ConvoyZone && landingZone.team != this.team && ((ConvoyZone)landingZone).HasConvoyTo(this, routeByAnyTeam))
						{
							list.Add(landingZone);
						}
					}
				}
			}
		}
		return list;
	}

    /// <summary>
    /// Compares destinationLZ with lz.name, the GameObject name.
    /// </summary>
    public bool HasConvoyTo(LandingZone lz, bool byAnyTeam = false)
	{
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if ((byAnyTeam || convoy.team == Convoy.AllTeam || convoy.team == this.team) && convoy.destinationLZ == lz.name)
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Only the first matching entry decides; the result is false when no entry matches.
    /// </summary>
    public bool HasEmptyRouteTo(LandingZone lz, bool byAnyTeam = false)
	{
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if ((byAnyTeam || convoy.team == Convoy.AllTeam || convoy.team == this.team) && convoy.destinationLZ == lz.name)
			{
				string startZone = this.GetName() + "," + convoy.destinationLZ;
				if (convoy.useManualRoute)
				{
					startZone = convoy.destinationRoute;
				}
				return (EnhancedNationTeam)Battlefield.GetVehicleTeamOnPath(startZone, null) == EnhancedNationTeam.Unknown;
			}
		}
		return false;
	}

    /// <summary>
    /// Returns "" when no entry matches; HasFriendlyConvoyInbound tests for that.
    /// </summary>
    public string GetConvoyRouteTo(LandingZone lz, bool byAnyTeam = false)
	{
		foreach (ConvoyZone.Convoy convoy in this.convoys)
		{
			if ((byAnyTeam || convoy.team == Convoy.AllTeam || convoy.team == this.team) && convoy.destinationLZ == lz.name)
			{
				if (convoy.useManualRoute)
				{
					return convoy.destinationRoute;
				}
				return this.GetName() + "," + convoy.destinationLZ;
			}
		}
		return "";
	}

    /// <summary>
    /// Passing customVehicles lets entries of any team satisfy the HasConvoyTo check, while the
    /// launch loop matches on destination alone. The result is an empty list when the link is
    /// missing, the zone is not leading, the zone is neutral, respawnTime has not passed, or a
    /// delayed convoy is pending. attackReadiness is left unchanged.
    /// </summary>
    public List<int> ProduceAttackConvoyTo(LandingZone attackOn, List<string> customVehicles = null, EnhancedNationTeam customTeam = EnhancedNationTeam.Unknown)
	{
		if (!this.HasConvoyTo(attackOn, customVehicles != null))
		{
			Debug.LogError("ConvoyZone.ProduceAttackConvoyTo " + attackOn.name + " is impossible!");
			return new List<int>();
		}
		List<int> result = new List<int>();
		if (this.IsLeading() && this.team != Convoy.AllTeam && this.convoys != null)
		{
			if (Time.time > this.respawnTime && !this.secondConvoyOnTheWay)
			{
				foreach (ConvoyZone.Convoy convoy in this.convoys)
				{
					if (convoy.destinationLZ == attackOn.name)
					{
						string route = this.GetName() + "," + convoy.destinationLZ;
						if (convoy.useManualRoute)
						{
							route = convoy.destinationRoute;
						}
						result = this.ProduceConvoy(convoy, route, customVehicles, customTeam);
						this.respawnTime = Time.time + this.respawnCooldown;
						break;
					}
				}
			}
			else
			{
				Debug.Log("ConvoyZone " + base.name + ": cant produce, because of respawn time or second convoy");
			}
		}
		else
		{
			Debug.Log("ConvoyZone " + base.name + ": cant produce, we are not leading or team is 0 or convoys are null");
		}
		return result;
	}

    /// <summary>
    /// Skips every launch gate and leaves respawnTime untouched.
    /// </summary>
    public void ProduceConvoyExternally(ConvoyZone.Convoy possible, string route)
	{
		this.ProduceConvoy(possible, route, null, EnhancedNationTeam.Unknown);
	}

    /// <summary>
    /// Each example yields one vehicle at its pose. The number returned by each ProduceVehicle call
    /// is fed into the next and collected. With customVehicles, names come from that list and the
    /// column is cut short: five examples and two names give two vehicles, at the first two poses.
    /// </summary>
    private List<int> ProduceConvoy(ConvoyZone.Convoy possible, string route, List<string> customVehicles = null, EnhancedNationTeam customTeam = EnhancedNationTeam.Unknown)
	{
		if (GameSettings.DebugModeBool)
		{
			Debug.LogFormat("ConvoyZone.ProduceConvoy heading to {0}", new object[]
			{
				possible.destinationLZ
			});
		}
		Battlefield.GetLandingZone(possible.destinationLZ);
		List<int> list = new List<int>();
		int convoyNum = 0;
		int i = 0;
		int exampleCount = possible.examples.Length;
		while (i < exampleCount)
		{
			if (customVehicles != null && i >= customVehicles.Count)
			{
				break;
			}
			Vector3 position = possible.examples[i].position;
			Quaternion rotation = possible.examples[i].rotation;
			string prefabName = possible.examples[i].name;
			if (customVehicles != null)
			{
				prefabName = customVehicles[i];
			}
			convoyNum = this.ProduceVehicle(position, rotation, prefabName, route, convoyNum, customTeam);
			list.Add(convoyNum);
			i++;
		}
		return list;
	}

    /// <summary>
    /// Unknown as customTeam means this zone's team; base.name identifies the source zone to
    /// Battlefield.
    /// </summary>
    private int ProduceVehicle(Vector3 position, Quaternion rotation, string prefabName, string pathToGo, int convoyNum, EnhancedNationTeam customTeam = EnhancedNationTeam.Unknown)
	{
		return Battlefield.LocalConvoyZoneProduceVehicle(position, rotation, prefabName, base.name, (customTeam == EnhancedNationTeam.Unknown) ? ((EnhancedNationTeam)this.team) : customTeam, pathToGo, convoyNum);
	}

    /// <summary>
    /// Only vehicles moving along a guard route are recorded as guards.
    /// </summary>
    public void VehicleReport(Vehicle vehicle)
	{
		if (vehicle.state == VehicleState.MovingAlongThePath && this.IsGuardRoute(vehicle.path))
		{
			if (GameSettings.DebugModeBool)
			{
				Debug.Log("ConvoyZone.VehicleReport: guard vehicle " + vehicle.id + " state " + vehicle.state);
			}
			this.guard.Add(vehicle);
		}
	}

    /// <summary>
    /// True for the default reinforcement route or any personal route.
    /// </summary>
    private bool IsGuardRoute(string routeName)
	{
		return !(routeName != this.reinforcementRoute) || (this.reinforcementRoutesPersonal != null && this.reinforcementRoutesPersonal.Count > 0 && this.reinforcementRoutesPersonal.Exists((string r) => routeName == r));
	}

    /// <summary>
    /// The first example whose position equals the vehicle's start position, by Unity's approximate
    /// Vector3 equality, is requeued after reinforcementCooldown (120 s by default). With no match,
    /// nothing is queued.
    /// </summary>
    public void VehicleDead(Vehicle vehicle)
	{
		if (!this.IsGuardRoute(vehicle.path))
		{
			return;
		}
		if (GameSettings.DebugModeBool)
		{
			Debug.Log("ConvoyZone.VehicleDead: Guard vehicle " + vehicle.id + " removed");
		}
		this.guard.Remove(vehicle);
		foreach (Transform example in this.reinforcementExamples)
		{
			if (example.position == vehicle.GetStartPosition())
			{
				this.respawns.Add(new ConvoyZone.RespawnVehicle(Time.time + this.reinforcementCooldown, example));
				return;
			}
		}
	}

    private bool IsLeading()
	{
		return Battlefield.IsLeading();
	}

    /// <summary>
    /// Draws the zone radius. With showExamples set, convoy i's example poses are drawn in
    /// colors[i].
    /// </summary>
    private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(base.transform.position, this.zoneRadius);
		if (this.showExamples)
		{
			int i = 0;
			int convoyCount = this.convoys.Length;
			while (i < convoyCount)
			{
				Gizmos.color = this.colors[i];
				foreach (Transform example in this.convoys[i].examples)
				{
					Gizmos.DrawSphere(example.position, 2f);
				}
				i++;
			}
		}
	}

    [SkipRename]
	[Header("Seconds until a new convoy is ready")]
	public float respawnCooldown = 30f;

    [SkipRename]
	[Header("Requires infantry to create a convoy")]
	public bool infantryRequired = true;

    /// <summary>
    /// PostUpdate compares this with the zone's team before respawning guards.
    /// </summary>
    [SkipRename]
	[Header("Reinforcement comes only from which team")]
	public int reinforcementTeam = 1;

    [Header("Rebirth time of security technology")]
    [SkipRename]
	public float reinforcementCooldown = 120f;

    private List<ConvoyZone.RespawnVehicle> respawns = new List<ConvoyZone.RespawnVehicle>();

    /// <summary>
    /// Seconds for readiness to go from 0 to 100; 0.75 of it is the per-destination reinforcement
    /// cooldown.
    /// </summary>
    private float attackFullReadinessTime = 180f;

    private float experimentalAttackReadinessTime = 180f;

    /// <summary>
    /// Keyed by destination GetName(); the value is the earliest time that zone may be reinforced
    /// again.
    /// </summary>
    private Dictionary<string, float> nextTimeLZCanBeReinforced = new Dictionary<string, float>();

    private float checkDeltaTime = 10f;

    private List<Vehicle> guard = new List<Vehicle>();

    /// <summary>
    /// Indexed by convoy position when drawing example gizmos.
    /// </summary>
    private Color[] colors = new Color[]
	{
		Color.red,
		new Color(1f, 0.64705884f, 0f, 1f),
		Color.yellow,
		Color.green,
		new Color(0.6784314f, 0.84705883f, 0.9019608f, 1f),
		Color.blue,
		Color.magenta
	};

    [Serializable]
	[SkipRename]
	public class Convoy
	{
		/// <summary>
		/// Value 0 marks a neutral zone, and an entry usable by either team.
		/// </summary>
		[SkipRename]
		[HideInInspector]
		public const int AllTeam = 0;

	    [SkipRename]
		[Header("Available for the command (0 - for both teams)")]
		public int team;

	    [SkipRename]
		[Header("Destination name")]
		public string destinationLZ;

	    /// <summary>
	    /// When true, destinationRoute replaces the generated "&lt;zone&gt;,&lt;destination&gt;"
	    /// path name.
	    /// </summary>
	    [SkipRename]
		[Header("Use a special path (only for one-way routes!)")]
		public bool useManualRoute;

	    [SkipRename]
		[Header("Name of the special path")]
		public string destinationRoute;

	    [SkipRename]
		[Header("Column example")]
		public Transform[] examples;
	}

	/// <summary>
	/// A queued guard respawn: the vehicle is produced at example's pose once Time.time passes
	/// when.
	/// </summary>
	[SkipRename]
	public class RespawnVehicle
	{
	    public RespawnVehicle(float w, Transform ex)
		{
			this.when = w;
			this.example = ex;
		}

	    [SkipRename]
		public float when;

	    [SkipRename]
		public Transform example;
	}
}
