using System;
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>
/// Monthly hot water quantities and the heat needed for them. Month indexes run 0 to 11, as
/// QDhwAnnual shows. Each method returns 0 when the model has no DHW system or no matching heater.
/// </summary>
public static class HotWaterCalc
{
    /// <summary>
    /// Inlet temperature in °C; every water-heating term is taken from this baseline.
    /// </summary>
    public const double TempCold = 10.0; // municipal water temperature

    // ===== DHW Consumption =====
    // QDhwCons: Q4d = TapWater * (HeatedArea + 0.5 * HeatedBasement) * CalcMonthDays / 365000

    public static double DhwCons(DhwSystem dhw, Building building, ClimateData climate, int month) =>
        dhw.Consumption * (building.HeatedArea + 0.5 * building.HeatedBasement)
            * climate.DaysIn(month) / 365000.0;

    /// <summary>
    /// Share of the monthly tap water that the local electric heater makes, using its DhwFraction.
    /// </summary>
    public static double ElDhwConsDec(Be05Model model, ClimateData climate, int month)
    {
        if (model.HeaterEl == null || model.DhwSystem == null) return 0;
        return model.HeaterEl.DhwFraction * DhwCons(model.DhwSystem, model.Building, climate, month);
    }

    public static double GasDhwConsDec(Be05Model model, ClimateData climate, int month)
    {
        if (model.HeaterGas == null || model.DhwSystem == null) return 0;
        return model.HeaterGas.DhwFraction * DhwCons(model.DhwSystem, model.Building, climate, month);
    }

    // Central DHW energy: QDhwConsCentral — Q4f = (Temperature - TempCold) * 4.2 * CGasEl / 3600
    // where CGasEl = DHW that isn't covered locally (el or gas)
    public static double QDhwConsCentral(Be05Model model, ClimateData climate, int month)
    {
        // Without a DHW system there is no demand and no tank loss.
        if (model.DhwSystem == null) return 0;
        double hot = DhwCons(model.DhwSystem, model.Building, climate, month); // m³/month
        double elDec = ElDhwConsDec(model, climate, month);
        double gasDec = GasDhwConsDec(model, climate, month);
        // Whatever the local heaters do not cover goes to the central system. The value is clamped
        // at 0, so if the two fractions add up to more than 1 the central part is simply zero and
        // never negative.
        double cGasEl = Math.Max(0, hot - elDec - gasDec);
        // Q4f = (Temperature - TempCold) * 4.2 * CGasEl / 3600
        // (4.2 = kJ/kg-K water, 3600 = kWh→kJ, Temperature in °C)
        return (model.DhwSystem.Temperature - TempCold) * 4.2 * cGasEl / 3600.0;
    }

    // ===== Tank Losses =====
    // T = BFactor * OutdoorTemp[mon] + (1-BFactor)*HeatingSetpoint
    // ts = OutletTemp - T
    // Q4b = HoursIn * HeatLoss * ts / 1,000,000

    public static double QTankLoss(DhwTank tank, Building building, ClimateData climate, int month)
    {
        // The tank's surroundings are a weighted mix: BFactor 1 is fully outdoor, BFactor 0 is
        // fully at the heating setpoint. Example: B=0.5, outdoor 0 °C, setpoint 20 °C gives T=10
        // °C.
        double t = tank.BFactor * climate.OutdoorTempAt(month) + (1 - tank.BFactor) * building.HeatingSetpoint;
        double ts = tank.OutletTemp - t;
        // HeatLoss times temperature difference gives watts; times hours, divided by 1e6, gives
        // MWh. Example: 744 h * 2 W/K * 45 K / 1e6 ≈ 0.067.
        return climate.HoursIn(month) * tank.HeatLoss * ts / 1_000_000.0;
    }

    // ===== Total DHW for one month (Q4) =====

    public static double QDhwTotal(Be05Model model, ClimateData climate, int month)
    {
        if (model.DhwSystem == null) return 0;

        double total = QDhwConsCentral(model, climate, month);
        foreach (var tank in model.DhwSystem.Tanks)
            total += QTankLoss(tank, model.Building, climate, month);

        // A tank warmer than its outlet temperature gives a negative loss; this clamp stops the
        // monthly total from going below zero.
        return Math.Max(0, total);
    }

