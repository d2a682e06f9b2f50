// Stand-in for UnityEngine's Collider and Rigidbody: the engine and its physics are not served here.
// Nothing is simulated; the example passes on the physics engine's trigger events.

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public enum RigidbodyInterpolation { None, Interpolate }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public enum ForceMode { VelocityChange }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public float drag;

        /// <summary>
        /// VelocityChange, the only mode, adds to the velocity whatever the mass.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity = velocity + force;
        }
    }
}
