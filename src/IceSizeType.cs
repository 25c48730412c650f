/// <summary>
/// The height of an ice sheet, relative to a normal sheet.
/// </summary>
public enum IceSizeType
{
    Half,
    ThreeQuarter,
    Normal,
    OneAndAHalf,
    Double
}
