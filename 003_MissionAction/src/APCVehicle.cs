/*
 * Drives an armored wheeled vehicle each physics step according to its VehicleState and hands its
 * inspector settings to the targeting logic it inherits from VehicleWheeled through the protected
 * overrides. RegularUpdate works only on the leading side: it calls Fortify(false) when a
 * fortifying vehicle is ready to move but has no fortify position, and it reports the vehicle's
 * position. FixedUpdate moves, stops or fortifies the vehicle, then runs a dust check once a
 * second and a target update on every step. ReceiveMovingTurretProfile can overwrite the four
 * range and target-type fields at runtime.
 */
using UnityEngine;

[Beebyte.Obfuscator.SkipRename]
public class APCVehicle : VehicleWheeled
{
  [Beebyte.Obfuscator.SkipRename]
  [Header("Стрелять по своим - для тестов")]
  public bool shootAtFriendlies = false;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Стрелять по вертолетам или нет")]
  public bool shootHelicopters = false;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Стрелять по наземке или нет")]
  public bool shootGround = false;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Временно не используется - Угол поиска цели горизонтальный: [от] [до]")]
  public Vector2 horizontal = new Vector2(0, 0);

  [Beebyte.Obfuscator.SkipRename]
  [Header("Временно не используется - Угол поиска цели вертикальный: [от] [до]")]
  public Vector2 vertical = new Vector2(0, 0);

  [Beebyte.Obfuscator.SkipRename]
  [Header("Препятствия для поиска цели")]
  public LayerMask obstacleLayers;
  
  [Beebyte.Obfuscator.SkipRename]
  [Header("Останавливаться ли, если точка куда едем захвачена")]
  public bool stopIfDestinationIsHostile = false;
  /// <summary>
  /// Game time of the next CheckToggleDust call, pushed one second ahead each time that check runs.
  /// </summary>
  protected float nextDustCheck;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Минимальный экипаж для начала стрельбы")]
  public int minimalCrewToStart = 1;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Дистанция стрельбы по вертолетам")]
  public float range = 400f;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Дистанция стрельбы по наземке")]
  public float rangeGround = 500f;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Период быстрой проверки цели")]
  public float shortCheckPeriod = 0.25f;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Период длительной проверки и поиска цели")]
  public float longCheckPeriod = 2f;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Минимальная дистанция до цели")]
  public float minimumTargetDistance = 30f;

  [Beebyte.Obfuscator.SkipRename]
  [Header("Минимальная дистанция до захваченой точки")]
  public float stopHostileDistance = 300f;

  /// <summary>
  /// Static, so the value DoPrintDebug returns is shared by every APC instance.
  /// </summary>
  static bool debug = false;

  protected override void RegularUpdate() {
    // A STILL vehicle skips both the fortify-position check and position reporting.
    if (state == VehicleState.STILL) return;
    if (Vehicle.IsLeading()) {
      if (state == VehicleState.FORTIFYING) {
        // A zero fortifyPosition counts as unset, and only a vehicle that is ready to move gets
        // Fortify(false); the log prints the position as it stands after that call.
        if (fortifyPosition == Vector3.zero && IsReadyToMove()) {
          Fortify(false);
          Debug.Log("APCVehicle on " + name + " [" + id + "] waiting without fortifyPosition, new fortifyPosition = " + fortifyPosition);
        } else if (fortifyPosition == Vector3.zero && !IsReadyToMove()) {
          Debug.Log("APCVehicle on " + name + " [" + id + "] waiting without fortifyPosition, but its not ready to move");
        }
      }
      // No position report is sent while IDLE or while physics is disabled.
      if (state != VehicleState.IDLE && !physicsDisabled) {
        ReportPosition();
      }
    }
  }

  public override bool IsOnPath()
  {
    // A fortifying vehicle counts as on its path only while its physics runs.
    return (state == VehicleState.MOVING) || (state == VehicleState.BREAKING)
    || (state == VehicleState.FORTIFYING && !physicsDisabled);
  }

  void FixedUpdate()
  {
    switch (state) {
      case VehicleState.MOVING: {
        Move(Time.fixedDeltaTime);
        break;
      }
      case VehicleState.BREAKING:
      case VehicleState.STILL: {
        Stop();
        break;
      }
      case VehicleState.FORTIFYING: {
        if (physicsDisabled) {
          // если мы точно неподвижны, то нечего этот фиксапдейт запускать
          break;
        }
        // Halves the speed near a destination the team can't reach. With stopHostileDistance 300,
        // the ratio is 0.5 at 250 units from fortifyPosition and 1 at 350 units.
        if (stopIfDestinationIsHostile && !Battlefield.IsDestinationReachableForVehicle(path, team) 
        && Vector3.Distance(transform.position, fortifyPosition) < stopHostileDistance) {
          SetSpeedRatio(0.5f);
        } else {
          SetSpeedRatio(1f);
        }
        // A target closer than minimumTargetDistance (30 by default) stops the vehicle and skips
        // DoFortify for this step.
        if (target != null && Vector3.Distance(transform.position, target.GetCenterPosition()) < minimumTargetDistance) {
          Stop();
          break;
        }
        DoFortify(Time.fixedDeltaTime);
        break;
      }
    }
    if (Time.time > nextDustCheck) {
      nextDustCheck = Time.time + 1f;
      CheckToggleDust();
    }
    // Runs on every physics step, whatever the state.
    TargetUpdate();
  }

  public void ReceiveMovingTurretProfile(GameData.MovingTurretProfile profile)
  {    
    // A null profile leaves the inspector values unchanged.
    if (profile == null) return;
    shootGround = profile.shootGround;
    rangeGround = profile.groundRange;
    shootHelicopters = profile.shootHelos;
    range = profile.heloRange;
  }

  protected override LayerMask GetObstacleLayers()
  {
    return obstacleLayers;
  }

  protected override float GetGroundRange() {
    return rangeGround;
  }

  protected override float GetAirRange() {
    return range;
  }

  protected override bool CanWeSearchForTargets()
  {
    // Needs enough crew and 15 seconds since vehicleStartedAt. With the default minimum of 1, an
    // empty vehicle never searches.
    return crewInside >= minimalCrewToStart && Time.time > vehicleStartedAt + 15f;
  }

  protected override bool DoPrintDebug()
  {
    return debug;
  }

  protected override bool DoShootFriendlies()
  {
    return shootAtFriendlies;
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
    return shootGround;
  }

  protected override bool DoTargetAir()
  {
    return shootHelicopters;
  }
}
