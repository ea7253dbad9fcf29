/*
 * Holds the shared layer masks for physics queries and finds or creates named root GameObjects
 * that group spawned effects, rockets, vehicles, troops and turrets. Each root is looked up by
 * name on first access and cached in a nested controller.
 */
using UnityEngine;

public static class Helper {

	/// <summary>
	/// The first mask values are raw bit patterns, and the later masks OR them with named layer
	/// masks, so a layer set on either side is included.
	/// </summary>
	public static readonly LayerMask MetallOrHardLayers = 145408;
	public static readonly LayerMask GroundLayers = 1792;
	public static readonly LayerMask ObstaclesLayers = GroundLayers | UnityConstants.Layers.WaterMask;
	public static readonly LayerMask TerrainLayers = 272;

	public static readonly LayerMask GroundWithTroopsLayers = GroundLayers | UnityConstants.Layers.GroundForcesMask;
	public static readonly LayerMask ObstaclesForMovingVehicles = GroundLayers | UnityConstants.Layers.GroundForcesMask | UnityConstants.Layers.HelicoptersMask | UnityConstants.Layers.DeadHelicopterMask | UnityConstants.Layers.BoatsMask;

	public static readonly LayerMask AimLayers = GroundLayers | UnityConstants.Layers.WaterMask | UnityConstants.Layers.HelicoptersMask;

	public static readonly LayerMask AirTargetLayers = UnityConstants.Layers.HelicoptersMask;


	#region Root objects
	/// <summary>
	/// These initializers only store the names, and no scene lookup happens until a root's
	/// Transform is first read.
	/// </summary>
	static RootObjectController _EffectsRoot = new RootObjectController("_Effects");
	static RootObjectController _RocketsRoot = new RootObjectController("_RocketRoot");
	static RootObjectController _VehiclesRoot = new RootObjectController("_Vehicles");
	static RootObjectController _TroopsRoot = new RootObjectController("_Troops");
	static RootObjectController _TurretsRoot = new RootObjectController("_Turrets");

	public static Transform EffectsRoot {
		get {
			return _EffectsRoot.Transform;
		}
	}

	public static Transform RocketsRoot {
		get {
			return _RocketsRoot.Transform;
		}
	}

	public static Transform VehiclesRoot {
		get {
			return _VehiclesRoot.Transform;
		}
	}

	public static Transform TroopsRoot {
		get {
			return _TroopsRoot.Transform;
		}
	}

	public static Transform TurretsRoot {
		get {
			return _TurretsRoot.Transform;
		}
	}

	class RootObjectController {
		string ObjectName;
		Transform _Transform;

		public RootObjectController(string objectName) {
			ObjectName = objectName;
		}

		public Transform Transform {
			get {
				// Unity's overloaded null check treats a destroyed object as null, so a root
				// destroyed with its scene is found or created again on the next access.
				if (_Transform != null) {
					return _Transform;
				}
				// GameObject.Find returns only active objects, so an inactive object with this
				// name leads to a second one being created.
				var gameObject = GameObject.Find(ObjectName);
				if (gameObject == null) {
					gameObject = new GameObject(ObjectName);
					gameObject.transform.Reset();
				}
				_Transform = gameObject.transform;
				return _Transform;
			}
		}
	}
	#endregion
}
