using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Beebyte.Obfuscator;


/// <summary>
/// Конвои
/// </summary>
[SkipRename]
public class ConvoyZone : LandingZone {
	/// <summary>
	/// Техника, предназначенная для конвоя
	/// </summary>
	[SkipRename]
	[System.Serializable]
	public class Convoy {
		[SkipRename]
		[HideInInspector]
		public const int AllTeam = 0;

		/// <summary>
		/// Команда, имеющая доступ к этой колонне
		/// </summary>
		[SkipRename]
		[Header("Доступно для команды (0 - для обеих команд)")]
		public int			team;
		/// <summary>
		/// Точка, в сторону которой будет выдвинут конвой
		/// </summary>
		[SkipRename]
		[Header("Название точки назначения")]
		public string		destinationLZ;
		/// <summary>
		/// Использовать ли ниже указанный путь
		/// </summary>
		[SkipRename]
		[Header("Использовать особый путь (только для односторонних маршрутов!)")]
		public bool			useManualRoute;
		/// <summary>
		/// Если этот путь односторонний, укажите его здесь
		/// </summary>
		[SkipRename]
		[Header("Название особого пути")]
		public string		destinationRoute;
		/// <summary>
		/// Техника, порождаемая в колонну. Заранее задайте в ней пути или добавьте их вручную
		/// </summary>
		[SkipRename]
		[Header("Пример колонны")]
		public Transform[]	examples;
	}



	/// <summary>
	/// Техники, участвующие непосредственно в самом конвое
	/// </summary>
	[SkipRename]
	public class RespawnVehicle {
		[SkipRename]
		public float		when;
		[SkipRename]
		public Transform	example;


		public RespawnVehicle(float w, Transform ex) {
			when	= w;
			example	= ex;
		}
	}



	/// <summary>
	/// Секунд до готовности нового конвоя
	/// </summary>
	[SkipRename]
	[Header("Секунд до готовности нового конвоя")]
	public float						respawnCooldown	= 30f;

	/// <summary>
	/// Требует ли этот конвой прибытия пехоты?
	/// </summary>
	[SkipRename]
	[Header("Требует наличия пехоты для создания конвоя")]
	public bool							infantryRequired	= true;


	[SkipRename]
	[Header("Контроллируется скриптами")]
	public bool							controlled;
	[SkipRename]
	[Header("Показать/спрятать позиции рождаемой техники")]
	public bool							showExamples;
	[SkipRename]
	[Header("Возможные колонны на этой точке")]
	public Convoy[]						convoys;


	/// <summary>
	/// Если выставлено, конвои создаются только при наличии
	/// техники-подкрепления на этой точке
	/// </summary>
	[SkipRename]
	[Header("Требует укрепления техники для создания конвоя")]
	public bool							reinforcementRequired;
	[SkipRename]
	[Header("Подкрепление приходит только от какой команды")]
	public int							reinforcementTeam	= (int)Team.TeamA;


	/// <summary>
	/// Производит ли данная точка прибытие конвоя на саму себя
	/// в случае уничтожения охраны?
	/// </summary>
	[SkipRename]
	[Header("Производит охранную технику для себя")]
	public bool							isSelfReinforced;

	/// <summary>
	/// Нужно ли производить техники охраны всю группу
	/// и делать это если нет другой техники на точке
	/// </summary>
	[SkipRename]
	[Header("Производить охранную технику всей группой и если нет другой техники на точке")]
	public bool							reinforceFullyAndWithoutVehicles;

	/// <summary>
	/// Если точка производит сама себя, нужно задать
	/// путь для техники отсюда.
	/// </summary>
	[SkipRename]
	[Header("Путь по которому пойдет охранная техника")]
	public string						reinforcementRoute;

	/// <summary>
	/// Если точка производит только сама себя, то следует создать
	/// необходимое кол. примеров-позиций для спавна техники
	/// и заполнить их в данном массиве. Задавать им пути не нужно.
	/// </summary>
	[SkipRename]
	[Header("Примеры охранной техники")]
	public Transform[]					reinforcementExamples;

	/// <summary>
	/// Перерождение охранной техники
	/// </summary>
	[SkipRename]
	[Header("Время перерождения охранной техники")]
	public float						reinforcementCooldown	= 120f;

	private List<RespawnVehicle>		respawns				= new List<RespawnVehicle>();



