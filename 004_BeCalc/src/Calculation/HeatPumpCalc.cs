/*
 * Computes monthly heat pump delivery for hot water and room heating, lowering the caller's qh and
 * qw through ref parameters and adding outputs, coverage fractions, electricity and standby into
 * MonthlyResults. Compute handles hot water first, then room heating with what capacity is left.
 * For combination units the hot-water share of capacity shrinks the room-heating base. CopHt and
 * CopDhw build a Carnot-style ratio from warm-side and cold-side temperatures scaled by NyEx, and
 * VpEffHt and VpEffDhw scale NomEff by that COP over CopCor. When hpFrac is passed, it carries the
 * running bivalent fraction per month across calls.
 */
using BeCalc.Climate;
using BeCalc.Model;
using BeCalc.Results;

namespace BeCalc.Calculation;

/// <summary>
/// Heat pump COP calculations and monthly output split into room heating and DHW.
/// </summary>
public static class HeatPumpCalc
{
    private const double Delta = 1e-6;

    /// <summary>
    /// Core dispatch: allocate VP (heat pump) operation for room heating (qh) and
    /// domestic hot water (qw), reducing both demands by the heat pump output.
    /// </summary>
    public static void Compute(HeatPumpSystem hp, Be05Model model,
        ClimateData climate, MonthlyResults results, int m, ref double qh, ref double qw,
        double qh0 = -1.0, double[]? hpFrac = null, double? boilerFwdTemp = null)
    {
        var b = model.Building;
        if (!b.HeatPump) return;
        // Without qh0 the cap uses the current qh; passing the demand from before earlier units
        // ran keeps each unit's share tied to the original demand.
        if (qh0 < 0) qh0 = qh;

        double n = climate.HoursIn(m);

        // Bivalent split: the running fraction of HP coverage per month is
        // capped so it never exceeds 1.0.
        double aFrac = hp.AFrac;
        double qvpMax;
        // A negative AFrac marks a monovalent unit, which may take the whole remaining demand.
        if (aFrac < 0)
        {
            // Monovalent / free-standing: use full demand
            aFrac = 1.0;
            qvpMax = qh;
        }
        else
        {
            // Bivalent: clamp so the running fraction never exceeds 1.0.
            double prev = hpFrac is not null ? hpFrac[m] : 0.0;
            // Example: prev 0.7 and aFrac 0.5 give over 0.2, so aFrac drops to 0.3 and hpFrac[m]
            // becomes 1.0; any later unit that month then gets aFrac 0.
            double over = prev + aFrac - 1.0;
            if (over > 0)
                aFrac = Math.Clamp(aFrac - over, 0.0, 1.0);
            prev += aFrac;
            if (hpFrac is not null) hpFrac[m] = prev;
            // The target is capped by the remaining qh, so a unit never aims above the demand that
            // is still left.
            qvpMax = Math.Clamp(qh0 * aFrac, 0.0, qh);
        }

        // --- DHW first ---
        double qwDhw = qw;

        double effDhw = VpEffDhw(hp, model, climate, m);

        // MaxPart is in [0,1], so this is the part of hot-water demand the storage lets the heat
        // pump cover.
        double part = MaxPart(model) * qwDhw;

        // Converts kWh per month to a share of capacity. Example: part 100 kWh, effDhw 2000 W, n
        // 720 h gives 100000 / 1440000 ≈ 0.069.
        double fracDhw  = effDhw > Delta ? 1000 * part / (effDhw * n) : 0;
        // Combination units may spend at most half their capacity on hot water; the rest is left
        // for room heating at fracHtBase.
        double vpCapDhw = hp.VpType == VpType.VpComb && fracDhw > 0.5
                          ? 0.5
                          : Math.Clamp(fracDhw, 0, 1);

        double phvDhw = hp.VpType != VpType.VpRoom
                          ? 0.001 * effDhw * vpCapDhw * n
                          : 0.0;

        // This is zero when there is no hot-water demand, which avoids dividing by zero.
        double partDhw = qwDhw > Delta ? phvDhw / qwDhw : 0;

        double cop = CopDhw(hp, model, climate, m);
        // qw is lowered in place, so the caller sees only the hot-water demand still to be met by
        // other suppliers.
        qw -= phvDhw;

        // --- Room heating (operates on remaining QH) ---
        double effHt = VpEffHt(hp, model, climate, m);

        double fracHtBase = hp.VpType == VpType.VpComb ? 1.0 - vpCapDhw : 1.0;

        // Requested heating power in W: the monthly target in kWh is times 1000 and spread over
        // the hours and the capacity share left after hot water.
        double fracHt = fracHtBase > Delta ? 1000 * qvpMax / (n * fracHtBase) : 0;

        if (hp.RoomHeating?.TypeWarm == TypeWarm.VpI)
        {
            // An air-flow-limited unit cannot request more than its air-flow capacity.
            double phvMaxHtI = hp.RoomHeating.AirFlowEff(m, climate, b);
            if (phvMaxHtI < fracHt) fracHt = phvMaxHtI;
        }

        double partHt = effHt > Delta ? fracHt / effHt : 0;

        double ehd = 1.0;
        if (hp.RoomHeating != null && partHt <= 1.0)
        {
            // Part-load factor that rises linearly from RelCop50 at 50% load to 1 at full load,
            // and stays at RelCop50 below that. Example: RelCop50 0.8 and partHt 0.75 give 1 − 0.4
            // × 0.25 = 0.9.
            ehd = partHt > 0.5
                ? 1.0 - (1.0 - hp.RoomHeating.RelCop50) / 0.5 * (1.0 - partHt)
                : hp.RoomHeating.RelCop50;
        }
        // The floor keeps the electricity division at partOut finite.
        if (ehd < 0.01) ehd = 0.01;

        double outFac      = hp.AdjustOutFac();
        double phvMaxHtRaw = outFac * effHt * fracHtBase;
        if (hp.RoomHeating?.TypeWarm == TypeWarm.VpI)
        {
            double phvMaxHtI = hp.RoomHeating.AirFlowEff(m, climate, b);
            if (phvMaxHtI < phvMaxHtRaw) phvMaxHtRaw = phvMaxHtI;
        }

        double rawQh = phvMaxHtRaw * n / 1000.0;
        double aCor  = outFac;
        // Below outFac the correction rises toward 1. Example: outFac 0.9 sets the threshold at
        // 0.7, and partHt 0.8 gives 1 − 0.1/3 ≈ 0.967.
        if (partHt < outFac)
        {
            aCor = partHt > 3 * outFac - 2
                ? 1.0 - (partHt + 2 - 3 * outFac) / 3.0
                : 1.0;
        }
        double phvHt;
        // Delivered heat is the smaller of the corrected target and the monthly capacity;
        // hot-water-only units deliver none.
        if (hp.VpType == VpType.VpDhw)
            phvHt = 0.0;
        else if (aCor * qvpMax < rawQh)
            phvHt = aCor * qvpMax;
        else
            phvHt = rawQh;

        double copHt = CopHt(hp, model, climate, m, boilerFwdTemp);
        double partOut = ehd * copHt > Delta
            ? phvHt / (ehd * copHt)         // kWh/month at the component
            : 0.0;

        // Share of the target met, weighted by aFrac when added to FVpHt.
        double fracOut = phvHt > 0 && qvpMax > 0 ? phvHt / qvpMax : 0.0;

        qh -= phvHt;

        results.QVpHt[m] += phvHt;
        results.QVpHw[m] += phvDhw;

        results.FVpHt[m] += fracOut * aFrac;
        results.FVpHw[m] += partDhw;

        // Standby is counted only for the uses the unit type serves.
        double qvpRoom = hp.VpType != VpType.VpDhw && hp.RoomHeating != null
                         ? hp.RoomHeating.AutoStb * n / 1e6
                         : 0.0;
        double qvpStb = hp.VpType != VpType.VpRoom && hp.Dhw != null
                        ? hp.Dhw.AutoStb * n / 1e6
                        : 0.0;
        results.QVpRoom[m] += partOut;
        results.QVpStb[m] += qvpRoom;
        results.QVpDhw[m] += cop > Delta ? phvDhw / cop : 0.0;
        results.QVpHwStb[m] += qvpStb;
    }

