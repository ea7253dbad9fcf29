// Stand-in for the Unity engine (CharacterController, WheelCollider).
namespace UnityEngine
{
    public class WheelCollider : Collider
    {
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public float rpm => 0f;
        public bool isGrounded => false;
    }

    public class CharacterController : Collider
    {
        // Moves at the given speed (plus gravity, as nothing holds it up) for this frame's time; never grounded.
        public bool SimpleMove(Vector3 speed)
        {
            transform.position += (speed + Physics.gravity) * Time.deltaTime;
            return false;
        }
    }
}
