/*
 * Collects a calculation's month-by-month output as fixed twelve-slot arrays, one per quantity,
 * and derives annual figures from them on demand. Callers fill the arrays in place, since each
 * property exposes only a getter for an array created with the object. The annual properties
 * re-sum the arrays on every read rather than caching, so they always reflect the current
 * contents. Summer comfort data sits alongside as integer monthly counts, separately set annual
 * counts and a flag.
 */
namespace BeCalc.Results;

/// <summary>
/// A fresh instance starts with every array zeroed and every scalar at zero or false, so a month
/// never written contributes zero to any annual total.
/// </summary>
public sealed class MonthlyResults
{
    /// <summary>
    /// The array reference cannot be swapped out, but its elements are writable; a computation
    /// stores each month's value into its slot by index, and any code holding this array sees the
    /// same storage.
    /// </summary>
    public double[] Ql { get; } = new double[12];
    public double[] QhVf { get; } = new double[12];
    public double[] QhVgv { get; } = new double[12];
    public double[] Qs { get; } = new double[12];
    public double[] Qi { get; } = new double[12];
    public double[] QTube { get; } = new double[12];
    public double[] Qg { get; } = new double[12];
    public double[] QTubeVar { get; } = new double[12];
    public double[] Gamma { get; } = new double[12];
    public double[] PartRH { get; } = new double[12];
    public double[] UsedFac { get; } = new double[12];
    public double[] Qh { get; } = new double[12];
    public double[] QhGross { get; } = new double[12];
    public double[] QDhw { get; } = new double[12];
    public double[] QDhwNet { get; } = new double[12];
    public double[] QDhwM3 { get; } = new double[12];
    public double[] QDhwM3Cnt { get; } = new double[12];
    public double[] QDhwM3El { get; } = new double[12];
    public double[] QScHeat { get; } = new double[12];
    public double[] QScDhw { get; } = new double[12];
    public double[] FScHeat { get; } = new double[12];
    public double[] FScDhw { get; } = new double[12];
    public double[] QScPump { get; } = new double[12];
    public double[] QScAuto { get; } = new double[12];
    public double[] QElVent { get; } = new double[12];
    public double[] QPv { get; } = new double[12];
    public double[] QWind { get; } = new double[12];
    public double[] QVeDirectBld { get; } = new double[12];
    public double[] QBatToBld { get; } = new double[12];
    public double[] QVeDirectOther { get; } = new double[12];
    public double[] QBatToOther { get; } = new double[12];
    public double[] QVeToGrid { get; } = new double[12];
    public double[] QBlDel { get; } = new double[12];
    public double[] QBlUse { get; } = new double[12];
    public double[] QBlLoss { get; } = new double[12];
    public double[] QBlBurn { get; } = new double[12];
    public double[] QBlAuto { get; } = new double[12];
    public double[] QHdHt { get; } = new double[12];
    public double[] QHwDkBo { get; } = new double[12];
    public double[] QHdTub { get; } = new double[12];
    public double[] QHdTubDif { get; } = new double[12];
    public double[] QElPump { get; } = new double[12];
    public double[] QHdEl { get; } = new double[12];
    public double[] QHdGas { get; } = new double[12];
    public double[] QHwDkCnt { get; } = new double[12];
    public double[] QHwDkTub { get; } = new double[12];
    public double[] QHwEl { get; } = new double[12];
    public double[] QHwGas { get; } = new double[12];
    public double[] QHwDkEl { get; } = new double[12];
    public double[] QHwLsEl { get; } = new double[12];
    public double[] QHwDkGas { get; } = new double[12];
    public double[] QHwLsCnt { get; } = new double[12];
    public double[] QHwLsCon { get; } = new double[12];
    public double[] QHwLsTub { get; } = new double[12];
    public double[] QHwLsGas { get; } = new double[12];
    public double[] QHwGasFuel { get; } = new double[12];
    public double[] QElDhwPump { get; } = new double[12];
    public double[] QElDhwPumpCharg { get; } = new double[12];
    public double[] QVpHt { get; } = new double[12];
    public double[] QVpHw { get; } = new double[12];
    public double[] QVpRoom { get; } = new double[12];
    public double[] QVpStb { get; } = new double[12];
    public double[] QVpDhw { get; } = new double[12];
    public double[] QVpHwStb { get; } = new double[12];
    public double[] FVpHt { get; } = new double[12];
    public double[] FVpHw { get; } = new double[12];
    public double[] VpCovRoom { get; } = new double[12];
    public double[] VpCovDhw { get; } = new double[12];
    public double[] QElLight { get; } = new double[12];
    public double[] QElLightStb { get; } = new double[12];
    public double[] QElLightWork { get; } = new double[12];
    public double[] QElLightWorkAdd { get; } = new double[12];
    public double[] QElLightNight { get; } = new double[12];
    public double[] QElLightOutdoor { get; } = new double[12];
    public double[] QElLightSup { get; } = new double[12];
    public double[] QElApp { get; } = new double[12];
    public double[] QElAppNight { get; } = new double[12];
    public double[] QElAppSpec { get; } = new double[12];
    public double[] QElAppAlways { get; } = new double[12];
    public double[] ClDem { get; } = new double[12];
    public double[] ClOt { get; } = new double[12];
    public double[] QCool { get; } = new double[12];
    public double[] He { get; } = new double[12];
    public double[] ElVf { get; } = new double[12];
    public double[] QVe2015 { get; } = new double[12];
    public double[] QVe2020 { get; } = new double[12];
    public double[] SummerSolarGain { get; } = new double[12];
    public double[] SummerSolarMax { get; } = new double[12];
    public double[] SummerTopMax { get; } = new double[12];
    public double[] SummerTopMean { get; } = new double[12];
    public double[] SummerTopMin { get; } = new double[12];
    /// <summary>
    /// These monthly arrays hold whole-number counts instead of doubles, and no annual total is
    /// derived from them here.
    /// </summary>
    public int[] SummerH25 { get; } = new int[12];
    public int[] SummerH26 { get; } = new int[12];
    public int[] SummerH27 { get; } = new int[12];
    public int[] SummerH28 { get; } = new int[12];
    /// <summary>
    /// The annual counts are plain settable values written independently of the SummerH arrays;
    /// nothing in the class computes them. TempAbove29 has no monthly counterpart.
    /// </summary>
    public int TempAbove25 { get; set; }
    public int TempAbove26 { get; set; }
    public int TempAbove27 { get; set; }
    public int TempAbove28 { get; set; }
    public int TempAbove29 { get; set; }
    /// <summary>
    /// Starts false; only code outside the class can set it.
    /// </summary>
    public bool SummerComfortComputed { get; set; }