	/// <summary>
	/// Если конвой персонализированный, то для каждого примера появится свой
	/// путь, если же размер массива путей превысит кол-во примеров, то оставшиеся
	/// пути будут браться из того, что указан выше в единственном поле reinforcementRoute
	/// </summary>
	[SkipRename]
	[Header("Список персональных путей подкреплений (если надо)")]
	public List<string>					reinforcementRoutesPersonal;



	private float						attackReadiness;
	private float						attackFullReadinessTime					= 180f;
	private float						experimentalAttackReadinessTime			= 180f;

	private float						minimumRespawnOffset;

	private float						respawnTime;
	private float						checkTime;
	private float						checkDeltaTime							= 10f;

	private Coroutine					SecondConvoy;

	private Dictionary<string, float>	nextTimeLZCanBeReinforced = new Dictionary<string, float>();

	private float						attackTargetCheck;
	private bool						attackTargetAvailable;
	private bool						secondConvoyOnTheWay = false;



	/// <summary>
	/// Тестовые позиции в колонне
	/// </summary>
	private Color						[]colors			= new Color[] {
		Color.red,
		new Color(255f / 255f, 165f / 255f, 0 / 255f, 1),
		Color.yellow,
		Color.green,
		new Color(173f / 255f, 216f / 255f, 230f / 255f, 255f / 255f),
		Color.blue,
		Color.magenta
	};


	private List<Vehicle> guard = new List<Vehicle>();



	protected override void PostStart() {
		if (isSelfReinforced) {
			// Действительно ли данная точка производит себя?
			// Spawn all vehicles first
			foreach (var ex in reinforcementExamples) {
				// The first guards are due one second after start; their examples are hidden
				// because they only mark spawn positions.
				respawns.Add(new RespawnVehicle(Time.time + 1, ex));
				ex.gameObject.SetActive(false);
			}
		}

		foreach (var c in convoys) {
			foreach (var ex in c.examples) {
				ex.gameObject.SetActive(false);
			}
		}


		// The first convoy check waits at least 4 s after start.
		respawnTime		= Time.time + 4f;
		checkTime		= Time.time + checkDeltaTime;

		// Paths are checked a second later, once the battlefield has had time to register them.
		Invoke ("TestConvoyRoutes", 1);
	}



	private int FindReinforcementExampleIndex(string name) {
		if (reinforcementExamples == null || reinforcementExamples.Length == 0) {
			return -1;
		}

		for (int i = 0, e = reinforcementExamples.Length; i < e; i++) {
			if (name == reinforcementExamples[i].name) {
				return i;
			}
		}

		return -1;
	}



	private void TestConvoyRoutes() {
		foreach (var c in convoys) {
			if (!c.useManualRoute) {
				var name = GetName() + ","+c.destinationLZ;
				if (Battlefield.GetPath(name) == null) {
					Debug.LogError("ConvoyZone " + GetName() + " path to " + c.destinationLZ + " CANNOT BE found!");
				}
			}
		}
	}



	protected override float ProvideActionReadinessPercent() {
		return attackReadiness;
	}



	protected override void PostZoneLost() {
		if (secondConvoyOnTheWay) {
			StopSecondConvoy();
		}
	}



