/*
 * Common base for networked helicopters treated as combat targets. It answers target queries from
 * its stored actor, team and armament fields, and passes position, size, spotting and hover
 * questions to its ModelBehaviour, so modelBeh must be assigned before those calls are made.
 * Subclasses decide whether a helicopter is local or remote and fill in the protected fields. A
 * single lazily found CameraController is shared by every helicopter, and AttachCameraToHelicopter
 * points it at this model. A coroutine switches navigation lights on and off by distance, and the
 * time of the last IRCM launch is stored for GetLastIRCMLaunch.
 */
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using CombatHelicopters.Behaviours.HeliPartsBehaviours;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;

using System;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;

public abstract class PhotonHelicopterBase : PossibleTarget
{
	/// <summary>
	/// A plain static delegate field that starts with an empty handler, so it can be invoked
	/// without a null check.
	/// </summary>
	public static Action<PhotonHelicopterBase, int> OnWeaponSwitched = (a, b) => { };

	public abstract bool IsLocalHelicopter();
	public abstract bool IsRemoteHelicopter();
	public abstract string GetPlayerName();

	[CanBeNull]
	public static CameraController CameraController
	{
		get
		{
			// Unity's overloaded null check is also true for a destroyed controller, so the lookup
			// runs again after the camera object is destroyed.
			if (_cameraController == null)
			{
				// GameObject.Find returns only active objects, so an inactive camera base falls
				// through to the scene scan below.
				var cameraBase = GameObject.Find(CameraController.CameraBaseObjectName);
				if (cameraBase == null)
				{
					var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
					var sceneRootObjects = scene.GetRootGameObjects();

					// missing game mode obj then photon change scene and instantiate Ingame objects automatically.
					// it is oldest prefab someprefab <- activeInHeirarchy true - unusable. looks like in the middle of activating, 
					// import prefab to Ingame scene and recreate reference
					const string GameModeName = "GameMode";
					// Checks each root object by name and, for the root named GameMode, its direct
					// children only. The first match ends the scan.
					for (var i = 0; i < sceneRootObjects.Length; i++)
					{
						var rootObject = sceneRootObjects[i];
						if (rootObject.name == CameraController.CameraBaseObjectName)
						{
							cameraBase = rootObject;
							break;
						}

						if (string.Equals(rootObject.name, GameModeName))
						{
							var gameMode = rootObject.transform;
							for (int j = 0; j < gameMode.childCount; j++)
							{
								var child = gameMode.GetChild(j);
								if (string.Equals(child.name, CameraController.CameraBaseObjectName))
								{
									cameraBase = child.gameObject;
									break;
								}
							}
						}

						if (cameraBase != null)
						{
							break;
						}
					}

					if (cameraBase != null)
					{
						// Activated so that later GameObject.Find calls can locate it directly.
						cameraBase.SetActive(true);
					}
				}

				if (cameraBase != null)
				{
					_cameraController = cameraBase.GetComponent<CameraController>();
					
					if (_cameraController == null)
					{
						Debug.Log("PhotonHelicopterBase couldn't find CameraController component, adding it");
						_cameraController = cameraBase.AddComponent<CameraController>();
					}
				}
				else
				{
					Debug.LogError("PhotonHelicopterBase couldn't find CameraController gameObject");
				}
			}
			return _cameraController;
		}
	}

	private static CameraController _cameraController;


	public ModelBehaviour ModelBehaviour => modelBeh;

	protected int actorNr;
	protected EnhancedNationTeam team;
	protected int armamentId;
	protected int gunners;
	protected bool flares;
	protected int camoNum;
	protected EnhancedHelicopterInfo helicopterInfo;
	protected EnhancedLandingCenter landingCenter;
	protected ModelBehaviour modelBeh;
	protected Vector3 basePosition;
	protected bool dead;
	
	private bool lightsOff;
	
