/*
 * Keeps one rotor speed in static state shared across the program, lets callers change it within
 * fixed limits and formats it as a short status line.
 */
using UnityEngine;


namespace Heli {
  public class Model {
    
    private static float rotorSpeed = 720;

    public static float RotorSpeed {
      get { return rotorSpeed; }
    }
    public static float RotorAccelerationAPS {
      get { return 180; }
    }
    /// <summary>
    /// Adds step and then clamps into 180..2160, so 2100 plus 180 gives 2160 and 200 minus 50 gives
    /// 180.
    /// </summary>
    public static void ChangeRotorSpeed(float step) {
      rotorSpeed += step;
      if(rotorSpeed > 2160)
        rotorSpeed = 2160;
      if(rotorSpeed < 180)
        rotorSpeed = 180;
    }
    public static string TextStats() {
      string overall = "";
      
      
      overall = "Rotor: " + (int)rotorSpeed + "";
      
      return overall;
    }
    
    
    
  }
  
}
