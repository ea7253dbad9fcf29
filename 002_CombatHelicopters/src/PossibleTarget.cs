/*
 * Base for anything weapons can target. Subclasses supply position, death state and team, while
 * this class keeps a timed paint mark and maps a network target type and id back to an object.
 * Painting stores an expiry time and remembers the painter who started the current mark.
 * IsPaintDriedUp reports a lapsed mark once.
 */
using CombatHelicopters.Common;
using UnityEngine;

public abstract class PossibleTarget : NetworkEntityBehaviour
{
	public class Booked
	{
		public PossibleTarget target;

		public float when;
	}

	public const int TARGET_NONE = 0;

	public const int TARGET_VEHICLE = 1;

	public const int TARGET_POSITION = 2;

	public const int TARGET_SOLDIER = 3;

	public const int TARGET_DYNAMIC_TURRET = 4;

	public const int TARGET_HELICOPTER = 5;

	public const int TARGET_UFO_HELICOPTER = 6;

	private float paintedTill;

	private bool wasPainted;

	private int painterId = -1;

	public abstract Vector3 GetCenterPosition();

	public abstract Vector3 GetCurrentPosition();

	public abstract bool IsDead();

	public abstract EnhancedNationTeam GetTeam();

	protected override void ReceiveNetworkMessage(ExitGames.Client.Photon.Hashtable mes)
	{
		Debug.LogError("PossibleTarget " + base.name + " ReceiveNetworkMessage for network entity but does not implement it");
	}

	public virtual bool IsGroundTarget()
	{
		return true;
	}

	public virtual bool IsGunAirTarget()
	{
		return false;
	}

	public virtual bool IsHeatAirTarget()
	{
		return false;
	}

	public virtual bool IsRadarAirTarget()
	{
		return false;
	}

	public virtual float GetSizeCoefficient()
	{
		return 1f;
	}

	public virtual float GetRadioAltitude()
	{
		return GetCenterPosition().y;
	}

	public virtual float GetLastIRCMLaunch()
	{
		return 0f;
	}

	public bool StillPainted()
	{
		return paintedTill > Time.time;
	}

	public bool IsPainted()
	{
		return StillPainted();
	}

	public bool IsPaintDriedUp()
	{
		bool result;
		// Returns true exactly once after a mark lapses, clearing wasPainted so that later calls
		// return false until the next paint.
		if (wasPainted)
		{
			if (!StillPainted())
			{
				wasPainted = false;
				result = true;
			}
			else
			{
				result = false;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	public bool IsPaintedBy(int playerId)
	{
		return paintedTill > Time.time &&
		       painterId == playerId;
	}

	public virtual void PaintForNext(float seconds, int paintedBy = -1, bool save = false)
	{
		bool freshPaint = !StillPainted();
		paintedTill = Time.time + seconds;
		// Repainting an active mark extends it but keeps the original painter.
		if (freshPaint) painterId = paintedBy;
		wasPainted = true;
	}

	public int PaintedForHowManySeconds()
	{
		if (StillPainted())
		{
			// The result truncates toward zero, so 2.7 seconds left returns 2.
			return (int)(paintedTill - Time.time);
		}
		return 0;
	}

	public void PaintRemoved()
	{
		// Setting the expiry to now ends the mark, because StillPainted needs a strictly later
		// expiry. wasPainted stays set, so IsPaintDriedUp then reports the lapse.
		paintedTill = Time.time;
	}

	public virtual int GetTargetType()
	{
		return TARGET_NONE;
	}

	public virtual int GetTargetId()
	{
		return 0;
	}

	public void DecodeTargetFromNetwork()
	{
	}

	public static PossibleTarget GetTarget(int targetType, int targetId)
	{
		// Only the helicopter and UFO types resolve; any other type logs an error and returns
		// null.
		switch (targetType)
		{
		case TARGET_HELICOPTER:
			return Battlefield.GetPhotonHelicopter(targetId);
		case TARGET_UFO_HELICOPTER:
			return UFOScript.FindUFO(targetId);
		default:
			Debug.LogError("ERROR! PossibleTarget.GetTarget does not exist for targetType = " + targetType);
			return null;
		}
	}
}
