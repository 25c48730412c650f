// Stand-in for Unity's Social API (not the engine's): calls go to the active platform, which the
// Play Games stand-in sets when it is activated.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today
    }

    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }

        double percentCompleted { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportScore(long score, string board, Action<bool> callback);

        void ReportProgress(string achievementId, double progress, Action<bool> callback);

        void LoadAchievements(Action<IAchievement[]> callback);

        void ShowAchievementsUI();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser => Active.localUser;

        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);

        public static void ReportProgress(string achievementId, double progress, Action<bool> callback) => Active.ReportProgress(achievementId, progress, callback);

        public static void LoadAchievements(Action<IAchievement[]> callback) => Active.LoadAchievements(callback);

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
    }
}
