// Stand-in for UnityEngine.SocialPlatforms (Unity engine): the social interfaces and a local platform that refuses sign-in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
    }

    public class Local : ISocialPlatform
    {
        /// <summary>
        /// Unlike Unity's Local platform, which signs in a local user, sign-in here always fails,
        /// and the callback runs on the next frame.
        /// </summary>
        sealed class RefusedUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { if (callback != null) UnityEngine.Engine.nextFrame.Add(() => callback(false)); }
        }

        readonly ILocalUser user = new RefusedUser();

        public ILocalUser localUser { get { return user; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
        public void ShowAchievementsUI() { }
    }
}
