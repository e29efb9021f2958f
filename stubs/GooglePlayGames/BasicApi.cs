// Stand-in for GooglePlayGames.BasicApi and the imported-only GooglePlayGames.OurUtils (Google Play Games plugin for Unity).
namespace GooglePlayGames.BasicApi
{
    public enum UIStatus
    {
        Valid,
        NotAuthorized
    }

    public enum DataSource
    {
        ReadCacheOrNetwork
    }

    /// <summary>Nothing is read from the configuration: no service is reached.</summary>
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    // Only imported by the game; a namespace needs a type for `using` to resolve.
    internal static class Placeholder
    {
    }
}
