/*
 * Works out, for one month, how much heating and hot-water demand a solar collector covers. It
 * reduces both remaining demands through ref parameters and adds heat, solar fractions, standby
 * and pump energy to the monthly results. Collector irradiation includes horizon and side-fin
 * shading. The collector's area and storage are split between heating and hot water by collector
 * type or by demand share. Polynomials of a gain parameter and a loss parameter then give each
 * solar fraction. Pump hours are spread over the year in proportion to each month's irradiation,
 * so every call recomputes all twelve months.
 */
using BeCalc.Climate;
using BeCalc.Model;
using BeCalc.Results;

namespace BeCalc.Calculation;

/// <summary>
/// Solar collector calculations.
/// Applies collected solar energy to reduce QhRemaining and QwRemaining in place,
/// accumulating heat into the monthly results.
/// </summary>
public static class SolarCollectorCalc
{
    private const double Delta = 1e-9;
    private const double PumpHoursYear = 2000.0;

    /// <summary>
    /// Apply solar collector energy against heating and water heating demand.
    /// Must be called after primary demand is fully computed (QhRemaining, QwRemaining set).
    /// </summary>
    public static void Apply(
        SolarCollector sc,
        DhwSystem? dhw,
        Building building,
        ClimateData climate,
        int month,
        ref double qhRemaining,
        ref double qwRemaining,
        MonthlyResults results)
    {
        // Snapshots the demand on entry. All fractions refer to it, and the ref parameters are
        // overwritten only at the end.
        double qhXpv = qhRemaining;
        double qwXpv = qwRemaining;

        // Prefers the first tank marked as solar-heated, else the first tank. Storage volume is 0
        // with no hot-water system or no tanks.
        var qhTank = dhw?.Tanks.FirstOrDefault(t => t.SolarHeat)
                  ?? dhw?.Tanks.FirstOrDefault();
        double storageVol = qhTank != null ? qhTank.Count * qhTank.Volume : 0.0;

        double orientDeg = PvCalc.ParseOrientationDegrees(sc.Orient) + building.Rotation;
        double sunIns = climate.SunIns(month, orientDeg, sc.Slope);

        // Horizon and side-fin shading
        double sf = ShadingCalc.ShadFacHoriz(climate, month, orientDeg, sc.Slope, sc.Horizon)
                  * ShadingCalc.ShadFacLeft(climate, month, orientDeg, sc.Slope, sc.SidefinLeft)
                  * ShadingCalc.ShadFacRight(climate, month, orientDeg, sc.Slope, sc.SidefinRight);

        double rSol = sc.AngleFactor * sf * sc.Area * sunIns;

        double scQ = qhXpv + qwXpv;

        // Share of the collector serving space heating. With no type match it follows demand: 300
        // heating and 100 hot water give 0.75.
        double fqh = sc.CollectorType switch
        {
            ".R_TYPE." => 1.0,
            ".B_TYPE." => 0.0,
            _          => scQ > Delta ? qhXpv / scQ : 0.0
        };
        double fqw = 1.0 - fqh;

        double tOutMonth = climate.OutdoorTempAt(month);
        double Delta_T = 100.0 - tOutMonth;
        double tWater = dhw?.Temperature ?? 55.0;
        double tReturn = 10.0;
        // Example: outdoor 5 and water 55 give 11.6 − 11.6 + 64.9 + 38.6 = 103.5.
        double Delta_T2 = 11.6 - 2.32 * tOutMonth + 1.18 * tWater + 3.86 * tReturn;

        double acolQh = fqh * sc.Area;
        double acolQw = fqw * sc.Area;
        double volQh = fqh * storageVol;
        double volQw = fqw * storageVol;

        // Fourth root of area per storage volume, times 75. Area 4 and volume 0.3 give 1000^0.25 ≈
        // 5.62. It is 0 when either share is empty.
        double tstdQh = acolQh > Delta && volQh > Delta ? Math.Pow(75.0 * acolQh / volQh, 0.25) : 0.0;
        double tstdQw = acolQw > Delta && volQw > Delta ? Math.Pow(75.0 * acolQw / volQw, 0.25) : 0.0;

        double hoursMonth = climate.HoursIn(month);
        // Per-area loss coefficient. The tube loss is spread over the collector area, and is
        // skipped for zero area to avoid dividing by zero.
        double heatLoss = sc.HeatLossCoef + 40.0 * sc.HeatLossCoef2;
        if (sc.Area > Delta)
            heatLoss += sc.TubeLength * sc.TubeHeatLoss / sc.Area;

        // Loss parameter, relative to this month's heating demand. The 1e6 scales it to the
        // demand's units. It is 0 with no demand.
        double qc6h = qhXpv > Delta
            ? acolQh * heatLoss * sc.LoopEfficiency * Delta_T * tstdQh * hoursMonth / (qhXpv * 1e6)
            : 0.0;
        double qc6w = qwXpv > Delta
            ? acolQw * heatLoss * sc.LoopEfficiency * Delta_T2 * tstdQw * hoursMonth / (qwXpv * 1e6)
            : 0.0;

        // Gain parameter: usable collected radiation over demand.
        double qcoh = qhXpv > Delta ? fqh * sc.LoopEfficiency * sc.Eta0 * rSol / (qhXpv * 1000.0) : 0.0;
        double qcow = qwXpv > Delta ? fqw * sc.LoopEfficiency * sc.Eta0 * rSol / (qwXpv * 1000.0) : 0.0;

        // Solar fraction from a cubic in the gain parameter plus a quadratic in the loss
        // parameter, clamped to 0–1. It is 0 below 1 unit of storage.
        double fSh1 = storageVol >= 1.0 && qhXpv > Delta
            ? Math.Clamp(
                qcoh * (1.029 - qcoh * (0.245 - 0.0215 * qcoh)) + qc6h * (0.0018 * qc6h - 0.065),
                0.0, 1.0)
            : 0.0;

        double fSh2 = storageVol >= 1.0 && qwXpv > Delta
            ? Math.Clamp(
                qcow * (1.029 - qcow * (0.245 - 0.0215 * qcow)) + qc6w * (0.0018 * qc6w - 0.065),
                0.0, 1.0)
            : 0.0;

        double fSh1h = fSh1 * qhXpv;
        double fSh2h = fSh2 * qwXpv;

        double qSolSt = 0.0;
        // Credits part of the tank's heat loss, carried by the solar share, to heating. The credit
        // is capped at 10% of heating demand.
        if (qhTank != null)
        {
            double fqhSt = sc.CollectorType switch
            {
                ".R_TYPE." => fSh1,
                ".B_TYPE." => fSh2,
                _          => scQ > Delta ? (fSh1h + fSh2h) / scQ : 0.0
            };
            double tCoolMonthly = 0.5;
            double tSurface = tOutMonth;
            double tankAmbientTemp = qhTank.BFactor * tSurface + (1.0 - qhTank.BFactor) * building.HeatingSetpoint;
            qSolSt = Math.Min(
                qhTank.Count * qhTank.HeatLoss * tCoolMonthly * (tWater - tankAmbientTemp)
                    * fqhSt * (1.0 - qhTank.BFactor) * hoursMonth / 1e6,
                qhXpv * 0.1);
        }

        double qsCollQh = fSh1h + qSolSt;
        double qsCollQw = fSh2h;

        results.QScHeat[month] += qsCollQh;
        results.QScDhw[month] += qsCollQw;
        // The denominator adds back earlier contributions in the same month, so the fraction is
        // total collector heat over demand before any collector. This holds when earlier calls
        // lowered the remaining demand by exactly their share.
        results.FScHeat[month] = qhXpv > Delta ? results.QScHeat[month] / (qhXpv + results.QScHeat[month] - qsCollQh) : 1.0;
        results.FScDhw[month] = qwXpv > Delta ? results.QScDhw[month] / (qwXpv + results.QScDhw[month] - qsCollQw) : 1.0;
        results.QScAuto[month] += sc.StandbyPower * hoursMonth / 1e6;

        // Pump: PumpHoursYear distributed proportionally to monthly solar potential
        double sumRSol = 0.0;
        // Annual irradiation total for the pump share. Example: a month holding 15% of it gets 300
        // of the 2000 pump hours.
        for (int m = 0; m < 12; m++)
        {
            double sunInsM = climate.SunIns(m, orientDeg, sc.Slope);
            double sfM = ShadingCalc.ShadFacHoriz(climate, m, orientDeg, sc.Slope, sc.Horizon)
                       * ShadingCalc.ShadFacLeft(climate, m, orientDeg, sc.Slope, sc.SidefinLeft)
                       * ShadingCalc.ShadFacRight(climate, m, orientDeg, sc.Slope, sc.SidefinRight);
            sumRSol += sc.AngleFactor * sfM * sc.Area * sunInsM;
        }

        double pumpHoursMonth = PumpHoursYear * (sumRSol > Delta ? rSol / sumRSol : 0.0);
        results.QScPump[month] += pumpHoursMonth * sc.PumpPower / 1e6;

        // Remaining demand never goes below zero, even when collection exceeds demand.
        qhRemaining = Math.Max(0.0, qhXpv - qsCollQh);
        qwRemaining = Math.Max(0.0, qwXpv - qsCollQw);
    }
}
