using BeCalc.Results;

namespace BeCalc.Calculation;

public static class HeatDistributionCalc
{
    private const double Delta = 1e-6;

    /// <summary>
    /// Total tube heat loss in kWh for month m over all distribution lines, leaving out tubes
    /// closed in summer.
    /// </summary>
    public static double TotalHtTube(BeCalc.Model.Be05Model model, BeCalc.Climate.ClimateData climate, int m)
    {
        double total = 0.0;
        foreach (var hd in model.HeatDistributions)
        {
            // Tubes closed in summer are excluded here
            total += HtTube(hd, model, climate, m, includeSummerClosed: false);
        }
        return total;
    }

    /// <summary>
    /// Total heat loss in kWh/month over all distribution lines, including
    /// tubes that are closed in summer.
    /// </summary>
    public static double TotalHtTubeSummer(BeCalc.Model.Be05Model model, BeCalc.Climate.ClimateData climate, int m)
    {
        double total = 0.0;
        foreach (var hd in model.HeatDistributions)
        {
            total += HtTube(hd, model, climate, m, includeSummerClosed: true);
        }
        return total;
    }

    /// <summary>
    /// Tube heat loss of one distribution line in kWh/month, with outdoor
    /// compensation for tubes that have OutdoorComp set.
    ///
    /// When <paramref name="includeSummerClosed"/> is true, tubes that are
    /// closed in summer are also included.
    /// </summary>
    public static double HtTube(BeCalc.Model.HeatDistribution hd,
                                 BeCalc.Model.Be05Model model,
                                 BeCalc.Climate.ClimateData climate, int m,
                                 bool includeSummerClosed)
    {
        var building = model.Building;
        // Direct electric heating without a distribution system has no pipe loss; the same rule is
        // repeated in HtTubeZone and must stay in step.
        if (building.HeatSupply == BeCalc.Enums.HeatSupplyType.Electric && !building.HeatDistribution)
            return 0.0;

        double sumW = 0.0;
        foreach (var t in hd.Tubes)
        {
            if (!includeSummerClosed && t.ClosedSummer) continue;
            sumW += TubeLossW(t, hd, model, climate, m);
        }
        // W × hours / 1e6 gives MWh, although the summary states kWh; e.g. 50 W over 720 h is
        // 0.036.
        return sumW * climate.HoursIn(m) / 1e6;
    }

    /// <summary>
    /// Zone-useful share of tube loss summed over all lines, leaving out tubes closed in summer.
    /// </summary>
    public static double TotalHtTubeZone(BeCalc.Model.Be05Model model, BeCalc.Climate.ClimateData climate, int m)
    {
        double total = 0.0;
        foreach (var hd in model.HeatDistributions)
        {
            total += HtTubeZone(hd, model, climate, m, includeSummerClosed: false);
        }
        return total;
    }

    /// <summary>
    /// Zone-useful share of tube loss summed over all lines, including tubes closed in summer.
    /// </summary>
    public static double TotalHtTubeZoneSummer(BeCalc.Model.Be05Model model, BeCalc.Climate.ClimateData climate, int m)
    {
        double total = 0.0;
        foreach (var hd in model.HeatDistributions)
        {
            total += HtTubeZone(hd, model, climate, m, includeSummerClosed: true);
        }
        return total;
    }

    /// <summary>
    /// Zone-useful tube heat loss = Σ (1 - BFactor) × TubeLossW(tube) × hours / 1e6
    /// (kWh/month), with outdoor compensation for tubes that have OutdoorComp set.
    /// </summary>
    public static double HtTubeZone(BeCalc.Model.HeatDistribution hd,
                                    BeCalc.Model.Be05Model model,
                                    BeCalc.Climate.ClimateData climate, int m,
                                    bool includeSummerClosed)
    {
        var building = model.Building;
        if (building.HeatSupply == BeCalc.Enums.HeatSupplyType.Electric && !building.HeatDistribution)
            return 0.0;

        double sumW = 0.0;
        foreach (var t in hd.Tubes)
        {
            if (!includeSummerClosed && t.ClosedSummer) continue;
            // (1 − BFactor) is the share of loss released into the heated zone, so a tube with
            // BFactor 1 adds nothing here.
            sumW += (1.0 - t.BFactor) * TubeLossW(t, hd, model, climate, m);
        }
        return sumW * climate.HoursIn(m) / 1e6;
    }

