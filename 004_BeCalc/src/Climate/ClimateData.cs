/*
 * Holds one climate dataset: monthly outdoor temperature, ground temperature, wind and night-hour
 * arrays are loaded eagerly from a ClimateFiles source, while hourly streams, the lux and solar
 * tables and the shading tables load lazily on first use. From builds an instance and then
 * replaces the monthly outdoor temperature and wind speed with averages of the hourly streams,
 * which forces those streams to load. Reference shares one such instance. Months are indexed 0–11,
 * and hourly arrays run from January onward, with HourOffset and Hours giving each month's slice.
 * Orientation and slope lookups into the sun and form-factor tables go through a bilinear blend in
 * Interp.
 */
using BeCalc.Enums;
using DataHub;

namespace BeCalc.Climate;

/// <summary>
/// Converter for source climate payloads: B seasonal / 45-min tables, hourly sun/illum/Temp/Wind and
/// National shading arrays. Loaded on demand by <see cref="ClimateFiles"/>.
/// </summary>
public sealed class ClimateData
{
    /// <summary>
    /// Built through From, so the shared reference instance has its monthly outdoor temperature and
    /// wind speed recomputed from the hourly streams; it is created on the first Reference call.
    /// </summary>
    private static readonly Lazy<ClimateData> _embedded = new(() => From(ClimateFiles.Embedded()));

    /// <summary>
    /// Non-leap year of 31, 28, 31 … days × 24, totalling 8760 hours. Each instance clones it into
    /// Hours, so per-instance edits never reach this shared array.
    /// </summary>
    public static readonly int[] HoursPerMonth =
        { 744, 672, 744, 720, 744, 720, 744, 744, 720, 744, 720, 744 };

    private readonly ClimateFiles _src;
    /// <summary>
    /// Each table is read from the source only on first access and then cached; Lazy's default mode
    /// lets concurrent first readers trigger a single load.
    /// </summary>
    private readonly Lazy<double[,]> _sunIns, _formFact, _meanLux;
    private readonly Lazy<double[]> _hourlyTemp, _hourlyIrr, _hourlyDiffIllum;
    private readonly Lazy<double[]> _hourlyWind;
    private readonly Lazy<double[,]> _horizShad10, _horizShad20, _horizShad30, _horizShad45, _horizShad60;
    private readonly Lazy<double[,]> _overhang45, _overhang63;
    private readonly Lazy<double[,]> _south30, _south60, _south90, _north30, _north60, _north90;
    private readonly Lazy<double[,]> _depth10, _depth20, _depth30, _solarShad;

    public double[,] HorizShad10 => _horizShad10.Value;
    public double[,] HorizShad20 => _horizShad20.Value;
    public double[,] HorizShad30 => _horizShad30.Value;
    public double[,] HorizShad45 => _horizShad45.Value;
    public double[,] HorizShad60 => _horizShad60.Value;
    public double[,] Overhang45 => _overhang45.Value;
    public double[,] Overhang63 => _overhang63.Value;
    public double[,] SidefinSouth30 => _south30.Value;
    public double[,] SidefinSouth60 => _south60.Value;
    public double[,] SidefinSouth90 => _south90.Value;
    public double[,] SidefinNorth30 => _north30.Value;
    public double[,] SidefinNorth60 => _north60.Value;
    public double[,] SidefinNorth90 => _north90.Value;
    public double[,] Depth10 => _depth10.Value;
    public double[,] Depth20 => _depth20.Value;
    public double[,] Depth30 => _depth30.Value;
    public double[,] SolarShad => _solarShad.Value;

    /// <summary>
    /// Monthly arrays indexed 0–11 with January as 0; CalcClimMonthly writes twelve entries into
    /// OutdoorTemp and WindSpeed, so those two must hold at least twelve.
    /// </summary>
    public double[] OutdoorTemp { get; }
    public double[] GroundTemp { get; }
    public double[] WindSpeed { get; }
    public double[] NightHours { get; }
    public int[] Hours { get; }

    /// <summary>
    /// Unlike From, this constructor does not run CalcClimMonthly, so OutdoorTemp and WindSpeed
    /// keep the values loaded by ClimateFiles and the hourly streams stay unloaded until first use.
    /// </summary>
    public ClimateData() : this(ClimateFiles.Embedded()) { }

