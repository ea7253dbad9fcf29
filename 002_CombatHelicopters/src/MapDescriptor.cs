/*
 * Holds per-scene match settings and keeps each team's progress percentage current. Start
 * publishes the instance as the static Ref, calls Battlefield.MapReporting, and schedules
 * CalculateTeamPercent every 2 seconds after a 2-second delay. Each tick picks one scoring mode:
 * points plus temporary points against pointsToWin, frontline progress toward the enemy
 * stronghold, or the share of zones held. Results are cached in two fields that GetTeamPercent
 * returns; SetCompletePercents overwrites them, but a later tick can recompute them.
 */
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using UnityEngine;

[SkipRename]
public class MapDescriptor : MonoBehaviour
{
    [SkipRename]
    [Header("Название сцены = название карты")]
    public string levelName;

    [SkipRename]
    [Header("Максимальная высота на этой карте")]
    public float maxHeight = 172f;

    [SkipRename]
    [Header("Применять ли ночной эффект к интерфейсу?")]
    public bool nightMap = false;

    
    [SkipRename]
    [Header("Показывать очки команд в худе")]
    public bool showTeamPoints = true;


    [SkipRename]
    [Header("Техника рождаемая на этой карте")]
    public GameObject[] vehiclePrefabs;

    [SkipRename]
    [Header("Эффект пылищи вертолета на этой карте")]
    public GameObject localDustAndSplash;

    [SkipRename]
    [Header("Игровой режим - простой, захват баз на очки")]
    public bool gameModeSimple = true;

    /// <summary>
    /// Divisor for point mode: 600 points plus 0 temporary gives 100 × 600 / 1200 = 50 %.
    /// </summary>
    [SkipRename]
    [Header("Сколько команда должна скопить очков для захвата")]
    public int pointsToWin = 1200;


    [SkipRename]
    [Header("Игровой режим - провести колонну до вражеской точки")]
    public bool gameModeFrontline;

    /// <summary>
    /// GetModeTimerMinutes and GetModeTimerSeconds replace 0 with 27 minutes.
    /// </summary>
    [SkipRename]
    [Header("Сколько длится бой в минутах")]
    public int timer = 60;

    /// <summary>
    /// Names looked up through Battlefield.GetLandingZone; in frontline mode team 1 is scored
    /// against team 2's stronghold, and the reverse.
    /// </summary>
    [SkipRename]
    [Header("Опорный пункт команды 1")]
    public string team1stronghold = "";

    [SkipRename]
    [Header("Опорный пункт команды 2")]
    public string team2stronghold = "";

    [SkipRename]
    [Header("Зоны высадки первой линии (с точки зрения команды 1)")]
    public string[] firstLine;

    [SkipRename]
    [Header("Зоны высадки второй линии")]
    public string[] secondLine;

    [SkipRename]
    [Header("Зоны высадки третьей линии")]
    public string[] thirdLine;

    [SkipRename]
    [Header("Зоны высадки четвертой линии")]
    public string[] fourthLine;

    [SkipRename]
    [Header("Игровой режим - по числу зон высадки")]
    public bool gameModeSimpleCount;

    private float team1percent;

    private float team2percent;

    /// <summary>
    /// Set in Start, so with several instances the last one to start is referenced.
    /// </summary>
    public static MapDescriptor Ref;

    private void Start()
    {
        Ref = this;
        Battlefield.MapReporting();
        // InvokeRepeating finds the method by its string name, so renaming CalculateTeamPercent
        // stops the updates without a compile error.
        InvokeRepeating("CalculateTeamPercent", 2f, 2f);
    }

    /// <summary>
    /// Reports showTeamPoints, not gameModeSimple.
    /// </summary>
    public bool IsPointGame()
    {
        return showTeamPoints;
    }

    private void CalculateTeamPercent()
    {
        // In historic play the percents stay at their last values.
        if (PlayerData.IsHistoric)
        {
            return;
        }

        // Point mode takes precedence over the other mode flags; if no mode flag is set, the
        // percents are left unchanged.
        if (gameModeSimple)
        {
            // Each point value is cast to int before adding, and the result is not capped: 1000 +
            // 400 with 1200 to win gives about 116.7 %.
            team1percent = 100f * ((int)Battlefield.Team1Points+ (int)Battlefield.Team1Temporary) / pointsToWin;
            team2percent = 100f * ((int)Battlefield.Team2Points+ (int)Battlefield.Team2Temporary) / pointsToWin;
        }
        else
        {
            if (gameModeFrontline)
            {
                team1percent = GetFrontlineCapturePercent(1);
                team2percent = GetFrontlineCapturePercent(2);
            }
            else if (gameModeSimpleCount)
            {
                team1percent = GetCapturePercent(1);
                team2percent = GetCapturePercent(2);
            }
            
        }
    }

    /// <summary>
    /// The share of all landing zones the team holds. With 4 zones and 2 owned: 2/4 = 50 %.
    /// </summary>
    private float GetCapturePercent(int team)
    {
        // With no registered zones the float division is 0 / 0 and yields NaN.
        int numberOfZones = 0;
        float numberOfZonesCaptured = 0f;
        foreach (LandingZone zone in Battlefield.landingZones.Values)
        {
            if (zone.team == team)
            {
                numberOfZonesCaptured += 1f;
            }
            numberOfZones++;
        }
        return 100f * numberOfZonesCaptured / numberOfZones;
    }

