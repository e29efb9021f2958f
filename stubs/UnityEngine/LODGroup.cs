// Stand-in for UnityEngine.LOD and LODGroup (Unity engine): the levels are held and read back.
namespace UnityEngine
{
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
    }

    public class LODGroup : Component
    {
        LOD[] levels = new LOD[0];

        public LOD[] GetLODs() { return (LOD[])levels.Clone(); }
        public void SetLODs(LOD[] lods) { levels = (LOD[])lods.Clone(); }
    }
}