    /// <summary>
    /// Room-heating COP: NyEx × (T_warm + 273.15) / (T_warm − T_cold), where
    /// T_warm depends on the warm-side type and T_cold on the cold-side type.
    /// </summary>
    public static double CopHt(HeatPumpSystem hp, Be05Model model,
                                ClimateData climate, int m,
                                double? boilerFwdTemp = null)
    {
        if (hp.RoomHeating == null) return 0.0;

        var vp = hp.RoomHeating;
        var b  = model.Building;

        double copA = vp.NyEx(m, false, climate, model, hp);
        double tWw = vp.TypeWarm switch
        {
            TypeWarm.VpR => vp.TRCondCor(m, b),
            TypeWarm.VpI => vp.TICondCor(m, climate, b),
            TypeWarm.VpV => vp.TFHtTubCor(m, climate, model, boilerFwdTemp),
            _            => vp.TRCondCor(m, b),
        };
        var coldType = vp.HasTypeColdCor(hp);
        double tu = coldType switch
        {
            TypeCold.VpJ or TypeCold.VpX => vp.TGTubCor(m, climate, hp),
            TypeCold.VpA                     => vp.TCRetCor(m, climate, b),
            _                                  => vp.TuCor(m, climate),
        };
        double dt = tWw - tu;
        // Temperatures are in °C, so 273.15 turns the warm side to kelvin. Example: 35 and 5 give
        // 308.15 / 30 ≈ 10.27, which is then scaled by NyEx.
        double cop = Math.Abs(dt) > Delta ? (tWw + 273.15) / dt : 0.0;
        return copA * cop;
    }

