/*
 * Holds one static rotor speed, starting at 720, that callers change by a step and read back
 * clamped to the range 180 to 2160.
 */
namespace Heli
{
    public class Model
    {

        private static float rotorSpeed = 720f;

        public static float RotorSpeed { get => rotorSpeed;}
        public static float RotorAccelerationAPS { get => 30f*6f; }

        /// <summary>
        /// Adds the step, then clamps: 2100 plus 120 gives 2160.
        /// </summary>
        public static void ChangeRotorSpeed(float step)
        {
            rotorSpeed += step;
            if (rotorSpeed > 2160f)
            {
                rotorSpeed = 2160f;
            }
            if (rotorSpeed < 180f)
            {
                rotorSpeed = 180f;
            }
        }

        public static string TextStats()
        {
            return "Rotor: " + (int)rotorSpeed;
        }
    }
}
