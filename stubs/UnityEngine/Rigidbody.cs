// Stand-in for UnityEngine.Rigidbody and its enums (Unity engine): holds its values; forces change velocity, nothing is simulated.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        Vector3 linear;
        Vector3 angular;
        // The game never sets a mass, so every body has Unity's default of 1.
        const float bodyMass = 1f;

        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        /// <summary>
        /// Held only: gravity is never applied to the velocity, unlike Unity's simulation.
        /// </summary>
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 velocity
        {
            get { return linear; }
            set { linear = value; }
        }
        public Vector3 angularVelocity
        {
            get { return angular; }
            set { angular = value; }
        }
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Velocity changes at once, while Unity gathers the force and applies it in the next
            // physics step; Force and Acceleration modes scale by fixedDeltaTime to give that one
            // step's change.
            velocity = Freeze(linear + Change(force, mode), RigidbodyConstraints.FreezePositionX);
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            angularVelocity = Freeze(angular + Change(torque, mode), RigidbodyConstraints.FreezeRotationX);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        public void Sleep()
        {
            linear = Vector3.zero;
            angular = Vector3.zero;
        }

        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f * (Time.fixedDeltaTime / bodyMass);
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / bodyMass;
                default: return f;
            }
        }

        // Drops the components on frozen axes; firstAxis is the X flag of the position or rotation group.
        Vector3 Freeze(Vector3 v, RigidbodyConstraints firstAxis)
        {
            int bits = (int)constraints / (int)firstAxis;
            if ((bits & 1) != 0) v.x = 0f;
            if ((bits & 2) != 0) v.y = 0f;
            if ((bits & 4) != 0) v.z = 0f;
            return v;
        }
    }
}
