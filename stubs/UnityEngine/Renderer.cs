// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer and MeshFilter (Unity engine): values held, bounds from the mesh, nothing drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public class Renderer : Component
    {
        Material shared;
        int instancedBy;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        /// <summary>
        /// Gives zero-size bounds at the transform's position, unlike Unity, whose bounds enclose
        /// the drawn geometry; SpriteRenderer inherits this, so its bounds ignore the sprite.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; instancedBy = 0; }
        }

        // The first read gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (shared != null && instancedBy != GetInstanceID())
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    shared = copy;
                    instancedBy = GetInstanceID();
                }
                return shared;
            }
            set { shared = value; instancedBy = GetInstanceID(); }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? Collider.ToWorld(transform, f.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        int instancedBy;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; instancedBy = 0; }
        }

        // The first read gives this filter its own copy of the shared mesh, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (shared != null && instancedBy != GetInstanceID())
                {
                    Mesh copy = Instantiate(shared);
                    copy.name = shared.name + " Instance";
                    shared = copy;
                    instancedBy = GetInstanceID();
                }
                return shared;
            }
            set { shared = value; instancedBy = GetInstanceID(); }
        }
    }
}