    private ClimateData(ClimateFiles src)
    {
        Hours = (int[])HoursPerMonth.Clone();
        _src = src;
        OutdoorTemp = src.LoadOutdoorTemp();
        GroundTemp = src.LoadGroundTemp();
        WindSpeed = src.LoadWindSpeed();
        NightHours = src.LoadNightHours();

        _sunIns = new(src.LoadSunIns);
        _formFact = new(src.LoadAngleFactor);
        _meanLux = new(src.LoadMeanLux);
        _hourlyTemp = new(src.LoadHourlyTemp);
        _hourlyIrr = new(src.LoadHourlyGlobalIrr);
        _hourlyDiffIllum = new(src.LoadHourlyDiffuseIllum);
        _hourlyWind = new(src.LoadHourlyWindSpeed);

        _horizShad10 = new(() => src.LoadShadHoriz(10));
        _horizShad20 = new(() => src.LoadShadHoriz(20));
        _horizShad30 = new(() => src.LoadShadHoriz(30));
        _horizShad45 = new(() => src.LoadShadHoriz(45));
        _horizShad60 = new(() => src.LoadShadHoriz(60));
        _overhang45 = new(() => src.LoadShadOverhang(45));
        _overhang63 = new(() => src.LoadShadOverhang(63));

        _south30 = new(() => src.LoadShadSidefinSouth(30));
        _south60 = new(() => src.LoadShadSidefinSouth(60));
        _south90 = new(() => src.LoadShadSidefinSouth(90));
        _north30 = new(() => src.LoadShadSidefinNorth(30));
        _north60 = new(() => src.LoadShadSidefinNorth(60));
        _north90 = new(() => src.LoadShadSidefinNorth(90));
        _depth10 = new(() => src.LoadShadDepth(10));
        _depth20 = new(() => src.LoadShadDepth(20));
        _depth30 = new(() => src.LoadShadDepth(30));
        _solarShad = new(src.LoadShadSolar);
    }

    /// <summary>The bundled default climate. Use one instance per run; do not create transient ones in loops.</summary>
    public static ClimateData Reference() => _embedded.Value;

    public static ClimateData From(ClimateFiles src)
    {
        var c = new ClimateData(src);
        // Must follow construction: it forces the hourly temperature and wind streams to load and
        // overwrites the two monthly arrays in place.
        c.CalcClimMonthly();
        return c;
    }

    /// <summary>
    /// Walks both hourly streams once in calendar order, with h running on across months, so
    /// January averages entries 0–743 and February 744–1415; each stream needs at least
    /// HoursPerYear values.
    /// </summary>
    private void CalcClimMonthly()
    {
        var t = HourlyTemp;
        var w = HourlyWindSpeed;
        int h = 0;
        for (int m = 0; m < 12; m++)
        {
            int nh = Hours[m];
            double st = 0, sw = 0;
            for (int k = 0; k < nh; k++)
            {
                st += t[h];
                sw += w[h];
                h++;
            }
            // Guards the division: a month whose hour count was set to zero keeps its loaded
            // monthly value.
            if (nh > 0)
            {
                OutdoorTemp[m] = st / nh;
                WindSpeed[m] = sw / nh;
            }
        }
    }

    public double OutdoorTempAt(int month) => OutdoorTemp[month];
    public double GroundTempAt(int month) => GroundTemp[month];
    public double WindSpeedAt(int month) => WindSpeed[month];
    public double NightHoursAt(int month) => NightHours[month];
    public int HoursIn(int month) => Hours[month];
    /// <summary>
    /// Integer division: 744 / 24 = 31, 672 / 24 = 28.
    /// </summary>
    public int DaysIn(int month) => Hours[month] / 24;
    public int HoursPerYear => Hours.Sum();

    /// <summary>True for the Swedish heating season (Sep–May), false for Jun–Aug.</summary>
    public bool InHeatingSeason(int month) => month >= 8 || month <= 4;

    /// <summary>Monthly SunIns for a named orientation (Excel OMRADE) and slope in degrees.</summary>
    public double SunIns(int month, Orientation orientation, double slope)
        => Interp(_sunIns.Value, month, OrientationDegrees(orientation), slope, 15);

    /// <summary>Monthly SunIns for an arbitrary orientation in degrees (interpolated between OMRADE buckets).</summary>
    public double SunIns(int month, double orientationDegrees, double slope)
        => Interp(_sunIns.Value, month, orientationDegrees, slope, 15);

    /// <summary>Monthly formfactor for a named orientation (interpolated Excel OMRADE / formfaktlist).</summary>
    public double FormFact(int month, Orientation orientation, double slope)
        => Interp(_formFact.Value, month, OrientationDegrees(orientation), slope, 15);

    /// <summary>Monthly formfactor for an arbitrary orientation in degrees.</summary>
    public double FormFact(int month, double orientationDegrees, double slope)
        => Interp(_formFact.Value, month, orientationDegrees, slope, 15);

