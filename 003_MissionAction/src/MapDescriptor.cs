/*
 * Holds per-map settings and computes each team's progress percentage. Two seconds after Start,
 * and then every two seconds, CalculateTeamPercent refreshes the cached percentages. It uses
 * battle points, frontline holdings or plain zone counts, depending on which mode flag is tested
 * first. Historic battles skip the calculation. SetCompletePercents can force a final result, and
 * GetTeamPercent only reads the cache.
 */
using UnityEngine;
using Beebyte.Obfuscator;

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
	public bool nightMap;

	[SkipRename]
	[Header("Техника рождаемая на этой карте")]
	public GameObject[] vehiclePrefabs;
	
	[SkipRename]
	[Header("Эффект пылищи вертолета на этой карте")]
	public GameObject localDustAndSplash;

	[SkipRename]
	[Header("Показывать очки команд в худе")]
	public bool showTeamPoints = true;
	
	[SkipRename]
	[Header("Игровой режим - простой, захват баз на очки")]
	public bool gameModeSimple = true;

	[SkipRename]
	[Header("Игровой режим - провести колонну до вражеской точки")]
	public bool gameModeFrontline;
	
	[SkipRename]
	[Header("Сколько команда должна скопить очков для захвата")]
	public int pointsToWin = 1200;

	[SkipRename]
	[Header("Сколько длится бой в минутах")]
	public int timer = 60;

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
	[Header("Опорный пункт команды 1")]
	public string team1stronghold = string.Empty;

	[SkipRename]
	[Header("Опорный пункт команды 2")]
	public string team2stronghold = string.Empty;
	
	[SkipRename]
	[Header("Игровой режим - по числу зон высадки")]
	public bool gameModeSimpleCount;
	
	/// <summary>
	/// Set in Start, so it stays null until this object's Start has run.
	/// </summary>
	public static MapDescriptor Ref;
	
	private float team1percent;
	private float team2percent;

	void Start()
	{
		Ref = this;
		Battlefield.MapReporting();
		
		// Called by name, so renaming CalculateTeamPercent would stop the updates without any
		// error at build time.
		InvokeRepeating("CalculateTeamPercent", 2, 2);
	}

	public bool IsPointGame()
	{
		return showTeamPoints;
	}

	private void CalculateTeamPercent() 
	{
		if (PlayerData.IsHistoric) {
			return;
		}
		// Mode flags are tested in this order, so when gameModeSimple is on the other modes are
		// ignored.
		if(gameModeSimple)
		{
			// Points are truncated to int before dividing: 600 points plus 150 temporary, out of
			// 1200, gives 62.5.
			team1percent = 100f* ((int)Battlefield.Team1Points + (int)Battlefield.Team1Temporary)/pointsToWin;
			team2percent = 100f* ((int)Battlefield.Team2Points + (int)Battlefield.Team2Temporary)/pointsToWin;
		}
		else if(gameModeFrontline)
		{
			team1percent = GetFrontlineCapturePercent(1);
			team2percent = GetFrontlineCapturePercent(2);
		}
		else if(gameModeSimpleCount)
		{
			team1percent = GetCapturePercent(1);
			team2percent = GetCapturePercent(2);
		}
	}

	/// <summary>
	/// Every landing zone counts equally, whatever its type.
	/// </summary>
	private float GetCapturePercent(int team) 
	{
		// With 4 zones all held by the team the result is 4/4 = 100%.
		var total = 0;
		var teamed = 0f;
		foreach(var lz in Battlefield.landingZones.Values)
		{
			if(lz.team == team)
				teamed++;

			total++;
		}

		return 100f * teamed / total;
	}

	/// <summary>
	/// Holding the enemy stronghold returns 100, and a convoy stronghold must also be reinforced
	/// with vehicles. Otherwise the total starts at 1 for the stronghold and each other zone adds
	/// 1. A normal held zone scores 1, and a held convoy zone scores 0.5 each for vehicles and
	/// soldiers. With the stronghold plus three zones, one held normally and one convoy holding
	/// only vehicles, 1.5 of 4 gives 37.5.
	/// </summary>
	private float GetFrontlineCapturePercent(int team) 
	{
		var stronghold = Battlefield.GetLandingZone (team == 1 ? team2stronghold : team1stronghold);

		if (stronghold is ConvoyZone)
		{
			var convoyStrongUntouched = (ConvoyZone)stronghold;
			if (convoyStrongUntouched.IsReinforcedWithVehicles () && convoyStrongUntouched.team == team)
				return 100f;
		}
		else
		{
			if (stronghold.team == team)
				return 100f;
		}


		int total = 1;
		float teamed = 0f;

		foreach(var lz in Battlefield.landingZones.Values)
		{
			if (lz == stronghold)
				continue;
			
			if (lz is ConvoyZone)
			{
				var convoyZone = (ConvoyZone)lz;
				if (convoyZone.team == team)
				{
					if (convoyZone.IsVehiclesOnPremises ()) {
						teamed += 0.5f;
					}
					if (convoyZone.IsSoldiersOnPremises ()) {
						teamed += 0.5f;
					}
				}
			}
			else
			{
				if(lz.team == team)
					teamed += 1f;
			}

			total ++;
		}
		
		return 100f * teamed / total;
	}

	/// <summary>
	/// Holding the enemy stronghold with vehicles gives 100. Otherwise it scores four 22.5-point
	/// bands from the team's first line to its fourth, using the deepest line with any capture. For
	/// example, 2 of 4 zones on the fourth line gives 67.5 + 11.25 = 78.75.
	/// </summary>
	private float GetTeamCapturePercent(int team) 
	{
		var stronghold = Battlefield.GetLandingZone (team == 1 ? team2stronghold : team1stronghold);
		float teamed = 0f;
		
		if (stronghold.GetTeam () == team && stronghold.IsReinforcedWithVehicles ()) 
		{
			teamed = 100f;
		} 
		else 
		{
			var line = GetLZLine(team, 4);
			var captured = Battlefield.AmountOfCaptured(line, team);
			
			if(captured > 0)
			{
				teamed = 67.5f + 22.5f * captured / line.Length;
			}
			else
			{
				line = GetLZLine(team, 3);
				captured = Battlefield.AmountOfCaptured(line, team);
				
				if(captured > 0)
				{
					teamed = 45 + 22.5f * captured / line.Length;
				}
				else
				{
					line = GetLZLine(team, 2);
					captured = Battlefield.AmountOfCaptured(line, team);
					
					if(captured > 0)
					{
						teamed = 22.5f + 22.5f * captured / line.Length;
					}
					else
					{
						line = GetLZLine(team, 1);
						captured = Battlefield.AmountOfCaptured(line, team);
						
						if(captured > 0)
						{
							teamed = 22.5f * captured / line.Length;
						}
						else
						{
							teamed = 0;
						}
					}
				}
			}
		}

		return teamed;
	}
	
	/// <summary>
	/// Lines are mirrored for team 2, so its first line is team 1's fourth. Indexes outside 1 to 4
	/// fall back to the first line.
	/// </summary>
	private string[] GetLZLine(int team, int index)
	{
		switch(index)
		{
			case 1:
				return team == 1 ? firstLine : fourthLine;
			case 2:
				return team == 1 ? secondLine : thirdLine;
			case 3:
				return team == 1 ? thirdLine : secondLine;
			case 4:
				return team == 1 ? fourthLine : firstLine;
		}

		return team == 1 ? firstLine : fourthLine;
	}

	public float GetTeamPercent(int team)
	{
		if(team == 1) 
		{
			return team1percent;
		}
		
		return team2percent;
	}
	
	public bool ShouldCalculateTeampoints()
	{
		return gameModeSimple;
	}
	
	/// <summary>
	/// A timer of 0 falls back to 27 minutes.
	/// </summary>
	public int GetModeTimerMinutes()
	{
		if(timer != 0) return timer;
		
		return 27;
	}
	
	public float GetModeTimerSeconds()
	{
		if(timer != 0) return timer * 60f;
		
		return (27 * 60f);
	}

	/// <summary>
	/// A player win gives team 1 100 and team 2 0, and a loss gives the reverse.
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
			team1percent = 0;
			team2percent = 100;
		}
	}
}
