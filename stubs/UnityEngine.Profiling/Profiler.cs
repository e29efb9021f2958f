// Stand-in for UnityEngine.Profiling.Profiler (Unity engine): src imports the namespace and uses nothing from it.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
