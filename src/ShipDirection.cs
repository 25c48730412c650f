/// <summary>
/// The three ways a ship can head: straight on, left or right.
/// </summary>
public enum ShipDirection
{
    Forward,
    Left,
    Right
}
