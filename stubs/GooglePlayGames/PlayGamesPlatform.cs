// Stand-in for the Play Games service (not the service): sign-in answers on a later frame, yes
// unless RefuseSignIn is set; scores and achievement progress are kept in memory while signed in,
// and the leaderboard and achievements "UI" print what is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;

            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser
    {
        private sealed class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
        }

        private static PlayGamesPlatform _instance;
        private readonly Dictionary<string, long> _scores = new Dictionary<string, long>();
        private readonly Dictionary<string, double> _progress = new Dictionary<string, double>();

        /// <summary>
        /// Setting DebugLogEnabled changes nothing in this stub, whereas in the plugin it turns
        /// debug logging on.
        /// </summary>
        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Set by a test: the next sign-ins are refused.
        /// </summary>
        public static bool RefuseSignIn { get; set; }

        public ILocalUser localUser => this;

        public bool authenticated { get; private set; }

        /// <summary>
        /// The configuration is ignored here, so EnableSavedGames has no effect; the plugin applies
        /// it to the client it creates.
        /// </summary>
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform();
        }

        public static void Activate()
        {
            Social.Active = _instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            Engine.Later(() =>
            {
                authenticated = !RefuseSignIn;
                callback(authenticated);
            });
        }

        public void SignOut()
        {
            authenticated = false;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (authenticated)
            {
                _scores[board] = Math.Max(score, _scores.GetValueOrDefault(board));
            }
            callback(authenticated);
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (authenticated)
            {
                _progress[achievementId] = Math.Max(progress, _progress.GetValueOrDefault(achievementId));
            }
            callback(authenticated);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(_progress.Select(p => (IAchievement)new Achievement { id = p.Key, percentCompleted = p.Value }).ToArray());
        }

        public void ShowLeaderboardUI(string board)
        {
            Debug.Log(string.Format("Leaderboard '{0}': {1}", board,
                _scores.TryGetValue(board, out var best) ? "best score " + best : "no scores yet"));
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Achievements:" + string.Concat(_progress.Select(p => string.Format("\n  {0}: {1:0.#}%", p.Key, p.Value))));
        }
    }
}
