// Stand-in for the engine's Unity.* namespaces (Unity engine): PackScreenItem.cs imports `Unity` and uses nothing from it; Allocator gives the namespace a member.
namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
}
