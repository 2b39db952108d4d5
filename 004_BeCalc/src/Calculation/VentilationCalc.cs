/*
 * Computes monthly ventilation energy, fan electricity, dimensioning flow rates and summer
 * cooling-related ventilation values from the model's ventilation systems and the climate for
 * month index m. Per-system helpers such as Vf, QVDay, QVNight, RegFor, QVgvSummer and QMVFor give
 * one system's value. The public aggregators loop over model.Ventilations and sum those values,
 * and the cooled and non-cooled variants then divide by CoolingFraction or by one minus it when
 * that divisor exceeds Delta. The helpers share a usage fraction of UsageHoursPerWeek/168 and,
 * outside Vf, VfVgv and QV, fall back to HeatedArea when a system's Area is not positive. There is
 * no shared mutable state, so calls may come in any order.
 */
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

/// <summary>模块22： 通風和制冷需求計算（含夏季用通風補充制冷需求計算）</summary>
public static class VentilationCalc
{
    /// <summary>
    /// Tolerance used both to treat a supply temperature as zero (no supply-air rule) and to avoid
    /// dividing by a near-zero cooling fraction.
    /// </summary>
    private const double Delta = 1e-6;
    private const double RhoCpAir = 1210.0; // W·h/(m³·K) = 1.21 * 1000

    /// <summary>
    /// VfsumM_Month_Culc:加热用 + 预热用 + 电加热通风耗功 (Wh) for one month.
    /// If <paramref name="elVfOnly"/> is true, only electric pre-heating portion.
    /// </summary>
    public static double TotalVf(Be05Model model, ClimateData climate, int m, bool elVfOnly)
    {
        // Sums per-system Vf; an empty Ventilations list gives 0.
        double total = 0;
        foreach (var v in model.Ventilations)
            total += Vf(v, model.Building, climate, m, elVfOnly);
        return total;
    }

    /// <summary>VfvgvsumM: sum of cooling ventilation loads (MJ) for one month.</summary>
    public static double TotalVfVgv(Be05Model model, ClimateData climate, int m)
    {
        double total = 0;
        foreach (var v in model.Ventilations)
            total += VfVgv(v, model.Building, climate, m);
        return total;
    }

    /// <summary>
    /// VfM_Month_Culc equivalent. Returns the energy in Wh for one ventilation system in one month.
    /// </summary>
    public static double Vf(Ventilation v, Building b, ClimateData climate, int m, bool elVfOnly)
    {
        double tOut = climate.OutdoorTempAt(m);
        double tInt = b.HeatingSetpoint;
        double hours = climate.HoursIn(m);
        // Fraction of the week in use, e.g. 84 h/week gives 0.5; later multiplied into hourly
        // rates.
        double usageHours = b.UsageHoursPerWeek / 168.0;

        // The sign of SupplyAirTemp selects a rule below, and its absolute value is the
        // temperature used; zero means no supply-air heating.
        double SP_ZUL = v.SupplyAirTemp;
        // Mean supply air temperature accounted for heat recovery efficiency
        double SPeahmw = tOut + (v.HeatRecoveryEff * (tInt - tOut));

        // Example: tOut 0, tInt 20, efficiency 0.8 gives SPeahmw 16. SP_ZUL -15 yields 0 because
        // recovery already exceeds 15; SP_ZUL -18 or +18 yields 1.21*Area*Flow*2*usage. A positive
        // SP_ZUL is never suppressed this way, so deltaV can go negative when SPeahmw exceeds it.
        double deltaV = Math.Abs(SP_ZUL) < Delta
            ? 0.0
            : ((SP_ZUL < 0 && SPeahmw > Math.Abs(SP_ZUL))
                ? 0.0
                : 1.21 * (v.Area * v.MechVentFlow) * (Math.Abs(SP_ZUL) - SPeahmw) * usageHours);

        // The electric-only path keeps a system's positive value only when that system has
        // ElectricPreHeat set.
        if (elVfOnly)
        {
            return (v.ElectricPreHeat && deltaV > 0) ? deltaV * hours : 0.0;
        }

        // Negative deltaV is dropped here; VfVgv keeps only that negative part instead.
        return deltaV > 0 ? deltaV * hours : 0.0;
    }