    /// <summary>
    /// Each annual property runs a full twelve-element Sum per read, so repeated reads in a loop
    /// repeat the work; only some monthly arrays have an annual counterpart.
    /// </summary>
    public double QlAnnual => Ql.Sum();
    public double QsAnnual => Qs.Sum();
    public double QiAnnual => Qi.Sum();

    public double QhAnnual => Qh.Sum();
    public double QhGrossAnnual => QhGross.Sum();
    /// <summary>
    /// Scales the annual total by 1000 and divides by the area, returning 0 for zero or negative
    /// area instead of dividing; for example, a QhAnnual of 4500 over 150 gives 4500 * 1000 / 150 =
    /// 30000.
    /// </summary>
    public double QhPerM2(double heatedArea) => heatedArea > 0 ? QhAnnual * 1000 / heatedArea : 0;
    /// <summary>
    /// Same rule applied to the gross total: QhGrossAnnual 6000 over area 0 yields 0, over 200
    /// yields 30000.
    /// </summary>
    public double QhGrossPerM2(double heatedArea) => heatedArea > 0 ? QhGrossAnnual * 1000 / heatedArea : 0;
    /// <summary>
    /// Remaining annual sums follow the same pattern with no area normalisation.
    /// </summary>
    public double QDhwAnnual => QDhw.Sum();
    public double QElVentAnnual => QElVent.Sum();
    public double QPvAnnual => QPv.Sum();
    public double QWindAnnual => QWind.Sum();
    public double QScHeatAnnual => QScHeat.Sum();
    public double QScDhwAnnual => QScDhw.Sum();
    }
