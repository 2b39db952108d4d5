/*
 * Computes monthly electricity for lighting from the model's light loads. General lighting depends
 * on daylight, using either a daylight fraction (constant control ".K.") or a count of hours
 * darker than a required outdoor illuminance. Task, other and night lighting, standby power and
 * additional loads are flat W/m² figures weighted by HeatLossCalc.Beta in use hours or by 1 - beta
 * outside them. Each method returns 0 when the model has no lighting section.
 */
using System.Linq;
using BeCalc.Climate;
using BeCalc.Model;

namespace BeCalc.Calculation;

public static class LightingCalc
{
    private const double Delta = 1e-6;

    // ===== gv.QGenLightEl =====
    // Sum of QGenLight over all loads during use hours

    public static double QGenLightEl(Be05Model model, ClimateData climate, int month)
    {
        // QGenLight returns power for one load, so the sum is a power. It becomes energy only
        // after being multiplied by the month's hours times beta.
        if (model.Lighting == null) return 0;
        double sum = 0;
        foreach (var ll in model.Lighting.Loads)
            sum += QGenLight(ll, model.Building, climate, month);
        return climate.HoursIn(month) * Beta(model.Building) * sum / 1000.0;
    }

    // maintained = area * IlluminanceMin
    // supplementary = area * (IlluminanceMax - IlluminanceMin) * OccupancyFactor
    // Constant control (.K.): Qpkl = maintained + supplementary * (1 - dayFrac)
    // else: Qpkl = maintained + supplementary * lightFrac
    public static double QGenLight(LightLoad ll, Building building, ClimateData climate, int month)
    {
        double maintained = ll.Area * ll.IlluminanceMin;
        // Example: 100 m², IlluminanceMin 5, IlluminanceMax 10 and OccupancyFactor 0.8 give
        // maintained 500 and supplementary 400. A ".K." load with dayFrac 0.3 then returns 500 +
        // 400 * 0.7 = 780.
        double supplementary = ll.IlluminanceMax > ll.IlluminanceMin
            ? ll.Area * (ll.IlluminanceMax - ll.IlluminanceMin) * ll.OccupancyFactor : 0;

        double dayFrac;

        if (ll.ControlType == ".K.")
        {
            // Constant control: supplementary light reduced by the daylight fraction
            dayFrac = DaylightFrac(climate, month, ll, building);
            return maintained + supplementary * (1 - dayFrac);
        }
        else
        {
            double lightFrac = LightFrac(climate, month, ll, building);
            return maintained + supplementary * lightFrac;
        }
    }

    /// <summary>
    /// Outdoor lighting is not part of this sum. The final division by 1000 is applied on top of
    /// the per-method /1000.
    /// </summary>
    public static double QLight(Be05Model model, ClimateData climate, int month) =>
        (QGenLightEl(model, climate, month) + QGenLightStbEl(model, climate, month)
            + QLightWorkEl(model, climate, month) + QLightWorkAddEl(model, climate, month)
            + QLightNightEl(model, climate, month)
            + QLightSupEl(model, climate, month)) / 1000;

