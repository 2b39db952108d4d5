using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;
using BeCalc.Results;

namespace BeCalc.Calculation;

/// <summary>
/// DHW pipe system and pump electricity.
///
/// This file provides shared helpers for pipe loss, tank heat loss
/// and DHW pump electricity.
/// </summary>
public static class DhwPipeCalc
{
    /// <summary>
    /// Threshold below which LoadEff counts as zero, so regulated-pump limits never divide by it.
    /// </summary>
    private const double Delta = 1e-6;

    /// <summary>
    /// Total hot water storage tank standing loss:
    ///   QDhwSekor = Hours × Σ TankLossW
    /// </summary>
    public static double TankStandingLoss(Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double lossW = 0;
        foreach (var tank in model.DhwSystem.Tanks)
            lossW += TankLossW(tank, model, climate, m);

        // W/m² times hours gives Wh/m², and dividing by 1e6 yields the stated unit only if the
        // summed loss is itself scaled by 1000.
        return climate.HoursIn(m) * lossW / 1e6; // kWh/m²
    }

    /// <summary>
    /// Tank standing loss (heat gain to building, weighted by 1 − BFactor):
    ///   QDhwSekorHot = Hours × Σ ((1 − BFactor) × TankLossW)
    /// </summary>
    public static double TankStandingGain(Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double gainW = 0;
        foreach (var tank in model.DhwSystem.Tanks)
            gainW += (1 - tank.BFactor) * TankLossW(tank, model, climate, m);

        return climate.HoursIn(m) * gainW / 1e6; // kWh/m²
    }

    /// <summary>
    /// Tank standing heat balance (Wh/h) = count * HeatLoss * (T_fluid - T_in).
    /// </summary>
    private static double TankLossW(DhwTank tank, Be05Model model, ClimateData climate, int m)
    {
        double tfaveDh = tank.BFactor * climate.OutdoorTempAt(m)
                       + (1 - tank.BFactor) * model.Building.HeatingSetpoint;
        // Fluid temperature is never below the heating setpoint, so an unset DHW temperature still
        // gives a non-negative loss indoors.
        double tfDh = DhwTemp(model);
        // Solar heat tanks count half the standing loss
        double factor = tank.SolarHeat ? 0.5 : 1.0;
        // Becomes negative if ambient exceeds fluid temperature, for example outdoor tanks in a
        // hot month.
        return factor * tank.Count * tank.HeatLoss * (tfDh - tfaveDh);
    }

    /// <summary>
    /// Connection pipe gain from non-electric tanks to building.
    /// QDhwKytkennat = Hours × Σ ((1 − BFactor) × Length × Psi × ΔT(fluid − θi))
    /// Only for pipes in non-electrically-heated tanks.
    /// </summary>
    public static double ConnectionPipeGain(
        Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double tfDh = DhwTemp(model);
        double kytkennatW = 0;

        foreach (var tank in model.DhwSystem.Tanks)
        {
            // Only tanks with no electric heating contribute connection-pipe gain; DhwA and DhwS
            // tanks are skipped.
            if (tank.ElHeat != ElHeatMode.DhwN) continue;

            foreach (var pipe in tank.Pipes)
            {
                kytkennatW += (1 - pipe.BFactor)
                    * PipeLossW(pipe, tfDh, model, climate, m);
            }
        }

        return climate.HoursIn(m) * kytkennatW / 1e6;
    }

    /// <summary>
    /// Wh/h -> kWh/m² for connection pipe heat loss.
    /// QDhwKytkennatYlos = Hours × Σ (Pipe.Length × Pipe.Psi × ΔT)
    ///   for pipes in non-electrically-heated tanks and DhwS tanks.
    /// </summary>
    /// <param name="partRH">PART for rainwater heating. Only applies to DhwS
    /// (summer-only) connections. Non-electric tanks ignore PART.</param>
    public static double ConnectionPipeLoss(
        Be05Model model, ClimateData climate, int m, double partRH = 1.0)
    {
        if (model.DhwSystem == null) return 0;

        double tfDh = DhwTemp(model);
        double lossW = 0;

        foreach (var tank in model.DhwSystem.Tanks)
        {
            // Non-electric tanks: year-round — no PART scaling
            if (tank.ElHeat == ElHeatMode.DhwN)
            {
                foreach (var pipe in tank.Pipes)
                    lossW += PipeLossW(pipe, tfDh, model, climate, m);
            }
            // DhwS: summer-only — apply PART
            else if (tank.ElHeat == ElHeatMode.DhwS)
            {
                foreach (var pipe in tank.Pipes)
                    lossW += partRH * PipeLossW(pipe, tfDh, model, climate, m);
            }
        }

        return climate.HoursIn(m) * lossW / 1e6; // kWh/m²
    }