    /// <summary>
    /// FracHDout = (HeatingSetpoint - outdoor temperature of the month) /
    /// (HeatingSetpoint - OutdoorDesignTemp); 1 when the design difference is ≈ 0.
    /// </summary>
    public static double FracHDout(BeCalc.Model.Building b, BeCalc.Climate.ClimateData climate, int m)
    {
        double denom = b.HeatingSetpoint - b.OutdoorDesignTemp;
        // Guards division when setpoint equals design temperature; the result is not clamped and
        // can go negative in months warmer than the setpoint.
        if (Math.Abs(denom) < Delta) return 1.0;
        // E.g. setpoint 20, design −12, month at 4 gives (20 − 4)/32 = 0.5.
        return (b.HeatingSetpoint - climate.OutdoorTempAt(m)) / denom;
    }

    private static double TubeLossW(BeCalc.Model.HeatTube tube,
                                     BeCalc.Model.HeatDistribution hd,
                                     BeCalc.Model.Be05Model model,
                                     BeCalc.Climate.ClimateData climate, int m)
    {
        double thInt = model.Building.HeatingSetpoint;

        // Clamp effective design forward temperature against heating setpoint
        double effFwd = Math.Max(hd.InletTemp, thInt);

        // Effective return temperature, clamped against heating setpoint
        double effRet = Math.Max(hd.ReturnTemp, thInt);
        // Outdoor compensation replaces the plain clamps above, so its own clamps to the setpoint
        // are needed again.
        if (tube.OutdoorComp)
        {
            // Outdoor compensation: forward = Θi + (design_fwd − Θi) × FracHDout
            // For TubeType=1 (flow-return), return also gets compensated
            // For TubeType=0 (forward), return = forward minus design dT
            double fracHdOut = FracHDout(model.Building, climate, m);
            // E.g. design forward 70, setpoint 20, fraction 0.5 gives 20 + 50·0.5 = 45.
            effFwd = thInt + (hd.InletTemp - thInt) * fracHdOut;
            if (effFwd < thInt) effFwd = thInt;

            if (hd.TubeType == 1)
            {
                effRet = thInt + (hd.ReturnTemp - thInt) * fracHdOut;
                if (effRet < thInt) effRet = thInt;
            }
            else
            {
                // TubeType=0: return = clamped forward (minus design dT)
                effRet = effFwd - (hd.InletTemp - hd.ReturnTemp);
                // The design dT can push return below the setpoint, which would produce a negative
                // share of loss.
                if (effRet < thInt) effRet = thInt;
            }
        }

        // District heat: the exchanger's minimum temperature overrides the forward temperature
        if (model.Building.HeatSupply == BeCalc.Enums.HeatSupplyType.DistrictHeat)
        {
            var de = model.DistrictExchanger;
            // A missing exchanger or a MinTemp of 0 or less leaves the temperatures unchanged.
            if (de != null && de.MinTemp > 0)
            {
                if (de.MinTemp > effFwd)
                    effFwd = de.MinTemp;

                // For TubeType=1: return adjusted by the design dT below the minimum temperature
                if (hd.TubeType == 1)
                {
                    double minRet = de.MinTemp - (hd.InletTemp - hd.ReturnTemp);
                    // Only raises the return; a return already above the minimum minus the design
                    // dT is kept.
                    if (minRet > effRet) effRet = minRet;
                }
                else
                {
                    // TubeType=0: return = clamped forward
                    effRet = effFwd - (hd.InletTemp - hd.ReturnTemp);
                    if (effRet < thInt) effRet = thInt;
                }
            }
        }

        // Outdoor temperature is taken from the selected climate data.
        double outdoorTemp = climate.OutdoorTempAt(m);
        double meanTu = 0.5 * (effFwd + effRet);
        // Surrounding temperature mixes outdoor and setpoint by BFactor: BFactor 1 is fully
        // outdoors, 0 is fully indoors.
        double meanThiTu = tube.BFactor * outdoorTemp
                          + (1.0 - tube.BFactor) * model.Building.HeatingSetpoint;
        // E.g. 20 m at 0.2 W/mK with mean water 45, BFactor 0 and setpoint 20 gives 20·0.2·25 =
        // 100 W.
        return tube.Len * tube.Psi * (meanTu - meanThiTu);
    }