	protected override void PostUpdate () {
		// НЕ работаем, если в комнате еще нет никого
		if (!PhotonLauncher.Ref.IsInRoom()) {
			return;
		}

		if (convoys != null && IsReinforcedWithVehicles()) {
			// Attack eagerness resets if there's no soldier inside
			if (positionsCaptured || warriorsInside) {
				float timeRequired = attackFullReadinessTime;
				// Target search is costly, so it runs again only after a random 5 to 10 second
				// wait; between checks the cached result is used.
				if (Time.time > attackTargetCheck) {
					attackTargetCheck = Time.time + UnityEngine.Random.Range(5f, 10f);
					attackTargetAvailable = AreTherePossibleAttackConvoyTargets();
				}

				if (attackTargetAvailable) {
					// Readiness climbs linearly from 0 to 100 over attackFullReadinessTime; with
					// 180 s the step is 100 * dt / 180, about 0.56 per second, and it only grows
					// while an attack target was found at the last check.
					attackReadiness = Mathf.MoveTowards(attackReadiness, 100, 100 * Time.deltaTime / timeRequired);
				}
			} else {
				// Readiness drops to 0 as soon as the point has no captured positions and no
				// soldiers, so an attack has to build up again from zero.
				attackReadiness = 0;
			}
		} else {
			attackReadiness = 0;
		}

		if (team == (int)Team.Neutral && secondConvoyOnTheWay) {
			StopSecondConvoy();
		}


		// Checking not so often
		if (Time.time < checkTime) {
			return;
		}

		if (team == (int)Team.Neutral) {
			// While neutral the point keeps pushing this limit forward, so after capture no convoy
			// leaves for at least about 20 s.
			minimumRespawnOffset = Time.time + 20;
		}

		checkTime = Time.time + checkDeltaTime;


		// If we need a soldier nearby, but there are none,
		// we cannot produce our convoys.
		if (infantryRequired && !positionsCaptured && !warriorsInside) {
			return;
		}


		// Guard respawn runs only for the team named in reinforcementTeam; for other owners due
		// entries stay in the list until that team holds the point again.
		if (isSelfReinforced && team == reinforcementTeam) {
			List<RespawnVehicle> rv = new List<RespawnVehicle>();

			// The whole group is produced only when every guard is gone
			// and there are no other vehicles at the point
			bool waitForFullGroup = reinforceFullyAndWithoutVehicles
				&& (respawns.Count != reinforcementExamples.Length || IsReinforcedWithVehicles());

			if (!waitForFullGroup) {
				// Only entries whose time has passed count as spawned; with
				// reinforceFullyAndWithoutVehicles set, guards go out only once every example is
				// due, so the group leaves together.
				var spawned = respawns == null ? 0 : respawns.FindAll(rv2 => Time.time > rv2.when).Count;
				var allShouldBeSpawned = spawned == reinforcementExamples.Length;

				for (int i = 0, e = respawns.Count; i < e; i++) {
					var respawn = respawns[i];
					if (Time.time > respawn.when) {
						// Without the full-group flag each due guard is produced on its own as
						// soon as its time passes.
						if (reinforceFullyAndWithoutVehicles ? allShouldBeSpawned : true) {
							if (IsLeading()) {
								// We are leader, let's produce a reinforcement
								// Если вейпоинты персональные, определяем индекс примера и берём его путь,
								// иначе обращаемся к базовому
								string routeName = reinforcementRoute;
								if (reinforcementRoutesPersonal != null) {
									int index = FindReinforcementExampleIndex(respawn.example.name);
									// An example name not found gives index -1; Count > -1 then
									// holds, so a name missing from reinforcementExamples must not
									// reach here with a non-empty personal list.
									if (reinforcementRoutesPersonal.Count > index) {
										routeName = reinforcementRoutesPersonal[index];
									}
								}

								ProduceVehicle(
									respawn.example.position, respawn.example.rotation,
									respawn.example.name, routeName, 0
								);
							}

							// Due entries are removed even on non-leading clients, so every client
							// keeps the same respawn list although only the leader produces
							// vehicles.
							rv.Add(respawn);
						}
					}
				}
			}

			// Removal happens after the loop because removing inside the indexed loop would shift
			// entries and skip some.
			foreach (var rr in rv) {
				respawns.Remove(rr);
			}
		}


		// If we didn't support another convoys, we should not produce our convoy
		if (controlled || Battlefield.IsSandboxGame()) {
			return;
		}


		// If we are nobody's reinforcement, we should not run the routine
		if (reinforcementRequired && !IsReinforcedWithVehicles()) {
			return;
		}

		// If use can't spawn vehicles for some reason,
		// we should not run the routine
		if (!IsVehicleSpawnAllowed(team)) {
			return;
		}


		// AI는 모두 통제하는 Leader 컴퓨터에서 결정해서
		// 차량을 생성하고 경로설정하게 한다.
		// 자신이 차량을 생성하는 Leader가 결정하기 때문에 Photon에 별도 부하를 주지 않는다.
		if (IsLeading() && team != (int)Team.Neutral) {
			// Don't run YET
			if (Time.time > minimumRespawnOffset) {
				if (Time.time > respawnTime) {
					// Are we near already captured place which needs reinforcement?
					// Then we should spawn a convoy to give reinforcement immediately.
					if (convoys != null && !secondConvoyOnTheWay) {
						// We must check every route, if it has our team or
						// the one we can support with our convoys
						foreach (var c in convoys) {
							// A convoy with team 0 (Convoy.AllTeam) serves both teams; otherwise
							// it serves only its own team.
							if (c.team != (int)Team.Neutral && c.team != team) {
								continue;
							}

							// If this convoy's route is supported by our team
							var cr = GetName() + "," + c.destinationLZ;
							if (c.useManualRoute) {
								cr = c.destinationRoute;
							}

							// If location we are interested in are nearby
							var lz = Battlefield.GetLandingZone(c.destinationLZ);
							if (lz == null) {
								continue;
							}


							// NEUTRAL LZ GETS CAPTURED WITH JEEPS ONLY
							if (lz.team == (int)Team.Neutral) {
								// Points that only vehicles can capture are taken straight away
								// without waiting for readiness; other neutral points and enemy
								// points need full readiness.
								if (lz.onlyVehicleCapture) {
									// Reinforcement can pass?
									if (!IfReinforcementCanBeSent(cr, lz.GetName())) {
										continue;
									}

									// Producing convoy
									StopSecondConvoy();
									ProduceConvoy(c, cr);
									respawnTime = Time.time + respawnCooldown;
									// Capture and friendly reinforcement mark the destination
									// busy; enemy attacks do not, and there only the path check
									// stops repeats.
									ReinforcementSent(lz.GetName());
									// At most one convoy leaves per check; break ends the search
									// after the first success.
									break;
								} else {
									// Or we are allowed to send the convoy
									if (attackReadiness >= 100) {
										// But only if reinforcement can pass yet
										if (!IfReinforcementCanBeSent(cr, lz.GetName())) {
											continue;
										}
									
										// Producing convoy
										StopSecondConvoy();
										ProduceConvoy(c, cr);
										attackReadiness = 0;
										respawnTime = Time.time + respawnCooldown;

										Singleton<RadioChatterSystem>.Instance.RequestBattlefieldChatter("cnv", RadioChatterSystem.ChatterType.LZ_ATTACK_CONVOY_OUT);
										break;
									}
								}

							// THIS IS OUR OR ANOTHER FRIENDLY TEAM HOME
							} else if (lz.team == (int)team) {
								if (lz.NeedsVehicleReinforcement()) {
									// Reinforcement can pass?
									if (!IfReinforcementCanBeSent(cr, lz.GetName())) {
										continue;
									}

									// Producing convoy
									StopSecondConvoy();
									ProduceConvoy(c, cr);
									attackReadiness = 0;
									respawnTime = Time.time + respawnCooldown;
									ReinforcementSent(lz.GetName());
									break;
								}

							// THIS IS ENEMY TEAM LZ
							} else {
								// Or we are allowed to send the convoy
								if (attackReadiness >= 100) {
									// But only if reinforcement can pass yet
									if (!IfReinforcementCanBeSent(cr, lz.GetName())) {
										continue;
									}
									
									// Producing convoy
									StopSecondConvoy();
									ProduceConvoy(c, cr);
									attackReadiness = 0;
									respawnTime = Time.time + respawnCooldown;
									break;
								}
							}
						}
					}
				}
			}
		}
	}