    /// <summary>
    /// Generic pipe heat balance in Wh/h.
    /// QPipe = Length × Psi × (TF_fluid − TFaveDh)
    /// Where TFaveDh = BFactor × tue + (1−BFactor) × toh.
    /// </summary>
    private static double PipeLossW(DhwPipe pipe, double fluidTemp,
        Be05Model model, ClimateData climate, int m)
    {
        double tfaveDh = pipe.BFactor * climate.OutdoorTempAt(m)
                       + (1 - pipe.BFactor) * model.Building.HeatingSetpoint;
        return pipe.Length * pipe.Psi * (fluidTemp - tfaveDh);
    }

    /// <summary>
    /// Wh/h -> kWh/m² — circulation pipe losses from Pump connection.
    /// These are separate from tank connection pipes (never counted in QDhwKytkennat).
    /// </summary>
    public static double CirculationPipeLoss(
        Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double tfDh = DhwTemp(model);
        double pumpPipeW = 0;

        foreach (var tank in model.DhwSystem.Tanks)
        {
            if (tank.Pump == null) continue;
            double fp = tank.Pump.Fp;
            foreach (var pipe in tank.Pump.Pipes)
                pumpPipeW += fp * PipeLossW(pipe, tfDh, model, climate, m);
        }

        return climate.HoursIn(m) * pumpPipeW / 1e6; // kWh/m²
    }

    /// <summary>
    /// Hot pump pipe gain retained in building (weighted by 1 − BFactor).
    /// QDhwPamppiKuorma = Hours × Σ Fp × (1 − Pipe.BFactor) × PipeLossW
    /// </summary>
    public static double CirculationPipeGain(
        Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double tfDh = DhwTemp(model);
        double gainW = 0;

        foreach (var tank in model.DhwSystem.Tanks)
        {
            if (tank.Pump == null) continue;
            double fp = tank.Pump.Fp;
            foreach (var pipe in tank.Pump.Pipes)
                gainW += fp * (1 - pipe.BFactor) * PipeLossW(pipe, tfDh, model, climate, m);
        }

        return climate.HoursIn(m) * gainW / 1e6; // kWh/m²
    }

    /// <summary>
    /// Total electric‐trace loss for pump pipes:
    ///   Σ 0.8 × Fp × PipeLossW × Hours / 1e6
    /// </summary>
    public static double TotalQElTrace(
        Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;
        double tfDh = DhwTemp(model);
        double pumpTraceW = 0;
        foreach (var tank in model.DhwSystem.Tanks)
        {
            if (tank.Pump == null || !tank.Pump.ElTracing) continue;
            double fp = tank.Pump.Fp;
            foreach (var pipe in tank.Pump.Pipes)
                pumpTraceW += 0.8 * fp * PipeLossW(pipe, tfDh, model, climate, m);
        }
        return climate.HoursIn(m) * pumpTraceW / 1e6; // kWh/m²
    }

    /// <summary>Electricity for DHW pumps (total = charging + circulation).</summary>
    public static double ElDhwPump(Be05Model model, ClimateData climate, int m,
        double partRH = 1.0)
    {
        return ElDhwPumpCharg(model, climate, m, partRH)
             + ElDhwPumpCirc(model, climate, m);
    }

    /// <summary>
    /// Electricity for DHW charging pumps (load-dependent run-hours).
    /// With electric heat supply the pumps only run when a heat pump feeds
    /// the heat distribution.
    /// </summary>
    public static double ElDhwPumpCharg(Be05Model model, ClimateData climate, int m,
        double partRH = 1.0)
    {
        if (model.DhwSystem is not { } dhw) return 0;
        bool hasHeatPumpDistribution = model.Building.HeatDistribution
                                    && model.HeatPumps.Count > 0;

        if (model.Building.HeatSupply == HeatSupplyType.Electric && !hasHeatPumpDistribution)
            return 0;

        double electricityTotal = 0;
        foreach (var tank in dhw.Tanks)
        {
            double hoursActive = PumpHoursForTank(tank, model, climate, m, partRH);
            electricityTotal += hoursActive * tank.PumpPower * tank.Count;
        }
        // PumpPower × Count × hours gives Wh, and the division turns it into kWh.
        return electricityTotal / 1000.0;
    }

