// Stand-in for UnityEngine.Mesh, MeshTopology and CombineInstance (Unity engine): vertex and index data held for real.
using System;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    /// <summary>
    /// Much smaller than Unity's Mesh: there is no triangles, tangents, uv2 or settable
    /// subMeshCount, so index data can only go in through SetIndices.
    /// </summary>
    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] verts = new Vector3[0];
        [SerializeField] Vector3[] norms = new Vector3[0];
        [SerializeField] Vector2[] uvs = new Vector2[0];
        [SerializeField] Color[] cols = new Color[0];
        [SerializeField] BoneWeight[] weights = new BoneWeight[0];
        [SerializeField] Matrix4x4[] poses = new Matrix4x4[0];
        [SerializeField] int[][] subIndices = new int[0][];
        [SerializeField] MeshTopology[] subTopology = new MeshTopology[0];
        [SerializeField] Bounds box;

        public Mesh() { }

        public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
        public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return Copy(uvs); } set { uvs = Copy(value); } }
        public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
        public Color32[] colors32
        {
            get { return Array.ConvertAll(cols, c => (Color32)c); }
            set { cols = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c); }
        }
        public BoneWeight[] boneWeights { get { return Copy(weights); } set { weights = Copy(value); } }
        public Matrix4x4[] bindposes { get { return Copy(poses); } set { poses = Copy(value); } }
        public Bounds bounds { get { return box; } set { box = value; } }
        public int vertexCount { get { return verts.Length; } }
        public int subMeshCount { get { return subIndices.Length; } }

        public int[] GetIndices(int submesh) { return Copy(subIndices[CheckSubMesh(submesh)]); }
        public uint GetIndexCount(int submesh) { return (uint)subIndices[CheckSubMesh(submesh)].Length; }
        public MeshTopology GetTopology(int submesh) { return subTopology[CheckSubMesh(submesh)]; }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh < 0) throw new IndexOutOfRangeException("Invalid submesh index " + submesh);
            foreach (int i in indices)
                if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh.SetIndices: index " + i + " is out of bounds for " + verts.Length + " vertices");
            int count = Math.Max(subIndices.Length, submesh + 1);
            int[][] ind = new int[count][];
            MeshTopology[] top = new MeshTopology[count];
            for (int s = 0; s < count; s++) ind[s] = s < subIndices.Length ? subIndices[s] : new int[0];
            Array.Copy(subTopology, top, subTopology.Length);
            ind[submesh] = Copy(indices);
            top[submesh] = topology;
            subIndices = ind;
            subTopology = top;
            RecalculateBounds();
        }

        public void Clear(bool keepVertexLayout = true)
        {
            verts = new Vector3[0];
            norms = new Vector3[0];
            uvs = new Vector2[0];
            cols = new Color[0];
            weights = new BoneWeight[0];
            subIndices = new int[0][];
            subTopology = new MeshTopology[0];
            bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Does nothing here. In Unity, passing true frees the CPU copy so scripts can no longer
        /// read the mesh data; in this stub the arrays stay readable either way.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        int CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= subIndices.Length) throw new IndexOutOfRangeException("Invalid submesh index " + submesh);
            return submesh;
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
    }
}
