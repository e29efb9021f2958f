using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Stores
{
    /// <summary>
    /// The game's leaderboards on Google Play Games. A board is named by its key in the config
    /// resource (GameCenter_GPGSConfig), which maps it to the platform's board id.
    /// </summary>
    public static class Leaderboards
    {
        static readonly Dictionary<string, long> bestReported = new Dictionary<string, long>();

        /// <summary>
        /// With onlyIfBest, a score no higher than one already sent to that board in this session
        /// is not sent again. A key the config does not map is ignored.
        /// </summary>
        public static void ReportScore(string key, long score, bool onlyIfBest)
        {
            string boardId = GetBoardId(key);
            if (string.IsNullOrEmpty(boardId))
            {
                return;
            }

            long best;
            if (onlyIfBest && bestReported.TryGetValue(key, out best) && score <= best)
            {
                return;
            }
            bestReported[key] = score;

            Social.ReportScore(score, boardId, null);
        }

        /// <summary>
        /// Opens the board, or the list of all boards for a key the config does not map. A lost
        /// sign-in reported by the UI signs the player out, as the Play Games screen does.
        /// </summary>
        public static void Show(string key)
        {
            if (PlayGamesPlatform.Instance == null)
            {
                return;
            }

            PlayGamesPlatform.Instance.ShowLeaderboardUI(GetBoardId(key), (UIStatus status) =>
            {
                if (status == UIStatus.NotAuthorized)
                {
                    GameCenter_GPGSManager.SignOut();
                }
            });
        }

        static string GetBoardId(string key)
        {
            Dictionary<string, GameCenter_GPGSConfig.Leaderboard> boards = GameCenter_GPGSConfig.instance.leaderboards;
            GameCenter_GPGSConfig.Leaderboard board;
            if (boards == null || key == null || !boards.TryGetValue(key, out board))
            {
                return null;
            }
            return string.IsNullOrEmpty(board.gpgsID) ? null : board.gpgsID;
        }
    }
}
