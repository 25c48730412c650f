/*
 * Maps a text key to its English string through a fixed table. Some entries are format patterns
 * for the caller to fill: SpeedIncrease with 3.5 gives "Speed up: 3.50 kn".
 */
using System.Collections.Generic;

/// <summary>
/// The game's texts, in English.
/// </summary>
public static class TextHelper
{
    private static readonly Dictionary<string, string> _english = new Dictionary<string, string>
    {
        { "Speed", "Speed" },
        { "Distance", "Distance" },
        { "AtomicModeEnabled", "Atomic mode enabled!" },
        { "BlueWhale", "You freed a blue whale!" },
        { "SpeedIncrease", "Speed up: {0:f2} kn" },
        { "TapToPlay", "Tap to play" },
        { "BestScore", "Best score" },
        { "Score", "Score" },
        { "NewShipUnlocked", "New ship unlocked!" },
        { "HavingFun", "Having fun?" },
        { "RateUsNow", "Rate us now" },
    };

    public static string GetTranslation(string key)
    {
        // The indexer throws KeyNotFoundException for a key not in the table, and keys match
        // case-sensitively.
        return _english[key];
    }
}
