// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin for Unity): no player is ever signed in.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform instance;

        readonly ISavedGameClient savedGame = new RefusedSavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        /// <summary>Social.Active is not replaced: the game signs in through Social.localUser, which refuses.</summary>
        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public ISavedGameClient SavedGame
        {
            get { return savedGame; }
        }

        public void SignOut()
        {
        }

        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            if (callback != null)
                callback(UIStatus.NotAuthorized);
        }

        public void ShowLeaderboardUI(string leaderboardId, Action<UIStatus> callback)
        {
            if (callback != null)
                callback(UIStatus.NotAuthorized);
        }
    }
}
