using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>
/// Cooling demand calculation.
///
/// Additional cooling:
///   QCool        = 1000   * ClDem * AdditionalCooling * ElDem   (electricity)
///   QCoolHeat    =        ClDem * AdditionalCooling * HeatDem   (heat)
/// </summary>
public static class CoolingCalc
{
    private const double Delta = 1e-6;

    /// <summary>
    /// Returns QCool in Wh/(m²·month) (electricity contribution for ElDemYjkSum).
    /// </summary>
    public static double QCool(Cooling cooling, double clDem)
    {
        if (cooling == null || clDem <= 0) return 0;
        // The 1000 factor expresses electricity in Wh while QCoolHeat stays in the unit of clDem.
        // Zero, negative or null input gives 0.
        return 1000.0 * clDem * cooling.AdditionalCooling * cooling.ElDem;
    }

    /// <summary>
    /// Returns QCoolHeat in Wh/(m²·month) (contribution to CoolHeatSum).
    /// </summary>
    public static double QCoolHeat(Cooling cooling, double clDem)
    {
        if (cooling == null || clDem <= 0) return 0;
        return 1.0 * clDem * cooling.AdditionalCooling * cooling.HeatDem;
    }
}
