// Stand-in for UnityEngine.Collider, BoxCollider, MeshCollider, Collision and ContactPoint (Unity engine): values held, bounds from the transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        // World-space box around a local box, through the transform's position, rotation and scale.
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Bounds b = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// The box is built from the transform even when the collider is disabled or its object is
        /// inactive, whereas Unity returns an empty box in those cases.
        /// </summary>
        public override Bounds bounds { get { return ToWorld(transform, new Bounds(center, size)); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds { get { return sharedMesh != null ? ToWorld(transform, sharedMesh.bounds) : base.bounds; } }
    }

    public struct ContactPoint
    {
        public ContactPoint(Vector3 point, Vector3 normal) { this.point = point; this.normal = normal; }
        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    public class Collision
    {
        public Collision(GameObject gameObject, Vector3 relativeVelocity, params ContactPoint[] contacts)
        {
            this.gameObject = gameObject;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts ?? new ContactPoint[0];
        }
        public GameObject gameObject { get; }
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }
    }
}
