/// <summary>
/// What a sheet or an iceberg carries, and so what breaking it scores.
/// </summary>
public enum ScoreIceType
{
    None,
    Normal,
    Animal,
    TrappedWhale,
    ResearchTeam,
    Atomic
}