    /// <summary>
    /// Holding the enemy stronghold gives 100 at once; a ConvoyZone stronghold also needs vehicles
    /// on it. Otherwise the stronghold stays in the denominator, which starts at 1, and each other
    /// zone adds 1. An owned plain zone scores 1; an owned ConvoyZone scores 0.5 for vehicles plus
    /// 0.5 for soldiers. For example, 3 other zones, one owned plain zone, one owned convoy zone
    /// with vehicles only, and one enemy zone give 1.5 / 4 = 37.5 %.
    /// </summary>
    private float GetFrontlineCapturePercent(int team)
    {
        LandingZone stronghold = Battlefield.GetLandingZone((team == 1) ? team2stronghold : team1stronghold);
        if (stronghold is ConvoyZone)
        {
            ConvoyZone strongholdAsConvoyZone = (ConvoyZone)stronghold;
            if (strongholdAsConvoyZone.IsReinforcedWithVehicles() && strongholdAsConvoyZone.team == team)
            {
                return 100f;
            }
        }
        else if (stronghold.team == team)
        {
            return 100f;
        }

        int numberOfZones = 1;
        float numberOfZonesCaptured = 0f;
        foreach (LandingZone zone in Battlefield.landingZones.Values)
        {
            if (zone != stronghold)
            {
                if (zone is ConvoyZone)
                {
                    ConvoyZone zoneAsConvoyZone = (ConvoyZone)zone;
                    if (zoneAsConvoyZone.team == team)
                    {
                        // Both premise checks require canBeReinforced, so a ConvoyZone without it
                        // scores 0 even when owned.
                        if (zoneAsConvoyZone.IsVehiclesOnPremises())
                        {
                            numberOfZonesCaptured += 0.5f;
                        }
                        if (zoneAsConvoyZone.IsSoldiersOnPremises())
                        {
                            numberOfZonesCaptured += 0.5f;
                        }
                    }
                }
                else if (zone.team == team)
                {
                    numberOfZonesCaptured += 1f;
                }
                numberOfZones++;
            }
        }
        return 100f * numberOfZonesCaptured / numberOfZones;
    }

    private float GetTeamCapturePercent(EnhancedNationTeam team)
    {
        LandingZone stronghold = Battlefield.GetLandingZone((team == EnhancedNationTeam.TeamA) ? team2stronghold : team1stronghold);
        float percent;
       
        if (stronghold.GetTeam() == team && stronghold.IsReinforcedWithVehicles())
        {
            percent = 100f;
        }
        else
        {
            string[] strongholdLZLine = GetLZLine(team, 4);
            int capturedOnStrongholdLZLine = Battlefield.AmountOfCaptured(strongholdLZLine, team);
            if (capturedOnStrongholdLZLine > 0)
            {
                percent = 67.5f + 22.5f * capturedOnStrongholdLZLine / strongholdLZLine.Length;
            }
            else
            {
                string[] middleLZLine = GetLZLine(team, 3);
                int capturedOnMiddleLZLine = Battlefield.AmountOfCaptured(middleLZLine, team);
                if (capturedOnMiddleLZLine > 0)
                {
                    percent = 45f + 22.5f * capturedOnMiddleLZLine / middleLZLine.Length;
                }
                else
                {
                    string[] frontyLZLine = GetLZLine(team, 2);
                    int capturedOnFrontyLZLine = Battlefield.AmountOfCaptured(frontyLZLine, team);
                    if (capturedOnFrontyLZLine > 0)
                    {
                        percent = 22.5f + 22.5f * capturedOnFrontyLZLine / frontyLZLine.Length;
                    }
                    else
                    {
                        string[] baseLZLine = GetLZLine(team, 1);
                        int capturedOnBaseLZLine = Battlefield.AmountOfCaptured(baseLZLine, team);
                        if (capturedOnBaseLZLine > 0)
                        {
                            percent = 0f + 22.5f * capturedOnBaseLZLine / baseLZLine.Length;
                        }
                        else
                        {
                            percent = 0f;
                        }
                    }
                }
            }
        }
        return percent;
    }

    private string[] GetLZLine(EnhancedNationTeam team, int index)
    {
        switch (index)
        {
            case 1:
                return (team == EnhancedNationTeam.TeamA) ? firstLine : fourthLine;
            case 2:
                return (team == EnhancedNationTeam.TeamA) ? secondLine : thirdLine;
            case 3:
                return (team == EnhancedNationTeam.TeamA) ? thirdLine : secondLine;
            case 4:
                return (team == EnhancedNationTeam.TeamA) ? fourthLine : firstLine;
        }
        return (team == EnhancedNationTeam.TeamA) ? firstLine : fourthLine;
    }

    /// <summary>
    /// Any value other than 1 returns team 2's percent.
    /// </summary>
    public float GetTeamPercent(int team)
    {
        return (team != 1) ? team2percent : team1percent;
    }

    /// <summary>
    /// Point accumulation is tied to the simple mode flag.
    /// </summary>
    public bool ShouldCalculateTeampoints()
    {
        return gameModeSimple;
    }

    public int GetModeTimerMinutes()
    {
        return (timer==0)? 27 : timer;
    }

    /// <summary>
    /// Timer 60 gives 3600 seconds; 0 falls back to 27 × 60 = 1620.
    /// </summary>
    public float GetModeTimerSeconds()
    {
        return (timer == 0) ? 27*60f : timer * 60f;
    }

    /// <summary>
    /// A win gives team 1 the full 100 and team 2 zero, and a loss the reverse. The next scheduled
    /// tick overwrites both unless play is historic or no mode flag is set.
    /// </summary>
    public void SetCompletePercents(bool isPlayerWin)
    {
        if (isPlayerWin)
        {
            team1percent = 100;
            team2percent = 0;
        }
        else
        {
            team2percent = 100;
            team1percent = 0;
        }
    }
}
