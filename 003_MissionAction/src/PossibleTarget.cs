/*
 * Abstract base for anything that can be targeted. Subclasses supply positions, death state and
 * team, and may override the air, ground and target-type queries, whose defaults describe a plain
 * ground target. It also keeps a timed paint mark: PaintForNext sets an end time, the paint
 * queries compare it with Time.time, and PaintRemoved ends it at once. GetTarget maps a target
 * type and id back to a helicopter or UFO.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;

public abstract class PossibleTarget : NetworkEntityBehaviour
{
	public const int TARGET_NONE = 0;
	public const int TARGET_VEHICLE = 1;
	public const int TARGET_POSITION = 2;
	public const int TARGET_SOLDIER = 3;
	public const int TARGET_DYNAMIC_TURRET = 4;
	public const int TARGET_HELICOPTER = 5;
	public const int TARGET_UFO_HELICOPTER = 6;
	
	protected override void ReceiveNetworkMessage (ExitGames.Client.Photon.Hashtable mes)
	{
		Debug.LogError("PossibleTarget " + name + " ReceiveNetworkMessage for network entity but does not implement it");
	}
	
	public abstract Vector3 GetCenterPosition();
	public abstract Vector3 GetCurrentPosition();
	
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
		return 1.0f;
	}
	
	public abstract bool IsDead();
	public abstract int GetTeam();
	
	/// <summary>
	/// By default this returns the world height of the center, not the height above ground.
	/// </summary>
	public virtual float GetRadioAltitude()
	{
		return GetCenterPosition().y;
	}
	
	public virtual float GetLastIRCMLaunch()
	{
		// Возвращает время последнего запуска IRCM
		return 0;
	}
	
	#region Painting
	
	private int painterId = -1;
	
	private float paintedTill;
	private bool wasPainted = false;
	
	public bool StillPainted()
	{
		return paintedTill > Time.time; 
	}
	
	public bool IsPainted()
	{
		return StillPainted();
	}
	
	/// <summary>
	/// Returns true only once per painting, on the first call after the mark has expired, and then
	/// clears wasPainted.
	/// </summary>
	public bool IsPaintDriedUp()
	{
		bool driedUp = false;
		if (wasPainted) {
			if (!StillPainted()) {
				wasPainted = false;
				driedUp = true;
			} else {
				driedUp = false;
			}
		} else {
			driedUp = false;
		}
		return driedUp;
	}
	
	public bool IsPaintedBy(int playerId)
	{
		return paintedTill > Time.time && painterId == playerId; 
	}
	
	/// <summary>
	/// Extending an active paint keeps the first painter, because painterId changes only when the
	/// target was not painted. For example, if player 3 paints for 20 s and player 5 paints again
	/// 10 s later, the mark lasts 20 more seconds but IsPaintedBy(3) stays true.
	/// </summary>
	public virtual void PaintForNext(float seconds, int paintedBy = -1, bool save = false)
	{
		bool repaint = !StillPainted();
		
		paintedTill = Time.time + seconds;
		if (repaint) {
			painterId = paintedBy;
		}
		
		wasPainted = true;
	}
	
	public int PaintedForHowManySeconds()
	{
		if (StillPainted()) {
			// The result is truncated, so 2.9 s left reports 2.
			return (int)(paintedTill - Time.time);
		} else {
			return 0;
		}
	}
	
	public void PaintRemoved()
	{
		paintedTill = Time.time;
	}
	
	#endregion
	
	#region Networking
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
	#endregion
	
	#region Static
	/// <summary>
	/// Only the helicopter and UFO types are resolved; any other type logs an error and returns
	/// null.
	/// </summary>
	public static PossibleTarget GetTarget(int targetType, int targetId)
	{
		switch(targetType) {
		case TARGET_HELICOPTER:
			return Battlefield.GetPhotonHelicopter(targetId);
		case TARGET_UFO_HELICOPTER:
			return UFOScript.FindUFO(targetId);
		default:
			Debug.LogError("ERROR! PossibleTarget.GetTarget does not exist for targetType = " + targetType);
			return null;
		}
	}
	#endregion
	
	#region Booking system
	public class Booked
	{
		public PossibleTarget target;
		public float when;
	}
	#endregion
}
