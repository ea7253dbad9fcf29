/*
 * Holds per-helicopter landing and slide tuning values set in the Inspector, for other code to
 * read. In Awake it moves the Rigidbody's center of mass to Center and looks up the
 * CargoConnection transform.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace CombatHelicopters.Behaviours.HeliPartsBehaviours
{
    public sealed class EnhancedLandingCenter : MonoBehaviour
    {
        [FormerlySerializedAs("center")]
        public Vector3 Center;

        [FormerlySerializedAs("height")]
        public float Height = 7f;

        [FormerlySerializedAs("touchesToLand")]
        public int TouchesToLand = 2;

        [Space]
        [FormerlySerializedAs("forwardSlide")]
        public float ForwardSlide = 50f;

        [FormerlySerializedAs("strafeSlide")]
        public float StrafeSlide = 50f;

        [FormerlySerializedAs("yawCoeff")]
        public float YawCoeff = 0.5f;

        [Space]
        [FormerlySerializedAs("forwardLandingForced")]
        public float ForwardLandingForced = 35f;

        [FormerlySerializedAs("forwardLandingFree")]
        public float ForwardLandingFree = 20f;

        [FormerlySerializedAs("strafeMax")]
        public float StrafeMax = 14f;

        /// <summary>
        /// Set once in Awake; stays null if the first child has no direct child named
        /// CargoConnection.
        /// </summary>
        public Transform CargoConnection { get; private set; }

        private void Awake()
        {
            var rb = GetComponent<Rigidbody>();
            // Center of mass changes only when a Rigidbody is on this same object.
            if (rb != null)
            {
                rb.centerOfMass = Center;
            }

            // GetChild(0) throws when this object has no children, so the prefab needs at least
            // one child.
            CargoConnection = transform.GetChild(0).Find("CargoConnection");
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position + Center, 0.5f);
        }
    }
}