    /// <summary>
    /// DHW COP: NyEx × (T_dhw + 273.15) / (T_dhw − T_cold).
    /// </summary>
    public static double CopDhw(HeatPumpSystem hp, Be05Model model,
                                 ClimateData climate, int m)
    {
        if (hp.Dhw == null) return 0.0;

        var vp = hp.Dhw;
        double copA = vp.NyEx(m, true, climate, model, hp);
        double tWw  = vp.TDhwCor(model);
        var t17Type = vp.HasTypeColdCor(hp);
        double tu = t17Type switch
        {
            TypeCold.VpJ or TypeCold.VpX => vp.TGTubCor(m, climate, hp),
            TypeCold.VpA                     => vp.TCRetCor(m, climate, model.Building),
            _                                => vp.TuCor(m, climate),
        };
        double dt = tWw - tu;
        double cop = Math.Abs(dt) > Delta ? (tWw + 273.15) / dt : 0.0;
        return copA * cop;
    }

    /// <summary>
    /// DHW-mode efficiency: NomEff × (Cop / CopCor).
    /// </summary>
    private static double VpEffDhw(HeatPumpSystem hp, Be05Model model, ClimateData climate, int m)
    {
        if (hp.Dhw == null) return 0.0;
        var vp = hp.Dhw;
        double ehd = vp.CopCor();
        // A CopCor near zero yields zero efficiency instead of a huge quotient.
        if (Math.Abs(ehd) < Delta) return 0.0;
        double cop = CopDhw(hp, model, climate, m);
        return vp.NomEff * (cop / ehd);
    }

    /// <summary>
    /// Room heating-mode efficiency: NomEff × (Cop / CopCor).
    /// </summary>
    private static double VpEffHt(HeatPumpSystem hp, Be05Model model, ClimateData climate, int m)
    {
        if (hp.RoomHeating == null) return 0.0;
        var vp = hp.RoomHeating;
        double ehd = vp.CopCor();
        if (Math.Abs(ehd) < Delta) return 0.0;
        double cop = CopHt(hp, model, climate, m, null);
        return vp.NomEff * (cop / ehd);
    }

    /// <summary>
    /// MaxPart = clamp(sqrt(V_tanks / part), 0, 1) with
    /// part = 6750 / (T_dhw − 10) × sqrt(qw / 37.5), or 100000 when T_dhw ≤ 10.
    /// </summary>
    private static double MaxPart(Be05Model model)
    {
        if (model.DhwSystem == null) return 0.0;

        // The area is counted as heated area plus half the basement, the same as Aeg in the energy
        // frame.
        double heated   = model.Building.HeatedArea + 0.5 * model.Building.HeatedBasement;
        double qw       = heated * model.DhwSystem.Consumption / 1000.0;
        double tDhw     = model.DhwSystem.Temperature;

        double omegaNutz = 0.0;
        foreach (var tank in model.DhwSystem.Tanks)
            omegaNutz += tank.Count * tank.Volume;

        double dtStorage = tDhw - 10.0;
        // Example: tDhw 55 and qw 37.5 give part = 6750 / 45 = 150; with two 200-litre tanks,
        // sqrt(400/150) ≈ 1.63, which clamps to 1.
        double part = dtStorage > Delta
            ? 6750.0 / dtStorage * Math.Sqrt(qw / 37.5)
            : 100_000.0;

        return part > Delta
            ? Math.Clamp(Math.Sqrt(omegaNutz / part), 0.0, 1.0)
            : 0.0;
    }
}