    // ---- P_El_HD ---------------------------------------------------------

    /// <summary>
    /// P_El_HD (kWh/month) = sum over distribution headers of P_HD.
    /// </summary>
    public static double TotalElPump(BeCalc.Model.Be05Model model,
                                     BeCalc.Climate.ClimateData climate, int m,
                                     double partRH, double partHT)
    {
        double total = 0.0;
        foreach (var hd in model.HeatDistributions)
        {
            total += ElPumpMonthly(hd, model, climate, m, partRH, partHT);
        }
        return total;
    }

    /// <summary>
    /// P_HD for one distribution header.
    /// RHspecRak = HoursIn(m) × PartRH
    /// HTspecRak = HoursIn(m) × PartHT × (UsageH/wk + (168 − UsageH/wk) × FracHD_out) / 168
    /// MaxRakspec = max(RHspecRak, P_DHW for each DHW tank)
    /// P_HD = Σ P_const_year + RHspecRak × Σ P_const_Hs + HTspecRak × Σ P_timereg_Hs + MaxRakspec × Σ P_combi
    /// </summary>
    public static double ElPumpMonthly(BeCalc.Model.HeatDistribution hd,
                                        BeCalc.Model.Be05Model model,
                                        BeCalc.Climate.ClimateData climate, int m,
                                        double partRH, double partHT)
    {
        double n = climate.HoursIn(m);
        // partRH is the share of the month the constant heating-season pumps run.
        double RHspecRak = n * partRH;
        double frac = FracHDout(model.Building, climate, m);
        // Usage hours run in full; the remaining hours of the 168-hour week are scaled by
        // FracHDout, e.g. 40 h and fraction 0.5 give (40 + 128·0.5)/168 ≈ 0.62 of partHT.
        double HTspecRak = n * partHT * (model.Building.UsageHoursPerWeek +
            (168 - model.Building.UsageHoursPerWeek) * frac) / 168.0;

        // Combination pumps run for the longest need, either space heating or any tank's hot-water
        // pumping.
        double maxRakSpec = RHspecRak;
        if (model.DhwSystem != null)
        {
            foreach (var tank in model.DhwSystem.Tanks)
            {
                double hours = DhwPipeCalc.PumpHoursForTank(tank, model, climate, m, partRH);
                if (hours > maxRakSpec) maxRakSpec = hours;
            }
        }

        double p = 0.0;
        // Pmean in W divided by 1000 gives kWh per hour of operation; constant-year pumps run
        // every hour of the month.
        foreach (var pu in hd.PumpConstYear)  p += n * pu.Pmean / 1000.0;
        foreach (var pu in hd.PumpConstHs)    p += RHspecRak * pu.Pmean / 1000.0;
        foreach (var pu in hd.PumpTimeregHs)  p += HTspecRak * pu.Pmean / 1000.0;
        foreach (var pu in hd.PumpCombi)      p += maxRakSpec * pu.Pmean / 1000.0;
        return p;
    }
}
