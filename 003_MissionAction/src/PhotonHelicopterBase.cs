/*
 * Shared base for networked helicopters that exposes team, actor number, position and model data
 * to targeting code through the PossibleTarget overrides. Most queries delegate to the
 * ModelBehaviour in modelBeh, so it must be assigned before they are called. A coroutine switches
 * navigation lights by distance until the helicopter dies. All instances share one lazily found
 * camera controller for AttachCameraToHelicopter.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;
using Dictionary = System.Collections.Generic.Dictionary<byte, object>;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections.Generic;
using System.Collections;

public abstract class PhotonHelicopterBase : PossibleTarget 
{
	protected int actorNr;
	protected int team;
	protected string modelname = string.Empty;
	protected int armamentId;
	protected int gunners;
	protected bool flares;
	protected int camoNum;
	protected HelicopterInfo helicopterInfo;
	protected LandingCenter landingCenter;
	protected ModelBehaviour modelBeh;
	
	protected Vector3 basePosition;
	protected bool dead = false;
	private static CameraController _CameraController;
	private bool lightsOff;

	protected float lastIRCMLaunch;

	/// <summary>
	/// Found by object name on first use and then cached. If the object is missing, the property
	/// returns null and searches again on the next access; if the component is missing, it is
	/// added. Unity's null check also treats a destroyed controller as null, which triggers a fresh
	/// lookup.
	/// </summary>
	public static CameraController CameraController 
	{
		get
		{
			if (_CameraController == null)
			{
				GameObject cameraController = GameObject.Find(CameraController.CameraBaseObjectName);
				if (cameraController != null)
				{
					_CameraController = cameraController.GetComponent<CameraController>();
					if (_CameraController == null)
					{	
						Debug.Log("PhotonHelicopterBase couldn't find CameraController component, adding it");
						_CameraController = cameraController.AddComponent<CameraController>();
					}
				}
				else
				{
					Debug.LogError("PhotonHelicopterBase couldn't find CameraController gameObject");
				}	
			}
			return _CameraController;
		}
	}

	public static Action<PhotonHelicopterBase, int> OnWeaponSwitched = (a, b) => {};
	
	public ModelBehaviour ModelBehaviour {get{return modelBeh;}}
	
	/// <summary>
	/// Checks every half second. Lights stay on only while the helicopter is within 500 units of
	/// basePosition and within 400 of the main camera; for example, 300 from base and 450 from the
	/// camera turns them off. A message goes out only when the state changes. Once dead, the loop
	/// ends with the lights forced off.
	/// </summary>
	protected IEnumerator ControlNavigationLights()
	{
		yield return new WaitForSeconds(0.5f);
		
		while (!dead)
		{			
			bool requiredLightsOffState = this.lightsOff;
			if(Vector3.Distance(transform.position, basePosition) < 500)
			{
				if(Vector3.Distance(transform.position, Camera.main.transform.position) > 400)
					requiredLightsOffState = true;
				else
					requiredLightsOffState = false;
			}
			else
				requiredLightsOffState = true;
				
			if (requiredLightsOffState != this.lightsOff)
			{
				this.lightsOff = requiredLightsOffState;
				if (this.lightsOff)					
					BroadcastMessage("NavigationLightsOff", SendMessageOptions.DontRequireReceiver);
				else
					BroadcastMessage("NavigationLightsOn", SendMessageOptions.DontRequireReceiver);
			}
			yield return new WaitForSeconds(0.5f);
		}
		lightsOff = true;
		BroadcastMessage("NavigationLightsOff", SendMessageOptions.DontRequireReceiver);
	}
	
	/// <summary>
	/// Stores Time.time for GetLastIRCMLaunch; the value stays 0 until the first launch.
	/// </summary>
	protected void RecordIRCMLaunch()
	{
		lastIRCMLaunch = Time.time;
	}
	
	public override float GetLastIRCMLaunch()
	{
		return lastIRCMLaunch;
	}
	
	public abstract bool IsLocalHelicopter();
	public abstract bool IsRemoteHelicopter();

	public abstract string GetPlayerName();

    public Vector3 StartPosition()
    {
		return basePosition;
    }

	public override int GetTeam()
	{
		return this.team;
	}
	
	public string GetModelName()
	{
		return modelname;
    }

    public int GetArmamentNum()
	{
		return armamentId;
	}

	public override Vector3 GetCurrentPosition()
	{
        return transform.position;
	}

	public override Vector3  GetCenterPosition()
	{	
        // Moves down from the transform position by the model's helicopter height.
        return transform.position - new Vector3(0, modelBeh.GetHelicopterHeight(), 0);
    }
	
	public float GetSpottingDistance()
	{
		return modelBeh.GetSpottingDistance();
	}
	
	public float GetSpottingDistanceByHelicopter(float height, float max)
	{
		return modelBeh.GetSpottingDistanceFromHelicopter(height, max);
	}

    public Helicopters.HeliPosition GetLastPosition()
	{
		return modelBeh.GetLastPosition();
    }

    /// <summary>
    /// Extrapolates in a straight line from the last recorded position along the yaw heading only,
    /// so pitch, roll and climb are ignored and y stays unchanged. Example: yaw 90, forward speed
    /// 50 and time 2 give last.position plus (100, 0, 0).
    /// </summary>
    public Vector3 PredictCenterPositionIn(float time)
    {
        Helicopters.HeliPosition last = GetLastPosition();

        Quaternion rotation = Quaternion.Euler(0, last.direction.y, 0); // last.direction is euler angles representation of current rotation
        Vector3 orientation = rotation * Vector3.forward;

        orientation *= last.GetForwardSpeed();
        orientation *= time;

        return last.position + orientation;
    }

	public override float GetRadioAltitude()
	{
	    return GetLastPosition().radioHeight;
	}
	
	/// <summary>
	/// A helicopter uses its actor number as its target id.
	/// </summary>
	public override int GetTargetId()
	{
		return GetActorId();
	}
	
	public override int GetTargetType()
	{
		return 5;
	}

	public HelicopterInfo GetHelicopterInfo()
	{
		return helicopterInfo;
	}
	
	public HelicopterInfo.CombatClass GetCombatClass()
	{
		// The combat class depends on the selected armament as well as the helicopter info.
		return helicopterInfo.GetCombatClass(GetArmamentNum());
	}
	
	public LandingCenter GetLandingCenter()
	{
		return landingCenter;
	}

	public virtual void CargoWasDetached()
	{
		modelBeh.CargoDetached();
	}

	public override bool IsGroundTarget() { return false;}
	public override bool IsGunAirTarget() { return true;}
	public override bool IsHeatAirTarget(){ return true;}
	public override bool IsRadarAirTarget(){return true;}

	public override bool IsDead()
	{
		return dead;
	}
	
	public int GetActorId()
	{
		return actorNr;
	}
	
	public override float GetSizeCoefficient()
	{
		return modelBeh.GetSizeCoefficient();		
	}
	
	public bool IsHelicopterHovering()
	{
		return modelBeh.IsHovering();
	}

	public virtual bool IsSpecialMode(){return false;}
	public virtual bool IsCockpitMode(){return false;}

	/// <summary>
	/// Expects the model as the first child of a child named Body. The camera mounts at
	/// CameraPosition if present, otherwise at DefaultDirection.
	/// </summary>
	public void AttachCameraToHelicopter()
	{
		Transform body = transform.Find("Body").GetChild(0);
		Transform cameraPosition =  body.Find("CameraPosition");
		if (cameraPosition == null)
		{
			cameraPosition = body.Find("DefaultDirection");
		}
		CameraController.ModelToFollow(modelBeh, cameraPosition, this);
	}
}