    /// <summary>
    /// Same deltaV as Vf, but returns only negative results, scaled by the month's hours and
    /// divided by 1e6.
    /// </summary>
    private static double VfVgv(Ventilation v, Building b, ClimateData climate, int m)
    {
        double tOut = climate.OutdoorTempAt(m);
        double tInt = b.HeatingSetpoint;
        double hours = climate.HoursIn(m);
        double usageHours = b.UsageHoursPerWeek / 168.0;

        double SP_ZUL = v.SupplyAirTemp;
        double SPeahmw = tOut + (v.HeatRecoveryEff * (tInt - tOut));

        double deltaV = Math.Abs(SP_ZUL) < Delta
            ? 0.0
            : ((SP_ZUL < 0 && SPeahmw > Math.Abs(SP_ZUL))
                ? 0.0
                : 1.21 * (v.Area * v.MechVentFlow) * (Math.Abs(SP_ZUL) - SPeahmw) * usageHours);

        // Only the negative (negative ventilation) portion counts for VgV reduction.
        return deltaV < 0 ? deltaV * hours / 1e6 : 0.0;
    }

    /// <summary>QV_Culc: dimensioning ventilation rate (volume flow in m3/h) for one ventilation system.</summary>
    public static double QV(Ventilation v, Building b)
    {
        double usageHours = b.UsageHoursPerWeek / 168.0;
        // Day-mode flows are chosen when their total with infiltration exceeds the occupied
        // totals; only the mechanical share is reduced by (1 - HeatRecoveryEff). Example: day
        // 2+0.5 versus 1+0.3 picks day, giving 2*0.2+0.5 = 0.9 at efficiency 0.8.
        double m3h = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? ((v.MechVentDay * (1.0 - v.HeatRecoveryEff)) + v.InfiltrationDay)
            : ((v.MechVentFlow * (1.0 - v.HeatRecoveryEff)) + v.InfiltrationOccupied);

        // Unused hours carry standby infiltration: with 0.9, usage 0.5 and standby 0.1 this gives
        // Area*0.5. Unlike QVDay, Area is used with no HeatedArea fallback.
        return v.Area * ((m3h * usageHours) + (v.InfiltrationStandby * (1 - usageHours)));
    }

    /// <summary>A_co_el entry point — electricity of ventilation, Wh.</summary>
    public static double QElVent(Be05Model model, ClimateData climate, int m)
    {
        double total = 0;
        foreach (var v in model.Ventilations)
            total += QEl(v, model.Building, climate, m);
        return total;
    }

    /// <summary>ElVent_Culc: monthly electric energy of ventilation fans (weighted by the given factors).</summary>
    public static double ElVent(Be05Model model, ClimateData climate, int m, double f0, double f1, double f2)
    {
        // Three sums: occupied-flow fan power, day-flow fan power, and a night total that also
        // adds each system's day term.
        double qnElAux = 0, qnElAuxDay = 0, qnElAuxNight = 0;
        foreach (var v in model.Ventilations)
        {
            // Area falls back to HeatedArea and is then scaled by OccupancyFactor, unlike QEl.
            double area = (v.Area > 0 ? v.Area : model.Building.HeatedArea) * v.OccupancyFactor;
            double usageHours = model.Building.UsageHoursPerWeek / 168.0;

            qnElAux += 0.001 * area * v.MechVentFlow * usageHours * v.SpecificElectricity;
            double dayFlow = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
                ? v.MechVentDay : v.MechVentFlow;
            double qnElAuxD = 0.001 * area * dayFlow * usageHours * v.SpecificElectricity;
            qnElAuxDay += qnElAuxD;
            // Night fans count only when night mechanical plus infiltration flow exceeds standby
            // infiltration; otherwise night flow is zero.
            double nightFlow = (v.MechVentNight + v.InfiltrationNight > v.InfiltrationStandby)
                ? v.MechVentNight : 0.0;
            qnElAuxNight += 0.001 * area * nightFlow * (1 - usageHours) * v.SpecificElectricity + qnElAuxD;
        }

        // The caller's weights f0, f1 and f2 mix the three sums before conversion to the month's
        // hours.
        return (f0 * qnElAux + f1 * qnElAuxDay + f2 * qnElAuxNight) * climate.HoursIn(m);
    }

    /// <summary>QEl_Culc (per ventilation) in Wh.</summary>
    public static double QEl(Ventilation v, Building b, ClimateData climate, int m)
    {
        double hours = climate.HoursIn(m);
        double usageHours = b.UsageHoursPerWeek / 168.0;
        double area = v.Area > 0 ? v.Area : b.HeatedArea;

        // Fan power of 0.001*SpecificElectricity per unit flow and area, over used hours only.
        return 0.001 * area * v.MechVentFlow * usageHours * v.SpecificElectricity * hours;
    }

