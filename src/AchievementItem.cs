/// <summary>
/// One achievement as saved with the player: how much it needs and how much is reached.
/// </summary>
public class AchievementItem
{
    public string Name { get; set; }
    public string Id { get; set; }
    public int TotalAmount { get; set; }
    public int CurrentAmount { get; set; }
    public AchievementType AchievementType { get; set; }
    public bool IsCompleted { get; set; }

    /// <summary>
    /// The share of TotalAmount reached, in percent.
    /// </summary>
    public double GetPercentComplete()
    {
        return (double)CurrentAmount / TotalAmount * 100;
    }
}
