// Stand-in for the Anima2D namespace (Anima2D plugin): imported by src, nothing from it used.
namespace Anima2D
{
    // Only imported by the game; a namespace needs a type for `using` to resolve.
    internal static class Placeholder
    {
    }
}