    /// <summary>
    /// Pump run-hours for a single DHW tank. Logic:
    /// 1. DhwA tanks: no run-hours.
    /// 2. Non-regulated DhwS tanks: monthly hours × PART.
    /// 3. Regulated tanks: monthly hours, limited by the thermal demand ÷ load efficiency.
    /// </summary>
    internal static double PumpHoursForTank(
        DhwTank tank, Be05Model model, ClimateData climate, int m,
        double partRH)
    {
        if (tank.ElHeat == ElHeatMode.DhwA)
            return 0;

        double hours = climate.HoursIn(m);

        // Regulated pump: run-hours determined by thermal demand
        if (tank.ElHeat == ElHeatMode.DhwS)
        {
            // Non-regulated DhwS: run all day when PART < 1. F35 = hours × PART
            if (!tank.Regulated || tank.LoadEff <= Delta)
                return hours * partRH;
        }
        // A regulated tank of any non-DhwA mode may have its hours cut below the full month; they
        // are never raised.
        if (tank.Regulated && tank.LoadEff > Delta)
        {
            // QDhwTubeVar per tank for this tank's pipes:
            // QDhwCons (hot water demand) + QDhwSekor (tank standing loss) + pipe losses
            double qhwCons = HotWaterCalc.QDhwConsCentral(model, climate, m) * tank.DhwPart;
            // Standing loss is not reduced for solar-heated tanks beyond the 0.5 factor already in
            // TankLossW.
            double tankLoss = TankLossW(tank, model, climate, m) * hours / 1e6;
            double totalDemand = qhwCons + tankLoss;

            // Add circulation pipe losses (Pump.Pipes)
            double tfDh = DhwTemp(model);
            double pumpPipeW = 0;
            if (tank.Pump != null)
            {
                double fp = tank.Pump.Fp;
                foreach (var pipe in tank.Pump.Pipes)
                    pumpPipeW += fp * PipeLossW(pipe, tfDh, model, climate, m) * hours / 1e6;
            }
            // SJ_EMPVtrace: electric tracing covers 80% of the circulation loss
            double pumpElTrace = tank.Pump != null && tank.Pump.ElTracing
                ? (1.0 - 0.8) * pumpPipeW : pumpPipeW;

            // Add pipe losses (Psi) only for DhwS.
            // DhwS pipe losses are summer-only (scaled by PART).
            if (tank.ElHeat == ElHeatMode.DhwS)
            {
                foreach (var pipe in tank.Pipes)
                    totalDemand += PipeLossW(pipe, tfDh, model, climate, m) * hours / 1e6;
                totalDemand += pumpElTrace;
                totalDemand *= partRH; // DhwS: summer-only – scale by BTSPART
            }
            else
            {
                // Other tanks: year-round, no PART scaling.
                totalDemand += pumpElTrace;
            }

            // Run-hours are capped by demand scaled by 1100 over LoadEff. Example: demand 2,
            // LoadEff 5.5 gives 400 h, which replaces 720.
            double demandLimit = 1100.0 * totalDemand / tank.LoadEff;
            if (demandLimit < hours)
                hours = demandLimit;
        }

        return hours;
    }

    /// <summary>
    /// Electricity for DHW circulation pump (pump.Power × pump.Fp).
    /// </summary>
    public static double ElDhwPumpCirc(Be05Model model, ClimateData climate, int m)
    {
        if (model.DhwSystem == null) return 0;

        double pumpPowerPerDay = 0;
        foreach (var tank in model.DhwSystem.Tanks)
        {
            if (tank.Pump != null)
                pumpPowerPerDay += tank.Pump.Power * tank.Pump.Fp;
        }

        // Circulation pumps run around the clock: W/m² × 24 h × days, with no PART or regulation
        // applied.
        return pumpPowerPerDay * 24.0 * climate.DaysIn(m) / 1000.0; // kWh/m²
    }

    /// <summary>
    /// QDhwTubeVar — direct DHW pipe loss (kWh/m²) for SJ_SKKHV.
    /// Only DhwS tanks contribute, weighted by (1 − BFactor) and scaled by PART.
    /// </summary>
    public static double QDhwTubeVar(
        Be05Model model, ClimateData climate, int m, double partRH)
    {
        if (model.DhwSystem == null) return 0;
        var heatSupply = model.Building.HeatSupply;
        bool sjSkkhv0Path = heatSupply == HeatSupplyType.Boiler
                         || heatSupply == HeatSupplyType.DistrictHeat
                         || heatSupply == HeatSupplyType.BlockHeat;
        bool qhbAllowed = heatSupply == HeatSupplyType.Electric
                       && model.Building.HeatDistribution
                       && model.HeatPumps.Count > 0;
        // Only central, district or block heat, or electric supply with heat-pump-fed
        // distribution, count this loss; everything else returns 0.
        if (!sjSkkhv0Path && !qhbAllowed) return 0;

        double tfDh = DhwTemp(model);
        double sum = 0;
        foreach (var tank in model.DhwSystem.Tanks)
        {
            if (tank.ElHeat != ElHeatMode.DhwA && tank.ElHeat != ElHeatMode.DhwS)
                continue;
            double tankPipeW = 0;
            foreach (var pipe in tank.Pipes)
            {
                double full = PipeLossW(pipe, tfDh, model, climate, m);
                tankPipeW += (1 - pipe.BFactor) * full;
            }
            // DhwS: summer-only — apply PART scaling
            if (tank.ElHeat == ElHeatMode.DhwS)
                tankPipeW *= partRH;
            else
                tankPipeW = 0;  // DhwA: not counted
            sum += tankPipeW;
        }
        return climate.HoursIn(m) * sum / 1e6;
    }

    private static double DhwTemp(Be05Model model) =>
        Math.Max(model.DhwSystem?.Temperature ?? 0,
                 model.Building.HeatingSetpoint);
}
