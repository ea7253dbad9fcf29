/*
 * Gives the rest of the game shared parent transforms for spawned effects, rockets, vehicles,
 * troops and turrets, plus fixed layer masks for physics queries. Each root is looked up by name
 * on first read, created if the scene has none, and then cached.
 */
using UnityEngine;

public static class Helper
{
	/// <summary>
	/// Lazy holder for one named root object. Unity's overloaded null check also treats a destroyed
	/// object as null, so after a scene change removes the root, the next read finds or creates a
	/// fresh one.
	/// </summary>
	private class RootObjectController
	{
		private string ObjectName;
		
		private Transform _Transform;

		public RootObjectController(string objectName)
		{
			ObjectName = objectName;
		}

		public Transform Transform
		{
			get 
			{
				if(_Transform != null) return _Transform;
				
				GameObject go = GameObject.Find(ObjectName);
				
				// When no object with that name exists in the loaded scenes, a new empty one is
				// made, so the getter never returns null.
				if(go == null)
				{
					go = new GameObject(ObjectName);
					go.transform.Reset();
				}
				
				_Transform = go.transform;
				
				return _Transform;
			}
		}
	}
	
	private static RootObjectController _EffectsRoot  = new RootObjectController("_Effects");

	public static Transform EffectsRoot
	{
		get { return _EffectsRoot.Transform; }
	}

	private static RootObjectController _RocketsRoot  = new RootObjectController("_RocketRoot");
	
	public static Transform RocketsRoot
	{
		get { return _RocketsRoot.Transform; }
	}

	private static RootObjectController _VehiclesRoot  = new RootObjectController("_Vehicles");
	
	public static Transform VehiclesRoot
	{
		get { return _VehiclesRoot.Transform; }
	}

	private static RootObjectController _TroopsRoot  = new RootObjectController("_Troops");
	
	public static Transform TroopsRoot
	{
		get { return _TroopsRoot.Transform; }
	}

    private static RootObjectController _TurretsRoot = new RootObjectController("_Turrets");

    public static Transform TurretsRoot
    {
        get { return _TurretsRoot.Transform; }
    }


    /// <summary>
    /// Bit masks for raycasts and overlap checks. The combined masks are built with bitwise OR, so
    /// each of them contains every bit of GroundLayers plus its own extra layers.
    /// </summary>
    public static readonly LayerMask MetallOrHardLayers   = 145408;	
	public static readonly LayerMask GroundLayers         = 1792;          	// Только поверхность земли или искючительно стоячая вода
	public static readonly LayerMask ObstaclesLayers      = GroundLayers | 16; 		
	public static readonly LayerMask TerrainLayers        = 272;
	public static readonly LayerMask GroundWithTroopsLayers = GroundLayers | 2048;	 				// Земная поверхность с непроходимыми для солдат объектами
	public static readonly LayerMask ObstaclesForMovingVehicles = GroundLayers | 2048 | 4096 | 8192 | 131072; // Объекты для завода транспорта
	public static readonly LayerMask AimLayers 				= GroundLayers | 16 | 4096; 	// для прицельной камеры - чисто ландшафт и объекты
	public static readonly LayerMask AirTargetLayers        = 4096;	// для определения боевого состояния летчика - объекты, по которым летчик может стрелять
}
