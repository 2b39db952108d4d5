namespace BeCalc.Enums;

/// <summary>The 8 cardinal orientations plus horizontal.</summary>
public enum Orientation
{
    North,
    NorthEast,
    East,
    SouthEast,
    South,
    SouthWest,
    West,
    NorthWest,
    Horizontal,
}