    public static double QGenLightStbEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        double sm = model.Lighting.Loads.Sum(ll => ll.Area * ll.StandbyPower);
        return climate.HoursIn(month) * (1 - Beta(model.Building)) * sm / 1000.0;
    }

    public static double QLightWorkEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        double sm = model.Lighting.Loads.Sum(ll => ll.Area * ll.TaskLighting);
        return climate.HoursIn(month) * Beta(model.Building) * sm / 1000.0;
    }

    public static double QLightWorkAddEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        double sm = model.Lighting.Loads.Sum(ll => ll.Area * ll.OtherLighting);
        return climate.HoursIn(month) * Beta(model.Building) * sm / 1000.0;
    }

    public static double QLightNightEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        double sm = model.Lighting.Loads.Sum(ll => ll.Area * ll.NightLighting);
        return climate.HoursIn(month) * (1 - Beta(model.Building)) * sm / 1000.0;
    }

    public static double QLightOutdoorEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        // Outdoor lighting runs for the night hours of every day of the month and is independent
        // of building use hours.
        return climate.DaysIn(month) * climate.NightHoursAt(month) * model.Lighting.OutdoorLighting / 1000.0;
    }

    // QLightSupEl: additional loads
    // = generated light*beta + area*task*beta + area*other*beta + area*night*(1-beta) + area*standby*(1-beta)
    public static double QLightSupEl(Be05Model model, ClimateData climate, int month)
    {
        if (model.Lighting == null) return 0;
        double beta = Beta(model.Building);
        double beta1 = 1 - beta;
        double sum = 0;

        foreach (var ll in model.Lighting.AdditionalLoads)
        {
            // AdditionalLoads are computed here only; QGenLightEl sums Loads, so a load in both
            // lists would be counted twice.
            double genLight = QGenLight(ll, model.Building, climate, month) * beta;

            // Energy from task, other and night lighting
            double energyUse = ll.Area * (ll.TaskLighting * beta + ll.OtherLighting * beta + ll.NightLighting * beta1);
            // Standby energy outside use hours
            double energyStbEl = ll.Area * ll.StandbyPower * beta1;

            sum += genLight + energyUse + energyStbEl;
        }
        return climate.HoursIn(month) * sum / 1000.0;
    }

    // beta from heat loss calculation
    public static double Beta(Building building) => HeatLossCalc.Beta(building);

    public static double RequiredOutdoorLux(LightLoad ll)
    {
        // The 99999 sentinel makes almost every in-use hour count as too dark in LightFrac. As a
        // result, uncontrolled loads and loads without a daylight factor get a light fraction near
        // 1.
        if (ll.DaylightFactor < Delta || ll.ControlType == ".U.") return 99999;
        double setp = ll.IlluminanceSetpoint;
        // Example: setpoint 200 with ".A." becomes 300, and with DaylightFactor 2 the required
        // outdoor illuminance is 100 * 300 / 2 = 15000 lux.
        if (ll.ControlType == ".M.") setp += 200;
        else if (ll.ControlType == ".A.") setp += 100;
        else if (ll.ControlType == ".K.") setp += 50;
        return 100.0 * setp / ll.DaylightFactor;
    }

    // totalLux += (meanLux >= TL4) ? 1.0 : meanLux/TL4;
    // TL4 = (illum_setp + 50) * 100 / DF (constant control)
    public static double DaylightFrac(ClimateData climate, int month, LightLoad ll, Building building)
    {
        if (ll.DaylightFactor < Delta) return 0;
        // Example: setpoint 200 and DaylightFactor 2 give tl4 = 250 * 100 / 2 = 12500. An hour at
        // 6250 lux then adds 0.5, and any hour at 12500 lux or more adds 1.
        double tl4 = (ll.IlluminanceSetpoint + 50) * 100.0 / ll.DaylightFactor;
        double totalLux = 0;
        for (int h = 1; h <= 24; h++)
        {
            if (!building.InUse(h)) continue;
            double lux = climate.MeanLux(month, h);
            if (lux > 0)
                totalLux += lux >= tl4 ? 1.0 : lux / tl4;
        }
        double hrs = building.UsedHours;
        // The daylight total covers only hours where InUse is true. It is divided by UsedHours, so
        // the two must agree for the fraction to stay within 0..1.
        return hrs > Delta ? totalLux / hrs : 0;
    }

    public static double LightFrac(ClimateData climate, int month, LightLoad ll, Building building)
    {
        double lxOut = RequiredOutdoorLux(ll);
        int lightHours = 0;
        for (int h = 1; h <= 24; h++)
        {
            // Hours outside use get -99, so they always count as dark hours. This leaves 24 -
            // lightHours equal to the in-use hours at or above the threshold (the comparison is
            // strict).
            double lux = building.InUse(h) ? climate.MeanLux(month, h) : -99;
            if (lux < lxOut) lightHours++;
        }
        double uh = building.UsedHours;
        if (uh <= Delta) return 0;
        // Example: with 10 used hours, 4 of them bright enough, lightHours is 20, so the fraction
        // is 1 - 4/10 = 0.6.
        return 1.0 - (24 - lightHours) / uh;
    }
}
