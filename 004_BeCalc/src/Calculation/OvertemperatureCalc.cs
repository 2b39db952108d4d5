/*
 * Simulates the heated room's indoor temperature hour by hour for a whole year to assess summer
 * comfort. Each month's solar gain from SolarGainsCalc is turned into a factor per W/m² of
 * irradiance, and the hourly climate irradiance then scales it. The air temperature, mass
 * temperature and previous operative temperature carry over from hour to hour and across month
 * boundaries. The hourly climate arrays are read with one running index, so they must hold every
 * hour of the year in month order. Monthly max/mean/min temperatures, hours above 25–28 °C and
 * annual hour counts are written into the results.
 */
using System;
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class OvertemperatureCalc
{
    private const double Delta = 1e-6;
    private const double HtSurf = 15;
    private const double LoadInt = 5;
    private const double TopFrac = 0.5;
    private const double VentSetpSummer = 24;
    private const double VentProp = 2;
    private const double CoolingSetp = 25.0;

    public static void Compute(Be05Model model, ClimateData climate, Results.MonthlyResults results)
    {
        var hr = model.HeatedRoom;
        // When there is no heated room or its area is zero, the method returns before touching
        // results, and SummerComfortComputed is left as it was.
        if (hr == null) return;

        double roomArea = hr.Area;
        if (roomArea <= Delta) return;

        double heatedArea = model.Building.HeatedArea + TopFrac * model.Building.HeatedBasement;
        // Clamped so that the per-area conductances below never divide by zero.
        if (heatedArea < Delta) heatedArea = Delta;

        double htIndi = HeatLossCalc.HtTransparent(model.Windows) / heatedArea;
        double htOpaq = (HeatLossCalc.HtOpaque(model.OpaqueConstructions) + HeatLossCalc.HtColdBridge(model.ColdBridges)) / heatedArea;
        // A room without its own heat capacity falls back to the building value. This value
        // divides the mass update, so it must be positive.
        double heatCapacity = hr.HeatCapacity > 0 ? hr.HeatCapacity : model.Building.HeatCapacity;
        double setp = model.Building.HeatingSetpoint;
        double ventBasic = hr.VentBasic;
        double ventDay = hr.VentDay;
        double ventNight = hr.VentNight;

        // Per-month solar gain factor: room gain per m² and per W/m² of global irradiance.
        var sgm = new double[12];
        for (int m = 0; m < 12; m++)
        {
            double gw = climate.GetSgm(m);
            // Solar gain converted to W for the temperature calculation
            double qsTotal = SolarGainsCalc.QsOvertemp(model, climate, m) * 1000;
            // Example: a monthly gain of 2 becomes 2000, and with a 20 m² room and a GetSgm of 100
            // the factor is 2000 / 20 / 100 = 1. Each W/m² of hourly irradiance then adds 1 W/m²
            // of gain.
            sgm[m] = gw > Delta ? qsTotal / roomArea / gw : 0;
        }

        // Temperature simulation with hourly time steps: room air node coupled to a mass node.
        double t = setp, tmas = setp, tavg = setp;
        int hcg = 0, hcg26 = 0, hcg27 = 0, hcg28 = 0;
        var overtempWh = new double[12];
        int globalHour = 0;

        for (int m = 0; m < 12; m++)
        {
            int nd = climate.DaysIn(m);
            double mTempH = 0, mTempHMin = 1e9, mSolarMax = 0;
            double mTempSum = 0;
            int mH25 = 0, mH26 = 0, mH27 = 0, mH28 = 0, mHours = 0;

            for (int day = 0; day < nd; day++)
            {
                for (int hr2 = 0; hr2 < 24; hr2++)
                {
                    // All 24 hours of each day are simulated and counted.
                    double iglob = climate.HourlyGlobalIrr[globalHour]; // W/m²
                    double iTemp = climate.HourlyTemp[globalHour];
                    globalHour++;

                    // Solar gain through windows
                    double iQsTR_charge = sgm[m] * iglob;

                    if (iQsTR_charge > mSolarMax)
                        mSolarMax = iQsTR_charge;

                    // Ventilation: above the summer setpoint, interpolate vent_basic → vent_day/night
                    double vent = ventBasic;
                    // The switch uses the previous hour's operative temperature, so ventilation
                    // reacts one step late.
                    if (tavg > VentSetpSummer)
                    {
                        // Night before hour 9, day from hour 9
                        bool isDay = hr2 >= 9;
                        double ventTarget = isDay ? ventDay : ventNight;
                        // Example: tavg 25 gives frac (25 - 24) / 2 = 0.5, so vent lies halfway
                        // between the basic and the day or night rate. From 26 upward the full
                        // target is used.
                        double frac = Math.Min(1.0, (tavg - VentSetpSummer) / VentProp);
                        vent = ventBasic + (ventTarget - ventBasic) * frac;
                    }

                    double heatRate = vent * 1.2;
                    double iaRate = htIndi + htOpaq;

                    // comf = (t - ta)*(ia + 1.2*V)
                    // ampl = (solar + 5 - comf)/(ia+15+1.2*V)
                    // t = max(tmas+ampl, setpoint)
                    // tmas += (t - tmas)*15/h1
                    // operative temperature = (t + tmas)*0.5
                    double comf = (t - iTemp) * (iaRate + heatRate);
                    // Net gain (solar plus the fixed internal load minus losses at the current air
                    // temperature) divided by the total coupling gives the air temperature's
                    // offset from the mass.
                    double ampl = (iQsTR_charge + LoadInt - comf) / (iaRate + HtSurf + heatRate);
                    // The floor at the setpoint means the room never cools below it, acting as
                    // heating.
                    t = Math.Max(tmas + ampl, setp);
                    // The mass moves toward the air temperature by the fraction HtSurf /
                    // heatCapacity of the gap each hour.
                    tmas += (t - tmas) * HtSurf / heatCapacity;
                    double operativeTemp = 0.5 * t + 0.5 * tmas;
                    tavg = operativeTemp;

                    // Max/min hourly temp tracking
                    if (operativeTemp > mTempH) mTempH = operativeTemp;
                    if (operativeTemp < mTempHMin) mTempHMin = operativeTemp;
                    mTempSum += operativeTemp;
                    mHours++;

                    // Hour counting
                    if (operativeTemp > CoolingSetp) { hcg++; mH25++; }
                    if (operativeTemp > 26) { hcg26++; mH26++; }
                    if (operativeTemp > 27) { hcg27++; mH27++; }
                    if (operativeTemp > 28) { hcg28++; mH28++; }
                    if (operativeTemp > CoolingSetp)
                        overtempWh[m] += (operativeTemp - CoolingSetp) * (iaRate + heatRate) * roomArea;
                }
            }

            // Mean solar gain per m² of room
            results.SummerSolarGain[m] = SolarGainsCalc.QsOvertemp(model, climate, m) * 1000 / roomArea;
            results.SummerSolarMax[m] = mSolarMax;
            results.SummerTopMax[m] = mTempH;
            results.SummerTopMean[m] = mHours > 0 ? mTempSum / mHours : setp;
            // The setpoint is reported when no hour updated the minimum.
            results.SummerTopMin[m] = mTempHMin < 1e8 ? mTempHMin : setp;
            results.SummerH25[m] = mH25;
            results.SummerH26[m] = mH26;
            results.SummerH27[m] = mH27;
            results.SummerH28[m] = mH28;
        }

        results.SummerComfortComputed = true;
        results.TempAbove25 = hcg;
        results.TempAbove26 = hcg26;
        results.TempAbove27 = hcg27;
        results.TempAbove28 = hcg28;
        results.TempAbove29 = 0;
    }
}
