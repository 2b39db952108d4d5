namespace BeCalc.Model;

public enum ElHeatMode
{
    /// <summary>
    /// The values are set explicitly, so reordering entries keeps them.
    /// </summary>
    DhwN = 0,
    DhwA = 1,
    DhwS = 2,
}

public enum TypeCold
{
    /// <summary>
    /// The values are set explicitly, so reordering entries keeps them.
    /// </summary>
    VpU = 0,
    VpJ = 1,
    VpA = 2,
    VpX = 3,
}

public enum TypeWarm
{
    /// <summary>
    /// The values are set explicitly, so reordering entries keeps them.
    /// </summary>
    VpR = 0,
    VpI = 1,
    VpV = 2,
    VpW = 3,
}

/// <summary>
/// The values are set explicitly, so reordering entries keeps them.
/// </summary>
public enum VpType
{
    /// <summary>Domestic hot water supply pump.</summary>
    VpDhw = 0,
    /// <summary>Room/heating circulation pump.</summary>
    VpRoom = 1,
    /// <summary>Combination pump.</summary>
    VpComb = 2,
    /// <summary>Duo pump.</summary>
    VpDuo = 3,
}