    // ===== Electric DHW decentral (Q4l) =====
    // Q4l = (T - TempCold) * 1.16 * ElDhwCons / 1000, with ElDhwCons in m³
    public static double QElDhwDecHeating(Be05Model model, ClimateData climate, int month)
    {
        // A DhwFraction of zero or less means no electric share, so both the heating and the loss
        // are skipped.
        if (model.HeaterEl == null || model.DhwSystem == null || model.HeaterEl.DhwFraction <= 0) return 0;
        double cons = ElDhwConsDec(model, climate, month);
        // 1.16 is 4.2/3.6 (Wh per kg·K), so the result has the same size as the 4.2/3600 form used
        // elsewhere.
        return (model.DhwSystem.Temperature - TempCold) * 1.16 * cons / 1000.0;
    }

    // Heat loss of the local electric heater: ElHeatLossW * HoursIn / 1,000,000
    public static double QElDhwDecLoss(Be05Model model, ClimateData climate, int month)
    {
        if (model.HeaterEl == null || model.DhwSystem == null || model.HeaterEl.DhwFraction <= 0) return 0;
        double hwLost = ElHeatLossW(model, climate, month, zone: false);
        return hwLost * climate.HoursIn(month) / 1_000_000.0;
    }

    // Total electric DHW (decentral) for heating calculation (Q4l + loss)
    public static double QElDhwDecTot(Be05Model model, ClimateData climate, int month) =>
        QElDhwDecHeating(model, climate, month) + QElDhwDecLoss(model, climate, month);

    // ===== Gas DHW (decentral) =====
    // Heat loss of the local gas heater: HeatLoss * (Temperature - (B*outdoor + (1-B)*setpoint))

    public static double GasHeatLossW(Be05Model model, ClimateData climate, int month)
    {
        if (model.HeaterGas == null || model.DhwSystem == null) return 0;
        var hw = model.HeaterGas;
        // A heater that covers no DHW, or has no stated loss, adds no standing loss.
        if (hw.DhwFraction <= 0 || hw.HeatLoss <= 0) return 0;
        double t = hw.B * climate.OutdoorTempAt(month) + (1 - hw.B) * model.Building.HeatingSetpoint;
        return hw.HeatLoss * (model.DhwSystem.Temperature - t);
    }

    public static double QGasDhwDecLoss(Be05Model model, ClimateData climate, int month) =>
        GasHeatLossW(model, climate, month) * climate.HoursIn(month) / 1_000_000.0;

    // Gas fuel considering efficiency:
    // hw_lost = hw_lost + hw_lost * (1/Efficiency - 1) + PilotFlame * HRS/1e6
    public static double QGasDhwDecTot(Be05Model model, ClimateData climate, int month, bool fuel)
    {
        if (model.HeaterGas == null || model.DhwSystem == null || model.HeaterGas.DhwFraction <= 0) return 0;
        var hw = model.HeaterGas;

        double ca1dg = GasDhwConsDec(model, climate, month);
        // Heat for the gas-heated water plus the heater's standing loss, before any efficiency is
        // applied.
        double qGasLoss = (model.DhwSystem.Temperature - TempCold) * 4.2 * ca1dg / 3600.0 + QGasDhwDecLoss(model, climate, month);

        // When fuel is true, the heat becomes fuel by dividing by the efficiency, and the pilot
        // flame is added. The 1e-6 guard avoids dividing by zero. Example: 1.0 at efficiency 0.8
        // gives 1.25, plus the pilot.
        if (fuel && hw.Efficiency > 1e-6)
        {
            qGasLoss += qGasLoss * (1.0 / hw.Efficiency - 1.0)
                + hw.PilotFlame * climate.HoursIn(month) / 1_000_000.0;
        }
        return qGasLoss;
    }

    public static double ElHeatLossW(Be05Model model, ClimateData climate, int month, bool zone)
    {
        if (model.HeaterEl == null || model.DhwSystem == null)
            return 0;
        var hw = model.HeaterEl;
        if (hw.DhwFraction <= 0 || hw.HeatLoss <= 0)
            return 0;

        // Ambient temperature: blend of outdoor temperature and heating setpoint
        double t = hw.B * climate.OutdoorTempAt(month) + (1 - hw.B) * model.Building.HeatingSetpoint;
        double hwLost = hw.HeatLoss * (model.DhwSystem.Temperature - t);
        // In zone mode only the (1-B) part counts, the share of the loss that reaches the heated
        // space.
        if (zone)
            hwLost *= 1 - hw.B;
        return hwLost;
    }

    // Total DHW for whole year
    public static double QDhwAnnual(Be05Model model, ClimateData climate)
    {
        double total = 0;
        for (int m = 0; m < 12; m++)
            total += QDhwTotal(model, climate, m);
        return total;
    }
}
