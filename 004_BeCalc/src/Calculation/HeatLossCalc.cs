using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class HeatLossCalc
{
    // Transmission heat transfer through opaque envelope, cold bridges, windows
    public static double HtOpaque(IEnumerable<OpaqueConstruction> constructions)
    {
        double sum = 0;
        // Each term is A·U·b in W/K; b scales elements not facing outdoors.
        foreach (var c in constructions) sum += c.Area * c.UValue * c.BFactor;
        return sum;
    }

    public static double HtColdBridge(IEnumerable<OpaqueConstruction> coldBridges)
        => HtOpaque(coldBridges); // cold bridges use the same per-construction formula

    public static double HtTransparent(IEnumerable<Window> windows)
    {
        double sum = 0;
        // Count multiplies identical windows, so Area is for a single unit.
        foreach (var w in windows) sum += w.Count * w.Area * w.UValue * w.BFactor;
        return sum;
    }

    // Ventilation heat transfer coefficient. For each ventilation zone,
    //     HV_i = area_i x OccupancyFactor_i x
    //            (effective_i x Beta + InfiltrationStandby_i x (1 - Beta))
    // with effective_i = MechVentFlow_i x (1 - eta_i) + InfiltrationOccupied_i.
    // The total sums each zone's HV_i.
    //
    // Each zone's area: Ventilation.Area, or falls back to
    // Building.HeatedArea when the zone's area is 0/unset.
    public static double Hv(IEnumerable<Ventilation> ventilations, Building building, double beta = 1.0)
    {
        double sum = 0;
        foreach (var v in ventilations)
        {
            double effective = v.MechVentFlow * (1.0 - v.HeatRecoveryEff) + v.InfiltrationOccupied;
            double area = v.Area > 0 ? v.Area : building.HeatedArea;
            sum += area * v.OccupancyFactor * (effective * beta + v.InfiltrationStandby * (1.0 - beta));
        }
        // 1.21 turns the summed airflow into W/K.
        return 1.21 * sum; // specific heat capacity of air W/(K*m3)
    }

    /// <summary>
    /// Summer ventilation coefficient: contributions include supply-air
    /// heating during occupied hours (MechVentFlow*eta*Beta) in addition to
    /// the occupied/standby ventilation term.
    /// </summary>
    public static double HvCool(IEnumerable<Ventilation> ventilations, Building building)
    {
        // HvCool always uses the building's own Beta, unlike Hv whose beta defaults to 1.
        double beta = Beta(building);
        double sum = 0;
        foreach (var v in ventilations)
        {
            double area = v.Area > 0 ? v.Area : building.HeatedArea;
            double effective = v.MechVentFlow * (1.0 - v.HeatRecoveryEff) + v.InfiltrationOccupied;
            // Leaves out OccupancyFactor, which Hv applies, so the two coefficients differ for
            // zones where it is not 1.
            sum += area * (effective * beta + v.InfiltrationStandby * (1.0 - beta));
            // Supply-air heating path (only when SupplyAirTemp > 0)
            if (v.SupplyAirTemp > 0)
                sum += area * v.MechVentFlow * v.HeatRecoveryEff * beta;
        }
        return 1.21 * sum;
    }

    public static double Ht(Be05Model model)
        => HtOpaque(model.OpaqueConstructions) +
           HtColdBridge(model.ColdBridges) +
           HtTransparent(model.Windows) +
           Hv(model.Ventilations, model.Building, Beta(model.Building));

    /// <summary>
    /// Usage-hours fraction Beta = UsageHoursPerWeek / 168. Defaults to 1.0
    /// (24 h/7 d) when the building has no positive usage weekly-hours value.
    /// </summary>
    public static double Beta(Building building)
        => building.UsageHoursPerWeek > 0 ? building.UsageHoursPerWeek / 168.0 : 1.0;

    /// <summary>
    /// The effective design temperature used by monthly heat loss
    /// calculations (<see cref="Building.EffectiveHeatingTemp"/>).
    /// </summary>
    public static double HeatLossTemp(Building building) => building.EffectiveHeatingTemp;

    /// <summary>
    /// Monthly transmission+ventilation heat loss in kWh:
    /// hours × (th − outdoor temperature) × (Ht_opaque + Ht_coldbridge + Ht_transparent + Hv) / 1e6,
    /// with Hv scaled by Beta; clamped to ≥ 0.
    /// </summary>
    public static double MonthlyHeatLoss(Be05Model model, ClimateData climate, int month, double th)
    {
        double theta_o = climate.OutdoorTempAt(month);
        double n       = climate.HoursIn(month);
        double sum_ua  = HtOpaque(model.OpaqueConstructions) +
                         HtColdBridge(model.ColdBridges) +
                         HtTransparent(model.Windows) +
                         Hv(model.Ventilations, model.Building, Beta(model.Building));
        // The clamp keeps months warmer than th from producing negative loss that would offset
        // cold months.
        return Math.Max(0.0, n * (th - theta_o) * sum_ua / 1e6);
    }

    // Helper: ComponentLossW - heat loss computation for a single opaque element
    private static double ComponentLossW(double area, double u, double b,
                                         double tdIn, double tdOut,
                                         double th, double tu)
    {
        // NaN marks an element temperature as unset.
        double innerT = double.IsNaN(tdIn) ? th : tdIn;    // NaN = use design room temp
        double outerT = double.IsNaN(tdOut) ? tu : tdOut;  // NaN = use design outdoor temp
        double deltaT = innerT - outerT;
        if (deltaT <= 0.0) return 0.0;                     // no loss if outer temp >= inner
        // b only applies when the outer side falls back to the design outdoor temperature; an
        // explicit outer temperature already sets the real difference.
        return area * u * (double.IsNaN(tdOut) ? b : 1.0) * deltaT;
    }

    /// <summary>
    /// Ql_e = Transmission + Ventilation heat loss over the year (kWh).
    /// </summary>
    public static double QlAnnual(Be05Model model, ClimateData climate)
    {
        double ql = 0.0;
        // Months are numbered 0 to 11, as the climate lookups expect.
        for (int m = 0; m < 12; m++)
            ql += HeatLossCalc.MonthlyHeatLoss(model, climate, m, HeatLossTemp(model.Building));
        return ql;
    }

    /// <summary>Ql_e scaled by 1000 per heated area.</summary>
    public static double QlAnnualPerM2(Be05Model model, ClimateData climate)
    {
        double aNutz = model.Building.HeatedArea;
        // A heated area of 0 or less gives 0 rather than dividing by it.
        return aNutz > 0 ? QlAnnual(model, climate) * 1000.0 / aNutz : 0.0;
    }

    /// <summary>
    /// Heat loss of opaque elements at the design indoor/outdoor ΔT.
    /// Element temperatures fall back to <see cref="Building.DesignRoomTemp"/>
    /// and <see cref="Building.OutdoorDesignTemp"/> when unset (NaN).
    /// Elements with a negative b-factor are skipped.
    /// </summary>
    public static double HeatLossOpaqueDesign(Be05Model model)
    {
        double sum = 0.0;
        foreach (var el in model.OpaqueConstructions)
        {
            // Negative BFactor excludes the element from design loss; b is otherwise not applied
            // in this design sum.
            if (el.BFactor < 0) continue; // ground contact
            double tdIn  = double.IsNaN(el.TdIn)  ? model.Building.DesignRoomTemp : el.TdIn;
            double tdOut = double.IsNaN(el.TdOut) ? model.Building.OutdoorDesignTemp : el.TdOut;
            double dT = tdIn - tdOut;
            // Elements whose outer side is as warm as the inner side add nothing rather than
            // lowering the total.
            if (dT <= 0) continue;
            sum += el.Area * el.UValue * dT;
        }
        return sum;
    }

    public static double HeatLossColdBridgeDesign(Be05Model model)
    {
        double sum = 0.0;
        foreach (var el in model.ColdBridges)
        {
            // Same skip and fallback rules as opaque elements.
            if (el.BFactor < 0) continue;
            double tdIn  = double.IsNaN(el.TdIn)  ? model.Building.DesignRoomTemp : el.TdIn;
            double tdOut = double.IsNaN(el.TdOut) ? model.Building.OutdoorDesignTemp : el.TdOut;
            double dT = tdIn - tdOut;
            if (dT <= 0) continue;
            sum += el.Area * el.UValue * dT;
        }
        return sum;
    }

    public static double HeatLossTranspDesign(Be05Model model)
    {
        double sum = 0.0;
        foreach (var w in model.Windows)
        {
            double tdIn  = double.IsNaN(w.TdIn)  ? model.Building.DesignRoomTemp : w.TdIn;
            double tdOut = double.IsNaN(w.TdOut) ? model.Building.OutdoorDesignTemp : w.TdOut;
            double dT = tdIn - tdOut;
            if (dT <= 0) continue;
            sum += w.Count * w.Area * w.UValue * dT;
        }
        return sum;
    }

    /// <summary>
    /// Transmission loss summary: opaque + cold bridge + transparent.
    /// </summary>
    public static double TransLoss(Be05Model model)
        => HeatLossOpaqueDesign(model) +
           HeatLossColdBridgeDesign(model) +
           HeatLossTranspDesign(model);

    /// <summary>
    /// Ventilation loss = 1.21 × Σ_i (area_i × OccupancyFactor_i ×
    ///   ((MechVentFlow_i × (1 - eta) + InfiltrationOccupied_i) × Beta
    ///   + InfiltrationStandby_i × (1 - Beta)))
    ///   × (indoor - outdoor), with eta = 0 unless <paramref name="withVgv"/>.
    /// </summary>
    public static double VentLossDesign(Be05Model model, bool withVgv)
    {
        double dT = model.Building.DesignRoomTemp - model.Building.OutdoorDesignTemp;
        // No design loss when the room is not warmer than the design outdoor temperature.
        if (dT <= 0) return 0.0;
        double beta = Beta(model.Building);
        double sum = 0.0;
        foreach (var v in model.Ventilations)
        {
            // With heat recovery excluded, the full mechanical flow counts as loss.
            double eta = withVgv ? v.HeatRecoveryEff : 0.0;
            double effective = v.MechVentFlow * (1.0 - eta) + v.InfiltrationOccupied;
            double area = v.Area > 0 ? v.Area : model.Building.HeatedArea;
            sum += area * v.OccupancyFactor * (effective * beta + v.InfiltrationStandby * (1.0 - beta));
        }
        return 1.21 * sum * dT;
    }

    // ---- Transmission heat loss frame limit ---------------------------------

    /// <summary>
    /// AeCellar = S1 + 40% × S2.
    /// </summary>
    public static double AeCellar(Building b) => b.HeatedArea + 0.4 * b.HeatedBasement;

    /// <summary>
    /// Number of stories = AeCellar / FootprintArea.
    /// </summary>
    public static double Stories(Building b) =>
        b.FootprintArea > 0 ? AeCellar(b) / b.FootprintArea : double.PositiveInfinity;

    /// <summary>
    /// DimTransLoss_frame = 12 + 6/S + 300/AeCellar  (W/K per m²).
    /// </summary>
    public static double DimTransLossFrame(Be05Model model)
    {
        double ae = AeCellar(model.Building);
        if (ae <= 0) return 0.0;
        // E.g. AeCellar 150 m² on a 75 m² footprint gives 2 stories and 12 + 3 + 2 = 17.
        return 12.0 + 6.0 / Stories(model.Building) + 300.0 / ae;
    }

    /// <summary>
    /// LowBound = 11 + 6/S + 300/AeCellar  (W/K per m²).
    /// </summary>
    public static double DimTransLossFrameLow(Be05Model model)
    {
        double ae = AeCellar(model.Building);
        if (ae <= 0) return 0.0;
        // Lower bound differs from the frame only by the constant, always 1 below it.
        return 11.0 + 6.0 / Stories(model.Building) + 300.0 / ae;
    }
}
