// Stand-in for the PathologicalGames namespace (PoolManager plugin): imported by src, nothing from it used.
namespace PathologicalGames
{
    // Only imported by the game; a namespace needs a type for `using` to resolve.
    internal static class Placeholder
    {
    }
}