	private void StopSecondConvoy() {
		if (SecondConvoy != null) {
			StopCoroutine(SecondConvoy);
		}
		secondConvoyOnTheWay = false;
	}



	private void StartSecondConvoy(float cooldown, Convoy possible, string route) {
		SecondConvoy = StartCoroutine(WaitThenProduceConvoy(cooldown, possible, route));
	}



	private IEnumerator WaitThenProduceConvoy(float cooldown, Convoy possible, string route) {
		secondConvoyOnTheWay = true;

		// One extra second is added so the respawnTime set alongside this delay has passed when
		// the checks run.
		yield return new WaitForSeconds(cooldown + 1.0f);
		// The state may have changed during the wait, so leadership, ownership and both timers are
		// checked again before producing.
		if (IsLeading() && team != (int)Team.Neutral)
		if (Time.time > minimumRespawnOffset)
		if (Time.time > respawnTime)
		{
			ProduceConvoy(possible, route);
			respawnTime = Time.time + respawnCooldown;
			attackReadiness = 0;
		}

		// The flag is cleared even when nothing was produced, so new convoys are not blocked
		// forever.
		secondConvoyOnTheWay = false;
	}



	private bool IfReinforcementCanBeSent(string route, string lzName) {
		// A zone seen for the first time gets next time 0, so it passes at once.
		if (nextTimeLZCanBeReinforced.ContainsKey(lzName)) {
			var nextTime = nextTimeLZCanBeReinforced[lzName];
			if (Time.time < nextTime) {
				return false;
			}
		} else {
			nextTimeLZCanBeReinforced.Add(lzName, 0);
		}

		if (IfRouteIsTakenOrConvoyAlreadyMovingToLZ(route, lzName)) {
			return false;
		}

		return true;
	}



