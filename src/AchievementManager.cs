/*
 * Forwards achievement progress, loading and the achievements screen to whichever platform Social
 * currently has active, and prints what each callback reports.
 */
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// The game's side of the achievements service, through Social.
/// </summary>
public class AchievementManager : Singleton<AchievementManager>
{
    public void UpdateProgress(string id, double percent)
    {
        Social.ReportProgress(id, percent, success =>
        {
            // The format {1:0.#} keeps at most one decimal: 33.33 prints as 33.3, and 50 prints as
            // 50.
            print(string.Format("Achievement {0} at {1:0.#}%: {2}", id, percent, success ? "reported" : "not reported"));
        });
    }

    public void LoadAchievements()
    {
        Social.LoadAchievements(achievements =>
        {
            print(string.Format("Loaded {0} achievements", achievements.Length));
        });
    }

    public void ShowAcievements()
    {
        Social.ShowAchievementsUI();
    }
}
