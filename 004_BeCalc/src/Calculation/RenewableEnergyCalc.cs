/*
 * Distributes the year's own production from PV and wind hour by hour between building loads,
 * other loads, a battery and the grid. Monthly energy figures in results are multiplied by 1000
 * and split into hourly profiles using drivers counted in a first pass over the climate data:
 * degree hours, use hours, daylight need and dark hours. A second pass walks the same hours in the
 * same order, shapes PV by hourly irradiance and wind by hourly wind speed, and dispatches the
 * energy. Output is added with += to the result arrays, so they must start at zero, and a repeated
 * call accumulates twice.
 */
using System;
using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class RenewableEnergyCalc
{
    const double Delta = 1e-6;

    // Hourly distribution of own production (PV and wind) to building loads,
    // other loads, battery and grid.
    public static void Compute(Be05Model model, ClimateData climate, Results.MonthlyResults results)
    {
        // ===== Pre-compute loads (monthly) =====
        var loadHeating = new double[12];
        var loadCooling = new double[12];
        var loadLightBld = new double[12];
        var loadLightWork = new double[12];
        var loadLightStb = new double[12];
        var loadVent = new double[12];
        var loadBld = new double[12];
        var loadOther = new double[12];
        var loadPump = new double[12];
        var loadAppOther = new double[12];
        var loadAppNight = new double[12];
        var loadAlways = new double[12];
        var loadOutdoorLight = new double[12];

        // Building lighting, task lighting, standby, work-add, night and outdoor lighting loads
        // are included only for Other and Warehouse buildings.
        bool isOther = model.Building.BuildingType is BuildingType.Other or BuildingType.Warehouse;

        for (int m = 0; m < 12; m++)
        {
            loadHeating[m] = results.QVpRoom[m] * 1000 + results.QHdEl[m] * 1000 + results.QBlBurn[m] * 1000 + results.QElPump[m] * 1000;
            // Cooling combines QCool with ClOt divided by 5.
            loadCooling[m] = results.QCool[m] * 1000 + results.ClOt[m] * 1000 / 5;

            loadLightBld[m] = 0;
            loadLightWork[m] = 0;
            loadLightStb[m] = 0;
            if (isOther)
            {
                loadLightBld[m] = results.QElLight[m] * 1000;
                loadLightWork[m] = results.QElLightWork[m] * 1000;
                loadLightStb[m] = results.QElLightStb[m] * 1000;
            }

            loadVent[m] = (results.ElVf[m] + results.QElVent[m]) * 1000;

            loadBld[m] = loadLightBld[m] + loadLightWork[m] + loadVent[m];
            loadOther[m] = (results.QHwDkCnt[m] + results.QHwDkTub[m] + results.QHwDkEl[m] //sum all other el
                + results.QElDhwPump[m] + results.QVpStb[m] + results.QVpDhw[m]
                + results.QVpHwStb[m] + results.QBlAuto[m] + results.QScAuto[m]) * 1000;
            loadPump[m] = results.QScPump[m] * 1000;

            loadAppOther[m] = (results.QElApp[m] + results.QElAppSpec[m]) * 1000;
            loadAppNight[m] = results.QElAppNight[m] * 1000;
            loadAlways[m] = (results.QElAppAlways[m] + results.QElLightSup[m]) * 1000;

            loadOutdoorLight[m] = 0;
            if (isOther)
            {
                loadAppOther[m] += results.QElLightWorkAdd[m] * 1000;
                loadAppNight[m] += results.QElLightNight[m] * 1000;
                loadOutdoorLight[m] = results.QElLightOutdoor[m] * 1000;
            }
        }

        // ===== Daylight-controlled lighting =====
        double SumTl4x = 0;
        // The huge default makes the light level about 1 in every use hour, so the lighting need
        // then follows use hours alone.
        double dayExternalLux = 1000000000;

        if (isOther)
        {
            if (model.Lighting != null)
            {
                double sumDaylightF0 = 0, sumLuxMin = 0, n0 = 0;
                foreach (var ll in model.Lighting.Loads)
                {
                    SumTl4x += ll.IlluminanceMax * ll.Area * ll.OccupancyFactor;
                    if (ll.ControlType == ".K." && ll.DaylightFactor > Delta)
                    {
                        sumDaylightF0 += ll.Area * ll.DaylightFactor;
                        sumLuxMin += ll.Area * ll.IlluminanceSetpoint;
                        n0 += ll.Area;
                    }
                }
                if (n0 > Delta && sumDaylightF0 > Delta)
                    dayExternalLux = sumLuxMin / n0 * 100.0 / (sumDaylightF0 / n0);
            }
        }

        // ===== Hourly climate sums =====
        var heatingDegreeHours = new double[12];       // heating degree hours below 18 °C
        var coolingDegreeHours = new double[12];       // cooling degree hours above 18 °C
        var useHours = new double[12];     // hours in use
        var idleHours = new double[12]; // hours out of use
        var windSpeedSum = new double[12];  // sum of hourly wind speed
        var lightingNeed = new double[12];       // lighting need in use hours
        var sumDark = new double[12];      // hours without global irradiance

        double usedHrsWeekly = model.Building.UsageHoursPerWeek;
        double usedHrsDays = model.Building.UsedHours;
        // Example: 45 hours per week and 10 used hours per day give wk 4 and 5 leftover hours.
        // These leftover hours fall on the day whose DayOfWeek value is 5, in the hours after
        // StartHour.
        int wk = (int)(usedHrsDays > Delta ? usedHrsWeekly / usedHrsDays : 0);
        double leftoverUseHours = usedHrsWeekly - wk * usedHrsDays;
        int wxw = wk + 1;
        int startHour = model.Building.StartHour;
        // A single running index into the year-long hourly climate arrays.
        int hr1 = 0;

        for (int m = 0; m < 12; m++)
        {
            int nd = climate.DaysIn(m);
            for (int day = 0; day < nd; day++)
            {
                int dw = climate.DayOfWeek(m, day);
                for (int hr = 0; hr < 24; hr++)
                {
                    int hrHour = hr + 1;
                    double iTemp = climate.HourlyTemp[hr1];
                    double iGlob = climate.HourlyGlobalIrr[hr1] / 1000.0;
                    double iWs = climate.HourlyWindSpeed[hr1];

                    // Degree hours use an 18 °C base and later split the heating and cooling loads
                    // by hour.
                    if (iTemp < 18.0) heatingDegreeHours[m] += 18.0 - iTemp;
                    if (iTemp > 18.0) coolingDegreeHours[m] += iTemp - 18.0;

                    // In use: full use days, plus the remaining hours on the following day
                    bool inDay = dw <= wk && model.Building.InUse(hrHour)
                              || leftoverUseHours > 0 && dw == wxw && hrHour > startHour && hrHour <= startHour + leftoverUseHours;
                    if (inDay)
                    {
                        useHours[m]++;
                        double iDiffuse = climate.HourlyDiffuseIllum[hr1];
                        // Example: 5000 lux diffuse against a 10000 lux threshold gives level 0.5,
                        // and the hour adds SumTl4x * 0.5 / 1000 to the lighting need.
                        double lightLevel = iDiffuse < dayExternalLux ? 1.0 - iDiffuse / dayExternalLux : 0;
                        if (lightLevel < 0) lightLevel = 0;
                        lightingNeed[m] += SumTl4x * lightLevel / 1000;
                    }
                    else
                    {
                        idleHours[m]++;
                    }

                    windSpeedSum[m] += iWs;

                    // Irradiance is in kW/m² here, so this counts hours below 0.1 W/m² as dark.
                    if (iGlob < 0.0001) sumDark[m]++;

                    hr1++;
                }
            }
        }

        // ===== Battery storage =====
        double battery = 0;
        // Without a battery the capacity is 0, so the clamp keeps the stored energy at zero and
        // every excess goes to the grid.
        double capacity = model.Battery?.Capacity ?? 0;

        // The index restarts so this pass reads the same hours as the counting pass.
        int hr2 = 0; // re-init hourly counter
        for (int m = 0; m < 12; m++)
        {
            double sgm = climate.GetSgm(m);
            double directPerKWH = sgm > Delta ? results.QPv[m] * 1000 / sgm : 0;
            // Hourly wind output is proportional to wind speed. Because windSpeedSum covers
            // exactly this month's hours, the hourly shares add up to QWind * 1000.
            double windPerWs = windSpeedSum[m] > Delta ? results.QWind[m] * 1000 / windSpeedSum[m] : 0;

            // Heating/cooling per degree hour
            double heatPerDeg = heatingDegreeHours[m] > Delta ? loadHeating[m] / heatingDegreeHours[m] : 0;
            double coolPerDeg = coolingDegreeHours[m] > Delta ? loadCooling[m] / coolingDegreeHours[m] : 0;
            double pumpPerSgm = sgm > Delta ? loadPump[m] / sgm : 0;

            double hrsInMonth = climate.DaysIn(m) * 24.0;
            double otherPerH = loadOther[m] / hrsInMonth;

            // Per use hour / per hour out of use
            double bldPerRad = lightingNeed[m] > Delta ? loadLightBld[m] / lightingNeed[m] : 0;
            double workPerUse = useHours[m] > Delta ? loadLightWork[m] / useHours[m] : 0;
            double ventPerUse = useHours[m] > Delta ? loadVent[m] / useHours[m] : 0;
            double stbPerIdle = idleHours[m] > Delta ? loadLightStb[m] / idleHours[m] : 0;
            double appOtherPerUse = useHours[m] > Delta ? loadAppOther[m] / useHours[m] : 0;
            double appNightPerIdle = idleHours[m] > Delta ? loadAppNight[m] / idleHours[m] : 0;
            double alwaysPerH = loadAlways[m] / hrsInMonth;
            double outLightPerDark = sumDark[m] > Delta ? loadOutdoorLight[m] / sumDark[m] : 0;

            for (int day = 0; day < climate.DaysIn(m); day++)
            {
                int dw = climate.DayOfWeek(m, day);
                for (int hr = 0; hr < 24; hr++)
                {
                    int hrHour = hr + 1;
                    double iGlob = climate.HourlyGlobalIrr[hr2] / 1000.0;
                    double iTemp = climate.HourlyTemp[hr2];
                    double iWs = climate.HourlyWindSpeed[hr2];
                    hr2++;

                    // Total own production
                    double pvTot = directPerKWH * iGlob + windPerWs * iWs;

                    // This must match the first pass exactly, or the per-hour shares no longer add
                    // up to the monthly totals.
                    bool inDay = dw <= wk && model.Building.InUse(hrHour)
                              || leftoverUseHours > 0 && dw == wxw && hrHour > startHour && hrHour <= startHour + leftoverUseHours;
                    double lightLoadSum;
                    if (inDay)
                    {
                        // The index was already advanced, so the current hour is hr2 - 1.
                        double iDiffuse = climate.HourlyDiffuseIllum[hr2 - 1];
                        double lightLevel = iDiffuse < dayExternalLux ? 1.0 - iDiffuse / dayExternalLux : 0;
                        if (lightLevel < 0) lightLevel = 0;
                        double lightNeed = SumTl4x * lightLevel / 1000;
                        lightLoadSum = bldPerRad * lightNeed + workPerUse + ventPerUse;
                    }
                    else
                    {
                        lightLoadSum = stbPerIdle;
                    }

                    // Building load: heating, cooling, lighting/ventilation, pumps, other
                    double loadInt = heatPerDeg * Math.Max(0, 18.0 - iTemp)
                        + coolPerDeg * Math.Max(0, iTemp - 18.0)
                        + lightLoadSum
                        + pumpPerSgm * iGlob
                        + otherPerH;

                    // Other load: appliances, always-on and outdoor lighting in dark hours
                    double loadExternal = (inDay ? appOtherPerUse : appNightPerIdle) + alwaysPerH
                        + (iGlob < 0.0001 ? outLightPerDark : 0);

                    // Production serves the building load first, then the battery covers what
                    // remains. Surplus goes to other loads, the battery covers their remainder,
                    // leftover surplus charges the battery, and anything above capacity goes to
                    // the grid. Example: pvTot 10, loadInt 3, loadExternal 2, battery 1.5 and
                    // capacity 2 give directBld 3 and directOther 2. The excess of 5 raises the
                    // level to 6.5, so the battery is set to 2 and 4.5 goes to the grid.
                    double directBld = Math.Min(pvTot, loadInt);
                    double remainInternal = loadInt - directBld;
                    double surplus = pvTot - directBld;
                    double battM1 = battery;
                    double battToInt = Math.Min(battM1, remainInternal);
                    double directOther = Math.Min(surplus, loadExternal);
                    double excessRemain = surplus - directOther;
                    double battRemain = battM1 - battToInt;
                    double battToOther = Math.Max(0, Math.Min(battRemain, loadExternal - directOther));
                    double battLevel = battM1 + excessRemain - (battToInt + battToOther);
                    // The battery starts empty, charges only from production surplus and carries
                    // its level across hours and months.
                    double newBattery = Math.Clamp(battLevel, 0, capacity);
                    double toGrid = Math.Max(0, battLevel - capacity);
                    battery = newBattery;

                    // Hourly flows are summed into monthly totals.
                    results.QVeDirectBld[m] += directBld;
                    results.QBatToBld[m] += battToInt;
                    results.QVeDirectOther[m] += directOther;
                    results.QBatToOther[m] += battToOther;
                    results.QVeToGrid[m] += toGrid;
                }
            }
        }
    }
}
