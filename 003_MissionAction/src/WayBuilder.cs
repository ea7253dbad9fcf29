using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class WayBuilder : MonoBehaviour
{
  /// <summary>
  /// Shared selection read by GridWaypoint gizmos to colour the selected waypoint.
  /// </summary>
  public static Transform CurrentSelection;
  
  // Use this for initialization
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }
}