    // ydist = 10 (slope grid, formfaktlist / B2003) or 15 (SunIns generator). The azimuth is folded into 0–180°
    // (B uses |azimuth|); the adjacent OMRADE buckets and slope rows are blended bilinearly.
    internal static double Interp(double[,] table, int month, double orientationDegrees, double slope, double ydist)
    {
        // Rows come in blocks of five azimuth buckets (0, 45, 90, 135, 180°), one block per slope
        // step from 90° downward, with a single horizontal row last: ydist 15 puts it at index 30,
        // ydist 10 at 45.
        int slopeCols = (int)(90 / ydist) * 5;
        slope = Math.Clamp(slope, 0, 90);
        // A horizontal surface has no azimuth, so the horizontal row is returned directly.
        if (slope < 0.000001) return table[slopeCols, month];

        // Normalises any input, negatives included, into 0–360 and then mirrors the west half:
        // 270° becomes 90°, -45° becomes 45°.
        double deg = ((orientationDegrees % 360) + 360) % 360;
        if (deg > 180) deg = 360 - deg;
        double xPos = deg / 45.0;
        double x0 = Math.Floor(xPos);
        double fracX = xPos - x0;
        double cx = 1.0 - fracX;
        int b = (int)x0;

        // Example with ydist 15, azimuth 200° and slope 60°: deg 160, b 3, fracX ≈ 0.556; yPos 2,
        // fracY 0; rows 13 and 14 are blended about 0.444 : 0.556, and rows 18 and 19 get weight
        // 0.
        double yPos = (90 - slope) / ydist;
        double y0 = Math.Floor(yPos);
        double fracY = yPos - y0;
        double cy = 1.0 - fracY;

        int row0 = (int)y0 * 5 + b;
        int row1 = row0 + 5;
        // Near-horizontal slopes push the lower block past the end, where the horizontal row
        // stands in for every bucket, e.g. slope 5°, ydist 15, b 2: row1 32 becomes 30.
        if (row1 > slopeCols) row1 = slopeCols;

        // Bucket 4 (180°) has no neighbour in its block, and its fracX is 0; stepping +1 would
        // land on the next slope's 0° row, so the index stays put.
        int row0B = b < 4 ? row0 + 1 : row0;
        int row1B = b < 4 ? row1 + 1 : row1;
        if (row0B > slopeCols) row0B = slopeCols;
        if (row1B > slopeCols) row1B = slopeCols;

        double w00 = cx * table[row0, month] + fracX * table[row0B, month];
        double w11 = cx * table[row1, month] + fracX * table[row1B, month];
        return cy * w00 + fracY * w11;
    }

    /// <summary>
    /// Compass degrees clockwise from north; any unlisted value maps to 0, the north bucket.
    /// </summary>
    public static double OrientationDegrees(Orientation o) => o switch
    {
        Orientation.North => 0,
        Orientation.NorthEast => 45,
        Orientation.East => 90,
        Orientation.SouthEast => 135,
        Orientation.South => 180,
        Orientation.SouthWest => 225,
        Orientation.West => 270,
        Orientation.NorthWest => 315,
        _ => 0,
    };

    // ---- B-module monthly mean lux (hour-of-day × month, 24 × 12) ----

    public double MeanLux(int month, int hour1)
    {
        // hour1 is 1-based (1–24) and month 0-based; out-of-range input yields 0 rather than an
        // exception.
        if (hour1 < 1 || hour1 > 24 || month is < 0 or > 11) return 0;
        return _meanLux.Value[hour1 - 1, month];
    }

    public double GetMeanLux(int month)
    {
        // Plain mean over all 24 hourly values, night hours included.
        double sum = 0;
        for (int h = 1; h <= 24; h++)
            sum += MeanLux(month, h);
        return sum / 24.0;
    }

    // ---- Hourly B2003 streams (National/PERIOD) ----

    public double[] HourlyTemp => _hourlyTemp.Value;
    public double[] HourlyGlobalIrr => _hourlyIrr.Value;
    public double[] HourlyDiffuseIllum => _hourlyDiffIllum.Value;
    public double[] HourlyWindSpeed => _hourlyWind.Value;

    /// <summary>
    /// Sums the month's slice of hourly global irradiance, each value divided by 1000; for month 2
    /// this reads entries 1416–2159.
    /// </summary>
    public double GetSgm(int month)
    {
        int start = HourOffset(month);
        int n = Hours[month];
        double sum = 0;
        for (int i = 0; i < n; i++)
            sum += HourlyGlobalIrr[start + i] / 1000.0;
        return sum;
    }

    /// <summary>
    /// Zero-based day of year of the month's first day, e.g. month 2 gives 31 + 28 = 59.
    /// </summary>
    public int DayOffset(int month)
    {
        int offset = 0;
        for (int m = 0; m < month; m++)
            offset += DaysIn(m);
        return offset;
    }

    /// <summary>
    /// day0 is the zero-based day of the month, and the result lies in 1–7: Jan 1 gives rel 4 and
    /// returns 5; Feb 1 gives offset 31, rel 35 and returns 1.
    /// </summary>
    public int DayOfWeek(int month, int day0)
    {
        int offset = DayOffset(month) + day0;
        int rel = 4 + offset;
        return (rel % 7) + 1;
    }

    /// <summary>
    /// Index of the month's first hour in the hourly streams, e.g. month 2 gives 744 + 672 = 1416;
    /// month 12 would give 8760.
    /// </summary>
    public int HourOffset(int month)
    {
        int offset = 0;
        for (int m = 0; m < month; m++)
            offset += Hours[m];
        return offset;
    }
}