	private void ReinforcementSent(string lzName) {
		if (nextTimeLZCanBeReinforced.ContainsKey(lzName)) {
			// Lock time is 0.75 of full readiness time; with 180 s the destination gets no new
			// reinforcement for 135 s.
			nextTimeLZCanBeReinforced[lzName] = Time.time + 0.75f * attackFullReadinessTime;
		} else {
			nextTimeLZCanBeReinforced.Add(lzName, Time.time + 0.75f * attackFullReadinessTime);
		}
	}



	private bool IfRouteIsTakenOrConvoyAlreadyMovingToLZ(string route, string lzName) {
		// A path counts as taken while any team's vehicle is on it; lzName is not used.
		if (Battlefield.GetVehicleTeamOnPath(route) != (int)Team.Neutral) {
			return true;
		}

		return false;
	}



	private bool AreTherePossibleAttackConvoyTargets() {
		// If we don't see enough enemies around, we are not sending our convoy yet
		if (GetSoldierPercent() != 100) {
			return false;
		}


		// And if there's an enemy LZ nearby, we can start an attack
		// BUT IT MUST BE FREE (there's no movement by another team convoy to this LZ)
		bool attackLZFound = false;

		if (convoys != null) {
			foreach (var c in convoys) {
				// Let's check if it's our route to the enemy
				if (c.team != (int)Team.Neutral && c.team != team) {
					continue;
				}

				// And if so, let's examine it
				var cr = GetName() + "," + c.destinationLZ;
				if (c.useManualRoute) {
					cr = c.destinationRoute;
				}
							
				// This is the target landing
				var lz = Battlefield.GetLandingZone(c.destinationLZ);
				if (lz == null) {
					continue;
				}

				// If this convoy is neutral convoy (we should take point first!)
				//		we want to know if there's is empty running route to this target LZ
				if (lz.team == (int)Team.Neutral) {
					if (IfRouteIsTakenOrConvoyAlreadyMovingToLZ(cr, lz.GetName())) {
						continue;
					}

					attackLZFound = true;
					break;

				// If this is an enemy LZ, let's check if the route to it is free
				} else if (lz.team != team) {
					// We are interested in free ways
					if (IfRouteIsTakenOrConvoyAlreadyMovingToLZ(cr, lz.GetName())) {
						continue;
					}

					attackLZFound = true;
					break;
				}				
			}
		}

		return attackLZFound;
	}



	public List<ConvoyZone> GetAllFriendlyCZs(bool routeByAnyTeam = false) {
		List<ConvoyZone> lzs = new List<ConvoyZone>();

		foreach (var c in convoys) {
			if (!routeByAnyTeam && c.team != (int)Team.Neutral && c.team != team) {
				continue;
			}
			
			// If we have other available route
			var lz = Battlefield.GetLandingZone(c.destinationLZ);
			if (lz == null) {
				continue;
			}

			// It is convoy zone
			if (lz is ConvoyZone) {
				if (lz.team != (int)Team.Neutral && lz.team == team) {
					lzs.Add((ConvoyZone)lz);
				}
			}
		}

		return lzs;
	}



	public bool HasFriendlyConvoyInbound(bool routeByAnyTeam = false) {
		// We search for LZ with route to us
		foreach (var c in convoys) {
			// A convoy with an empty destination is skipped, since it could not lead back to this
			// zone.
			if (c.destinationLZ == string.Empty) {
				continue;
			}

			var lz = Battlefield.GetLandingZone(c.destinationLZ);
			if (lz == null) {
				continue;
			}

			if (lz is ConvoyZone) {
				var czFrom = (ConvoyZone)lz;
				// The route is looked up from the neighbour's side, toward this zone, and counts
				// only when a vehicle of this zone's team is on it.
				var route = czFrom.GetConvoyRouteTo(this, routeByAnyTeam);
				if (route != string.Empty) {
					if (Battlefield.GetVehicleTeamOnPath(route) == team) {
						return true;
					}
				}
			}
		}

		return false;
	}



