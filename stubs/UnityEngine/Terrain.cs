// Stand-in for UnityEngine.Terrain, TerrainData, SplatPrototype and TreePrototype (Unity engine): prototypes held, nothing drawn.
using System;

namespace UnityEngine
{
    [Serializable]
    public sealed class SplatPrototype
    {
        public Texture2D texture;
        public Texture2D normalMap;
        public Vector2 tileSize = new Vector2(15f, 15f);
        public Vector2 tileOffset;
        public Color specular;
        public float metallic;
        public float smoothness;
    }

    [Serializable]
    public sealed class TreePrototype
    {
        public GameObject prefab;
    }

    public sealed class TerrainData : Object
    {
        [SerializeField] SplatPrototype[] splats = new SplatPrototype[0];
        [SerializeField] TreePrototype[] trees = new TreePrototype[0];

        public SplatPrototype[] splatPrototypes { get { return (SplatPrototype[])splats.Clone(); } set { splats = (SplatPrototype[])value.Clone(); } }
        public TreePrototype[] treePrototypes { get { return (TreePrototype[])trees.Clone(); } set { trees = (TreePrototype[])value.Clone(); } }
        /// <summary>
        /// Empty, whereas Unity reloads the prototypes into the terrain's rendering data.
        /// </summary>
        public void RefreshPrototypes() { }
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        public static Terrain activeTerrain { get { return FindObjectOfType<Terrain>(); } }
    }
}
