/// <summary>
/// The lifetime total that an achievement counts.
/// </summary>
public enum AchievementType
{
    Other,
    Ice,
    Researcher,
    Animal,
    Whale
}