	public List<LandingZone> GetAllRelatedWithTeam(int connectionTeam) {
		List<LandingZone> lzs = new List<LandingZone>();

		foreach (var c in convoys) {
			if (c.team != (int)Team.Neutral && c.team != connectionTeam) {
				continue;
			}
			
			var lz = Battlefield.GetLandingZone(c.destinationLZ);
			if (lz == null) {
				continue;
			}

			if (lz is ConvoyZone) {
				if (lz.team == connectionTeam) {
					lzs.Add(lz);
				}
			}
		}

		return lzs;
	}



	public List<LandingZone> GetAllEnemyCZs(bool includeNeutrals = false, bool routeByAnyTeam = false) {
		List<LandingZone> lzs = new List<LandingZone>();

		foreach (var c in convoys) {
			if (!routeByAnyTeam && c.team != (int)Team.Neutral && c.team != team) {
				continue;
			}
			
			// If we have other available route
			var lz = Battlefield.GetLandingZone(c.destinationLZ);
			if (lz == null) {
				continue;
			}

			// And it is not neutral
			if (!includeNeutrals && lz.team == (int)Team.Neutral) {
				continue;
			}

			// If route to the enemy
			if (lz is ConvoyZone) {
				// If we can get there
				if (lz.team != team) {
					// Enemy zones count only if they have a convoy back to this zone, that is, a
					// route exists in both directions.
					if ((lz as ConvoyZone).HasConvoyTo(this, routeByAnyTeam)) {
						lzs.Add(lz);
					}
				}
			}
		}

		return lzs;
	}



	public bool HasConvoyTo(LandingZone lz, bool byAnyTeam = false) {
		foreach (var c in convoys) {
			if (!byAnyTeam && c.team != (int)Team.Neutral && c.team != team) {
				continue;
			}

			// This compares with the object's name while other places use GetName(); the two must
			// match for the lookup to work.
			if (c.destinationLZ == lz.name) {
				return true;
			}
		}

		return false;
	}



	public bool HasEmptyRouteTo(LandingZone lz, bool byAnyTeam = false) {
		foreach (var c in convoys) {
			if (!byAnyTeam && c.team != (int)Team.Neutral && c.team != team) {
				continue;
			}

			if (c.destinationLZ == lz.name) {
				var cr = GetName() + "," + c.destinationLZ;
				if (c.useManualRoute) {
					cr = c.destinationRoute;
				}

				if (Battlefield.GetVehicleTeamOnPath(cr) != (int)Team.Neutral) {
					return false;
				}
				return true;
			}
		}

		return false;
	}



	public string GetConvoyRouteTo(LandingZone lz, bool byAnyTeam = false) {
		foreach (var c in convoys) {
			if (!byAnyTeam && c.team != (int)Team.Neutral && c.team != team) {
				continue;
			}

			if (c.destinationLZ == lz.name) {
				if (c.useManualRoute) {
					return c.destinationRoute;
				}

				return GetName() + "," + c.destinationLZ;
			}
		}

		return string.Empty;
	}



	/// <summary>
	/// Производит конвой ужатый для спавна определённого
	/// кол. единиц техники
	/// </summary>
	/// <param name="attackOn">Точка назначения</param>
	/// <param name="customVehicles">Техника, отобраные для конвоя</param>
	public List<int> ProduceAttackConvoyTo(
		LandingZone attackOn, List<string> customVehicles = null,
		int customTeam = (int)Team.Neutral
	) {
		// Custom vehicle lists allow routes of any team; without them only routes open to the
		// current owner count.
		if (!HasConvoyTo(attackOn, customVehicles != null)) {
			Debug.LogError("ConvoyZone.ProduceAttackConvoyTo " + attackOn.name + " is impossible!");
			return new List<int>();
		}

		var ret = new List<int>();
		// Only the leader produces vehicles; the other clients just get an empty list.
		if (IsLeading() && team != (int)Team.Neutral && convoys != null) {
			if (Time.time > respawnTime && !secondConvoyOnTheWay) {
				// We must check every route, if it has our team or
				// the one we can support with our convoys
				foreach (var c in convoys) {
					// If this convoy's route is supported by our team
					if (c.destinationLZ == attackOn.name) {
						var cr = GetName() + "," + c.destinationLZ;
						if (c.useManualRoute) {
							cr = c.destinationRoute;
						}

						// Producing convoy
						ret = ProduceConvoy(c, cr, customVehicles, customTeam);
						respawnTime = Time.time + respawnCooldown;
						break;
					}
				}
			} else {
				Debug.Log("ConvoyZone " + name + ": cant produce, because of respawn time or second convoy");
			}
		} else {
			Debug.Log("ConvoyZone " + name + ": cant produce, we are not leading or team is 0 or convoys are null");
		}
		return ret;
	}



