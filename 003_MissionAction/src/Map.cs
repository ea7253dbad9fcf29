/*
 * Keeps static, process-wide registries of helicopter positions, tank and AA target points, and
 * building objects, each keyed by an integer id. Update methods insert an id on first sight and
 * overwrite it afterwards. Remove methods drop ids from these registries, and Clear empties all
 * four. Because every dictionary is static, all callers share the same data until Clear is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class Map {
  /// <summary>
  /// Helicopter positions, keyed by whatever id is passed to UpdatePos; the remote helicopter
  /// passes its actor number.
  /// </summary>
  private static Dictionary <int, PositionOnMap> map = new Dictionary<int, PositionOnMap>();
  private static Dictionary <int, Vector3> tanks = new Dictionary<int, Vector3>();
  private static Dictionary <int, Vector3> aa = new Dictionary<int, Vector3>();
  private static Dictionary <int, GameObject> buildings = new Dictionary<int, GameObject>();
  
  public static Dictionary <int, PositionOnMap> Helicopters {
    get { return map; }
  }
  
  public static Dictionary <int, Vector3> Tanks {
    get { return tanks; }
  }
  
  public static Dictionary <int, Vector3> AA {
    get { return aa; }
  }
  
  /// <summary>
  /// An existing entry is changed in place, so a PositionOnMap taken from Helicopters earlier keeps
  /// showing the newest position and direction.
  /// </summary>
  public static void UpdatePos(int id, Vector3 pos, float direction) {
    if (map.ContainsKey(id)) {
      map[id].Update(pos, direction);
    } else {
      map.Add(id, new PositionOnMap(pos, direction));
    }
  }
  
  public static void Remove(int id) {
    map.Remove(id);
  }
  
  public static void UpdateTank(int id, Vector3 point) {
    if (tanks.ContainsKey(id)) {
      tanks[id] = point;
      }
    else {
      tanks.Add(id, point);
    }
  }
  
  public static void UpdateAA(int id, Vector3 point) {
    if (aa.ContainsKey(id)) {
      aa[id] = point;
      }
    else {
      aa.Add(id, point);
    }
  }
  
  /// <summary>
  /// An id present in both the tank and AA tables is removed from both.
  /// </summary>
  public static void RemoveTarget(int id) {
    if (tanks.ContainsKey(id)) {
        tanks.Remove(id);
    }
    if (aa.ContainsKey(id)) {
        aa.Remove(id);
    }
  }
  
  public static void RegisterBuilding(int id, GameObject go) {
    // Dictionary.Add throws on an id that is already registered, so each building id must be
    // registered only once.
    buildings.Add(id, go);
  }
  
  public static void BuildingDeadInternally(int id) {
    if(buildings.Remove(id)) {
      if (PhotonStarter.Ref != null) {
      }
    }
  }
  
  /// <summary>
  /// The entry is removed before the message is sent, so a repeated call for the same id finds
  /// nothing and the building is told only once.
  /// </summary>
  public static void BuildingDeadExternally(int id) {
    if(buildings.ContainsKey(id)) {
      GameObject go = buildings[id];
      buildings.Remove(id);
      go.SendMessage("DeadExternally");
    }
  }
  
  public static void Clear() {
    map.Clear();
    tanks.Clear();
    aa.Clear();
    buildings.Clear();
  }

  public class PositionOnMap {
    public Vector3 position;
    public float direction;
    
    public PositionOnMap(Vector3 v3, float d) {
      position = v3;
      direction = d;
    }
    
    public void Update(Vector3 v3, float dir) {
      position = v3;
      direction = dir;
    }
  }
}