    /// <summary>RegFor_Culc: dimensioning ventilation rate for cooling.</summary>
    public static double RegFor(Ventilation v, Building b)
    {
        // A supply temperature that is zero or negative gives no cooling rate.
        if (v.SupplyAirTemp <= 0) return 0;
        double usageHours = b.UsageHoursPerWeek / 168.0;
        double area = v.Area > 0 ? v.Area : b.HeatedArea;
        double m3h = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? v.MechVentDay
            : v.MechVentFlow;
        // The rate uses HeatRecoveryEff directly, not (1 - eff) as in the heat-loss methods.
        return 1.21 * area * m3h * v.HeatRecoveryEff * usageHours;
    }

    /// <summary>QVDay_Culc: daily ventilation heat loss (W) for one system.</summary>
    public static double QVDay(Ventilation v, Building b)
    {
        double usageHours = b.UsageHoursPerWeek / 168.0;
        double area = v.Area > 0 ? v.Area : b.HeatedArea;
        // Same flow selection as QV; the result differs from QV only when Area is not positive and
        // HeatedArea is used.
        double m3h = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? (v.MechVentDay * (1.0 - v.HeatRecoveryEff) + v.InfiltrationDay)
            : (v.MechVentFlow * (1.0 - v.HeatRecoveryEff) + v.InfiltrationOccupied);

        return area * ((m3h * usageHours) + (v.InfiltrationStandby * (1 - usageHours)));
    }

    /// <summary>QVNight_Culc: nightly ventilation heat loss (W).</summary>
    public static double QVNight(Ventilation v, Building b)
    {
        double usageHours = b.UsageHoursPerWeek / 168.0;
        double area = v.Area > 0 ? v.Area : b.HeatedArea;

        double m3hDay = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? (v.MechVentDay * (1.0 - v.HeatRecoveryEff) + v.InfiltrationDay)
            : (v.MechVentFlow * (1.0 - v.HeatRecoveryEff) + v.InfiltrationOccupied);

        double m3hNight;
        // Night flow is the night total when it beats standby infiltration.
        if (v.MechVentNight + v.InfiltrationNight > v.InfiltrationStandby)
            m3hNight = v.MechVentNight + v.InfiltrationNight;
        else if (v.MechVentNight + v.InfiltrationNight == 0 && v.InfiltrationStandby == 0 && v.InfiltrationDay > 0)
            m3hNight = v.InfiltrationDay;
        else
            m3hNight = v.InfiltrationStandby;

        return area * ((m3hDay * usageHours) + (m3hNight * (1 - usageHours)));
    }

    /// <summary>QVNight_Culc_OT_Sum: nightly loss w/o max() adjustments.</summary>
    private static double QVNightOT(Ventilation v, Building b)
    {
        double usageHours = b.UsageHoursPerWeek / 168.0;
        double area = v.Area > 0 ? v.Area : b.HeatedArea;
        double m3hDay = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? (v.MechVentDay * (1.0 - v.HeatRecoveryEff) + v.InfiltrationDay)
            : (v.MechVentFlow * (1.0 - v.HeatRecoveryEff) + v.InfiltrationOccupied);
        // Same as QVNight without the day-infiltration fallback, so zero night and standby flows
        // give a zero night term.
        double m3hNight = (v.MechVentNight + v.InfiltrationNight > v.InfiltrationStandby)
            ? (v.MechVentNight + v.InfiltrationNight)
            : v.InfiltrationStandby;

        return area * ((m3hDay * usageHours) + (m3hNight * (1 - usageHours)));
    }

    /// <summary>
    /// HvRSUmmerMechgekühlt_Culc(): total ventilation heat loss (W) summed over mechanically cooled systems
    /// (those with MechVentCool=1). Used by InfMethode — VFi-Bemessung.
    /// </summary>
    public static double HvSummerMechCooled(Be05Model model)
    {
        // Sums only systems flagged MechanicalCooling.
        double hvSumSummer = 0.0;
        double qvRegSum = 0.0;
        double gpzBeta = model.Building.CoolingFraction;
        foreach (var v in model.Ventilations)
        {
            if (v.MechanicalCooling)
            {
                hvSumSummer += 1.21 * QVDay(v, model.Building);
                qvRegSum += RegFor(v, model.Building);
            }
        }
        // Only the RegFor sum is divided by CoolingFraction; the QVDay part is added as is.
        // Example: sums 100 and 30 with fraction 0.5 give 160.
        if (gpzBeta > Delta) hvSumSummer += qvRegSum / gpzBeta; else hvSumSummer += qvRegSum;
        return hvSumSummer;
    }