	public void ProduceConvoyExternally(Convoy possible, string route) {
		ProduceConvoy(possible, route);
	}



	private List<int> ProduceConvoy(
		Convoy possible, string route,
		List<string> customVehicles = null,
		int customTeam = (int)Team.Neutral
	) {
		if (GameSettings.DebugModeBool) {
			Debug.LogFormat("ConvoyZone.ProduceConvoy heading to {0}", possible.destinationLZ);
		}

		var dest = Battlefield.GetLandingZone(possible.destinationLZ);

		var ret				= new List<int>();

		var vehicle_number	= 0;
		// With a custom list the convoy has min(examples, custom count) vehicles; e.g. 5 examples
		// and 3 names give 3 vehicles at the first 3 example positions.
		for (int vn = 0, e = possible.examples.Length; vn < e; vn++) {
			// If we are producing particular vehicles
			if (customVehicles != null) {
				// ... and we have all of them
				if (vn >= customVehicles.Count) {
					break;
				}
			}

			Vector3 position	= possible.examples[vn].position;
			Quaternion rotation	= possible.examples[vn].rotation;

			string name			= possible.examples[vn].name;
			if (customVehicles != null) {
				name			= customVehicles[vn];
			}

			// Each call gets the number returned by the previous one, so the vehicles are numbered
			// in order within the column.
			vehicle_number		= ProduceVehicle(position, rotation, name, route, vehicle_number, customTeam);
			ret.Add(vehicle_number);
		}

		return ret;
	}



	private int ProduceVehicle(
		Vector3 position, Quaternion rotation, string prefabName, string pathToGo, int convoyNum,
		int customTeam = (int)Team.Neutral
	) {
		// Team 0 means "use the zone's owner"; any other customTeam overrides it.
		return Battlefield.LocalConvoyZoneProduceVehicle(
			position, rotation, prefabName, name, customTeam == (int)Team.Neutral ? team : customTeam, pathToGo, convoyNum
		);
	}



	public void VehicleReport(Vehicle vehicle) {
		// Let's check if it's guard zone with empty respawns
		if (vehicle.state == (int)VehicleState.Moving) {
			if (IsGuardRoute(vehicle.path)) {
				if (GameSettings.DebugModeBool) {
					Debug.Log("ConvoyZone.VehicleReport: guard vehicle " + vehicle.id + " state " + vehicle.state);
				}
				guard.Add(vehicle);
			}
		}
	}



	private bool IsGuardRoute(string routeName) {
		if (routeName == reinforcementRoute) {
			return true;
		}
		
		if ((reinforcementRoutesPersonal != null) && reinforcementRoutesPersonal.Count > 0) {
			return reinforcementRoutesPersonal.Exists(r => routeName == r);
		}

		return false;
	}



	public void VehicleDead(Vehicle vehicle) {
		if (IsGuardRoute(vehicle.path)) {
			if (GameSettings.DebugModeBool) {
				Debug.Log("ConvoyZone.VehicleDead: Guard vehicle " + vehicle.id + " removed");
			}
			guard.Remove(vehicle);

			foreach (var re in reinforcementExamples) {
				// The dead guard is matched to its spawn example by exact start position; if none
				// matches, no respawn is queued for it.
				if (re.position == vehicle.GetStartPosition()) {
					// It comes back after reinforcementCooldown, 120 s by default.
					respawns.Add(new RespawnVehicle(Time.time + reinforcementCooldown, re));
					break;
				}
			}
		}
	}



	private bool IsLeading() {
		return Battlefield.IsLeading();
	}



	private void OnDrawGizmosSelected() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere (transform.position, zoneRadius);

		if (showExamples) {
			for (int i = 0, e = convoys.Length; i < e; i++) {
				// There are seven colours, so more than seven convoys would index past the array
				// when examples are shown.
				Gizmos.color = colors[i];

				foreach (var ex in convoys[i].examples) {
					Gizmos.DrawSphere(ex.position, 2f);
				}
			}
		}
	}
}
