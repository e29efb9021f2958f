// Stand-in for UnityEngine.BoneWeight (Unity engine).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Lacks the == operator Unity's BoneWeight has.
    /// </summary>
    [Serializable]
    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
    }
}