	/// <summary>
	/// Polls every half second while the helicopter is alive. The lights stay on only when the
	/// helicopter is within 500 units of its base position and the main camera is within 400 units
	/// of the helicopter; for example, at 300 units from base with the camera 450 away, they switch
	/// off. Messages go out only when the state changes, and a final off message is sent after
	/// death.
	/// </summary>
	protected IEnumerator ControlNavigationLights()
	{
		yield return new WaitForSeconds(0.5f);
		while (!dead)
		{
			var needOff = lightsOff;
			if (Vector3.Distance(transform.position, basePosition) < 500)
			{
				if (Vector3.Distance(transform.position, Camera.main.transform.position) > 400)
				{
					needOff = true;
				}
				else
				{
					needOff = false;
				}
			}
			else
			{
				needOff = true;
			}

			if (needOff != lightsOff)
			{
				lightsOff = needOff;
				if (lightsOff)
				{
					BroadcastMessage("NavigationLightsOff", SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					BroadcastMessage("NavigationLightsOn", SendMessageOptions.DontRequireReceiver);
				}
			}

			yield return new WaitForSeconds(0.5f);
		}
		lightsOff = true;
		BroadcastMessage("NavigationLightsOff", SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Zero until RecordIRCMLaunch stores the current Time.time.
	/// </summary>
	protected float lastIRCMLaunch = 0;

	protected void RecordIRCMLaunch()
	{
		lastIRCMLaunch = Time.time;
	}

	public override float GetLastIRCMLaunch()
	{
		return lastIRCMLaunch;
	}

	public Vector3 StartPosition()
	{
		return basePosition;
	}

	public override EnhancedNationTeam GetTeam()
	{
		return team;
	}

	protected string modelname = "";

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
        if (transform == null)
        {
            return Vector3.zero;
        }
		return transform.position;
	}

	public override Vector3 GetCenterPosition()
	{
		// Lowers the pivot by the model's reported height to get the centre.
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

	public HeliPosition GetLastPosition()
	{
		return modelBeh.GetLastPosition();
	}

	/// <summary>
	/// Extrapolates in a straight line along the yaw heading at forward speed, ignoring pitch and
	/// climb. For example, yaw 90, speed 50 and time 2 give the last position plus (100, 0, 0).
	/// </summary>
	public Vector3 PredictCenterPositionIn(float time)
	{
		var result = GetLastPosition().position;
		var direction = Quaternion.Euler(0, modelBeh.GetLastPosition().direction.y, 0) * Vector3.forward;
		direction *= modelBeh.GetLastPosition().GetForwardSpeed();
		direction *= time;
		result += direction;
		return result;
	}
	
	public override float GetRadioAltitude()
	{
		return modelBeh.GetLastPosition().radioHeight;
	}

	public override int GetTargetId()
	{
		return GetActorId();
	}

	public override int GetTargetType()
	{
		return (int)TargetType.AirTarget;
	}
	
	public EnhancedHelicopterInfo GetHelicopterInfo()
	{
		return helicopterInfo;
	}

    public EnhancedHelicopterCombatClass GetCombatClass()
    {
        return helicopterInfo.GetCombatClass(GetArmamentNum());
    }

	public EnhancedLandingCenter GetLandingCenter()
	{
		return landingCenter;
	}

	public virtual void CargoWasDetached()
	{
		modelBeh.CargoDetached();
	}

	public override bool IsGroundTarget() { return false; }

	public override bool IsGunAirTarget() { return true; }
	public override bool IsHeatAirTarget() { return true; }
	public override bool IsRadarAirTarget() { return true; }

	public override bool IsDead() { return dead; }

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

	public virtual bool IsSpecialMode()
	{
		return false;
	}

	public virtual bool IsCockpitMode()
	{
		return false;
	}

	public void AttachCameraToHelicopter()
	{
		// all the time we do it, because camera can be destroyed time to time
		var helicopterBody = transform.Find("Body").GetChild(0);

		// The model is the first child of Body. If that model has no CameraPosition child, the
		// camera falls back to DefaultDirection.
		var cameraPosition = helicopterBody.Find("CameraPosition");
		if (cameraPosition == null)
		{
			cameraPosition = helicopterBody.Find("DefaultDirection");
		}

		CameraController.ModelToFollow(modelBeh, cameraPosition, this);
	}
}