    /// <summary>HvRNightmechgekühlt_Culc(): night ventilation loss for mechanically-cooled systems.</summary>
    public static double HvNightMechCooled(Be05Model model)
    {
        double hvSumNight = 0.0;
        double qvRegSum = 0.0;
        double gpzBeta = model.Building.CoolingFraction;
        foreach (var v in model.Ventilations)
        {
            if (v.MechanicalCooling)
            {
                hvSumNight += 1.21 * QVNight(v, model.Building);
                qvRegSum += RegFor(v, model.Building);
            }
        }
        // Unlike the summer variant, both sums are divided by CoolingFraction.
        if (gpzBeta > Delta) return (hvSumNight + qvRegSum) / gpzBeta;
        return hvSumNight + qvRegSum;
    }

    /// <summary>HvRSUmmerallgOhnegekühlt_Culc_OT_Sum() — for InfMethode (general, non overheat).</summary>
    public static double HvSummerGeneralOT(Be05Model model)
    {
        double hvMiSum = 0.0;
        double qvRegSum = 0.0;
        double allgBeta;

        foreach (var v in model.Ventilations)
        {
            // Every system adds to the day loss, weighted by OccupancyFactor, whether cooled or
            // not.
            hvMiSum += 1.21 * QVDay(v, model.Building) * v.OccupancyFactor;
            // Only non-cooled systems add a cooling rate.
            if (!v.MechanicalCooling)
                qvRegSum += RegFor(v, model.Building) * v.OccupancyFactor;
        }

        allgBeta = 1.0 - model.Building.CoolingFraction;
        // The non-cooled share is 1 - CoolingFraction; when it is Delta or below the rate is added
        // undivided.
        if (allgBeta > Delta) hvMiSum += qvRegSum / allgBeta;
        else hvMiSum += qvRegSum;
        return hvMiSum;
    }

    /// <summary>HvRNightAllgOhnegekühlt_OT_Sum() — for InfMethode.</summary>
    public static double HvNightGeneralOT(Be05Model model)
    {
        double hvMiSum = 0.0;
        double qvRegSum = 0.0;
        double allgBeta;

        foreach (var v in model.Ventilations)
        {
            // Both terms count only non-cooled systems, unlike HvSummerGeneralOT.
            if (!v.MechanicalCooling)
            {
                hvMiSum += 1.21 * QVNightOT(v, model.Building) * v.OccupancyFactor;
                qvRegSum += RegFor(v, model.Building) * v.OccupancyFactor;
            }
        }

        allgBeta = 1.0 - model.Building.CoolingFraction;
        if (allgBeta > Delta)
        {
            // Both sums are divided by the non-cooled share here.
            hvMiSum /= allgBeta;
            hvMiSum += qvRegSum / allgBeta;
        }
        else
        {
            hvMiSum += qvRegSum;
        }
        return hvMiSum;
    }

    /// <summary>
    /// A_con_fv equivalent: summer cooling-relevant ventilation volume flux (m³/h) over the month
    /// (FV VgV regenerative cooling).
    /// </summary>
    public static double QFvVgvReg(Be05Model model, ClimateData climate, int m)
    {
        double fvSum = 0.0;
        foreach (var v in model.Ventilations)
        {
            // Every system counts, with no division by a cooling fraction.
            fvSum += QVgvSummer(v, model.Building, climate, m);
        }
        // Hourly rate times the month's hours, divided by 1e6.
        return climate.HoursIn(m) * fvSum / 1e6;
    }

    /// <summary>A_con_fv path for mechanically cooled zones: divides by GPZ.</summary>
    public static double QFvVgvRegMech(Be05Model model, ClimateData climate, int m)
    {
        double fvSum = 0.0;
        foreach (var v in model.Ventilations)
        {
            if (v.MechanicalCooling)
                fvSum += QVgvSummer(v, model.Building, climate, m);
        }
        double gpzBeta = model.Building.CoolingFraction;
        // The division is skipped when CoolingFraction is Delta or below, leaving the raw sum.
        if (gpzBeta > Delta) fvSum /= gpzBeta;
        return climate.HoursIn(m) * fvSum / 1e6;
    }

    /// <summary>
    /// Monthly total of QMVFor over mechanically cooled systems, divided by CoolingFraction when
    /// above Delta, times hours, over 1e6.
    /// </summary>
    public static double QMVForMech(Be05Model model, ClimateData climate, int m)
    {
        double zvSum = 0.0;
        foreach (var v in model.Ventilations)
        {
            if (v.MechanicalCooling)
                zvSum += QMVFor(v, model.Building, climate, m);
        }
        double gpzBeta = model.Building.CoolingFraction;
        if (gpzBeta > Delta) zvSum /= gpzBeta;
        return climate.HoursIn(m) * zvSum / 1e6;
    }

    /// <summary>
    /// Non-cooled counterpart of QFvVgvRegMech; divides by 1 - CoolingFraction when that exceeds
    /// Delta.
    /// </summary>
    public static double QFvVgvRegNonCooled(Be05Model model, ClimateData climate, int m)
    {
        double fvSum = 0.0;
        foreach (var v in model.Ventilations)
        {
            if (!v.MechanicalCooling)
                fvSum += QVgvSummer(v, model.Building, climate, m);
        }
        double allgBeta = 1.0;
        double gpzBeta = model.Building.CoolingFraction;
        double denom = allgBeta - gpzBeta;
        if (denom > Delta) fvSum /= denom;
        return climate.HoursIn(m) * fvSum / 1e6;
    }

    /// <summary>
    /// Non-cooled counterpart of QMVForMech, using the same 1 - CoolingFraction divisor rule.
    /// </summary>
    public static double QMVForNonCooled(Be05Model model, ClimateData climate, int m)
    {
        double zvSum = 0.0;
        foreach (var v in model.Ventilations)
        {
            if (!v.MechanicalCooling)
                zvSum += QMVFor(v, model.Building, climate, m);
        }
        double allgBeta = 1.0;
        double gpzBeta = model.Building.CoolingFraction;
        double denom = allgBeta - gpzBeta;
        if (denom > Delta) zvSum /= denom;
        return climate.HoursIn(m) * zvSum / 1e6;
    }

    /// <summary>
    /// Summer supply-air rate for one system, measured against OverheatSetpoint and using
    /// MechVentFlow.
    /// </summary>
    private static double QVgvSummer(Ventilation v, Building b, ClimateData climate, int m)
    {
        double spZul = v.SupplyAirTemp;
        if (Math.Abs(spZul) < Delta) return 0.0;

        double usageHours = b.UsageHoursPerWeek / 168.0;
        double tOut = climate.OutdoorTempAt(m);
        double tOverheat = b.OverheatSetpoint;
        // Example: tOut 25, setpoint 26, efficiency 0.5 gives 25.5; a supply value of -18 then
        // gives 0.
        double speAhmw = tOut + (v.HeatRecoveryEff * (tOverheat - tOut));
        double area = v.Area > 0 ? v.Area : b.HeatedArea;

        if (spZul < 0)
        {
            return (Math.Abs(spZul) > speAhmw)
                ? 1.21 * area * v.MechVentFlow * (Math.Abs(spZul) - speAhmw) * usageHours
                : 0.0;
        }

        // A positive supply temperature is compared with the outdoor temperature directly, without
        // heat recovery, so the result is negative when it is outdoors that is warmer.
        return 1.21 * area * v.MechVentFlow * (spZul - tOut) * usageHours;
    }

    /// <summary>
    /// Like QVgvSummer but against NatVentSetpoint and with the day/occupied flow choice used in
    /// RegFor.
    /// </summary>
    private static double QMVFor(Ventilation v, Building b, ClimateData climate, int m)
    {
        double spZul = v.SupplyAirTemp;
        if (Math.Abs(spZul) < Delta) return 0.0;

        double usageHours = b.UsageHoursPerWeek / 168.0;
        double tOut = climate.OutdoorTempAt(m);
        double tNatVent = b.NatVentSetpoint;
        double speAhmw = tOut + (v.HeatRecoveryEff * (tNatVent - tOut));
        double area = v.Area > 0 ? v.Area : b.HeatedArea;
        double mzu = (v.MechVentDay + v.InfiltrationDay) > (v.MechVentFlow + v.InfiltrationOccupied)
            ? v.MechVentDay : v.MechVentFlow;

        if (spZul < 0)
        {
            return (Math.Abs(spZul) > speAhmw)
                ? 1.21 * area * mzu * (Math.Abs(spZul) - speAhmw) * usageHours
                : 0.0;
        }

        return 1.21 * area * mzu * (spZul - tOut) * usageHours;
    }

    /// <summary>NVEFf_Culc: night-cooling efficiency for one month.</summary>
    public static double NightVentEff(Be05Model model, ClimateData climate, int m)
    {
        // NVEFf = (AN + 0.5 * bWfl) * (QVPc + 5 * QVa) / 1e6 * days  (per-day value × days)
        if (model.Cooling == null) return 0.0;
        // Heated area plus half the heated basement area.
        double an = model.Building.HeatedArea + 0.5 * model.Building.HeatedBasement;
        return an * (model.Cooling.HeatCapPc + 5 * model.Building.HeatCapacity) / 1e6 * climate.DaysIn(m);
    }
}
