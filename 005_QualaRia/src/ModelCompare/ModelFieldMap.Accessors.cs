using System.Collections.Generic;
using System.Linq;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;


/// <summary>Estabilishes mapping between model fields and spreadsheet cells.</summary>
public static partial class ModelFieldMap
{
    // Left out: rival copies of the code mappings that ModelFieldMap.cs has in the model's dot-codes, in a code space used nowhere else.
#if KEEP_OUT_DUPLICATE
    /// <summary>
    /// A letter outside A to E is kept as given, so a full mode name survives a write.
    /// </summary>
    static string LetterToHpMode(string v) => v switch
    {
        "A" => "NON_DEFROST",
        "B" => "SINGLE_SPEED_DEFROST",
        "C" => "VARIABLE_SPEED_DEFROST",
        "D" => "DHW",
        "E" => "EXHAUST_AIR",
        _ => v,
    };

    /// <summary>
    /// F41/F42 accept both format letters ("A"/"B"/...) and full names for normalisation
    /// on round-trip. zero-question round-trip fidelity requires preserving the letter.
    /// </summary>
    static string HpModeLetter(double v) => v switch
    {
        1 => "A",
        2 => "B",
        3 => "C",
        4 => "D",
        5 => "E",
        _ => 1.ToText(),
    };

    /// <summary>Letter ↔ backtick key for supplementary-heater type (0A<key>K1).</summary>
    static string SuppHeaterKey(string v) => v switch
    {
        "E" => "electric",
        "O" => "wood-oil",
        _ => "other",
    };

    /// <summary>
    /// A value of 1 gives "1F", and any other number, including 0, gives "1EX".
    /// </summary>
    static string BtypeDwK2(int d) => d == 1 ? "1F" : "1EX";

    /// <summary>
    /// "1F" maps to "F", and the three 1E codes all collapse to "G". Any other value is returned
    /// unchanged, so a letter can reach the sheet in place of a code.
    /// </summary>
    static string BtypeDwLetter(string v) =>
        v == "1F" ? "F" : v == "1EX" || v == "1EB" || v == "1EH" ? "G" : v;

    static string LetterToBtype(string v)
    {
        // An unknown letter, or a code already in full, is passed through unchanged. Entering the
        // model code in the sheet therefore keeps it as is.
        return v switch
        {
            "A" => "1FCP",
            "B" => "1FAP",
            "C" => "1FCS",
            "D" => "1FAS",
            "E" => "1FCT",
            "F" => "1FAT",
            "G" => "1FCU",
            "H" => "1FAU",
            _ => v,
        };
    }

    static string LetterToFuel(string v)
    {
        // Only A to D are translated. Any other value is stored verbatim as the fuel type.
        return v switch
        {
            "A" => "light-fuel-oil",
            "B" => "heavy-fuel-oil",
            "C" => "propane-butane",
            "D" => "natural-gas",
            _ => v,
        };
    }

    static string LetterToSupply(string v)
    {
        // Only A, B, E and K are translated. "F" is stored as "F", which SupplyCanon still reads
        // as district heating.
        return v switch
        {
            "A" => "NO_SUPPLY_SYSTEM",
            "B" => "HEATED_WATER_DELIVERED",
            "E" => "WATER_BASED_AUXILIARY",
            "K" => "BOILER",
            _ => v,
        };
    }

    /// <summary>Normalise supply code for section selection (F=district, K=boiler).</summary>
    static string SupplyCanon(string code)
    {
        // Matching is case-insensitive and ignores surrounding whitespace. Any unrecognised code
        // gives "". That matches neither "F" nor "K", so the boiler and district sections are both
        // empty.
        return code.Trim().ToUpperInvariant() switch
        {
            "F" or "DISTRICT_HEAT_EXCHANGER" or "DISTRICT_STATION"
                or "DISTRICT_EXCHANGER" => "F",
            "K" or "BOILER" => "K",
            _ => "",
        };
    }

    /// <summary>Wire 1–5 from backtick block (architecture records). 0 if absent.</summary>
    static int HpModeNr(FenbeVan.Model.Be05Model m)
    {
        // Heat pump 1 is checked before heat pump 2, and the first recognised label wins. If pump
        // 1 has a recognised label, pump 2 is never looked at.
        for (int hi = 1; hi <= 2; hi++)
        {
            // For hi = 1 this builds the field name "10K2", and for hi = 2 it builds "20K2".
            string p = hi.ToText() + "0K2";
            if (!m.TryGetField(p, out var f))
                continue;
            foreach (var t in f.Tokens)
            {
                // Whitespace is trimmed before the backticks so that a token like " `exhaust-air`
                // " still loses its backticks and matches.
                string s = t.ValueText.Trim().Trim('`');
                if (s == "non-defrost")
                    return 1;
                if (s == "single-speed-defrost")
                    return 2;
                if (s == "variable-speed-defrost")
                    return 3;
                if (s == "domestic-hot-water")
                    return 4;
                if (s == "exhaust-air")
                    return 5;
            }
        }
        // 0 means neither "10K2" nor "20K2" exists, or neither holds one of the five labels.
        return 0;
    }

    /// <summary>Backtick code for heat pump hi (1 or 2), else "".</summary>
    static string HpModeCodeAt(FenbeVan.Model.Be05Model m, int hi)
    {
        // The field name comes from the index: hi = 2 gives "20K2". Any other hi builds a name in
        // the same way, so it is not limited to 1 or 2.
        string p = hi.ToText() + "0K2";
        if (!m.TryGetField(p, out var f))
            return "";
        foreach (var t in f.Tokens)
        {
            string s = t.ValueText.Trim().Trim('`');
            // Only the five mode labels count. Any other token in the field is skipped, and
            // scanning goes on.
            if (s is "non-defrost" or "single-speed-defrost" or "variable-speed-defrost"
                or "domestic-hot-water" or "exhaust-air")
                return s;
        }
        // "" covers both an absent field and a field with no recognised label, so callers cannot
        // tell the two apart.
        return "";
    }

    /// <summary>Normalise backtick label or legacy digit 1–5 to source-code digit "1"…"5".</summary>
    static string HpModeSourceCode(string v)
    {
        string s = v.Trim();
        // Backticks are stripped only when the value starts with one. A bare digit such as "3" is
        // passed through unchanged, and anything unrecognised becomes "".
        if (s.StartsWith("`"))
            s = s.Trim('`');
        return s switch
        {
            "non-defrost" => "1",
            "single-speed-defrost" => "2",
            "variable-speed-defrost" => "3",
            "domestic-hot-water" => "4",
            "exhaust-air" => "5",
            "1" or "2" or "3" or "4" or "5" => s,
            _ => "",
        };
    }
#endif

    // Distribution pumps

    static double DistPumpPnom(DistPumpWrapper p) => p.Pnom;

    static double DistPumpPnomAlt(DistPumpWrapper p) => p.Pnom;

    /// <summary>
    /// For example, Pnom 40 with Fp 0.5 gives 20.
    /// </summary>
    static double DistPumpPnomTimesFp(DistPumpWrapper p) => p.Pnom * p.Fp;

    // Building

    static IReadOnlyList<BuildingWrapper> BuildingRows(Be05Model m) =>
        m.Building is { } b ? [b] : [];

    /// <summary>
    /// A building has at most one row. An empty key means the row is matched by position, not by
    /// name.
    /// </summary>
    static string BuildingRowKey(BuildingWrapper b, int i) => "";

    static string BuildingHeatedAreaCell(int i) => "C18";
    static string GetBuildingHeatedArea(BuildingWrapper b) => N(b.HeatedArea);
    static void SetBuildingHeatedArea(BuildingWrapper b, string v) => b.HeatedArea = D(v);

    static string BuildingHeatedBasementCell(int i) => "C19";
    static string GetBuildingHeatedBasement(BuildingWrapper b) => N(b.HeatedBasement);
    static void SetBuildingHeatedBasement(BuildingWrapper b, string v) => b.HeatedBasement = D(v);

    static string BuildingRotationCell(int i) => "J15";
    static string GetBuildingRotation(BuildingWrapper b) => N(b.Rotation);
    static void SetBuildingRotation(BuildingWrapper b, string v) => b.Rotation = D(v);

    static string BuildingHeatCapacityCell(int i) => "C21";
    static string GetBuildingHeatCapacity(BuildingWrapper b) => N(b.HeatCapacity);
    static void SetBuildingHeatCapacity(BuildingWrapper b, string v) => b.HeatCapacity = D(v);

    static string BuildingDesignRoomTempCell(int i) => "C252";
    static string GetBuildingDesignRoomTemp(BuildingWrapper b) => N(b.DesignRoomTemp);
    static void SetBuildingDesignRoomTemp(BuildingWrapper b, string v) => b.DesignRoomTemp = D(v);

    static string BuildingCoolingFractionCell(int i) => "F49";
    static string GetBuildingCoolingFraction(BuildingWrapper b) => N(b.CoolingFraction);

    static string BuildingHeatSupplyCell(int i) => "F34";
    static string GetBuildingHeatSupply(BuildingWrapper b) => b.HeatSupply;
    /// <summary>
    /// The sheet letter is translated on write, but the getter returns the model code. A compare
    /// needs SupplyCanon or the same mapping on both sides.
    /// </summary>
    static void SetBuildingHeatSupply(BuildingWrapper b, string v) => b.HeatSupply = LetterToSupply(v);

    static string BuildingSupplementaryHeatingCell(int i) => "F37";
    static string GetBuildingSupplementaryHeating(BuildingWrapper b) => b.SupplementaryHeating ? "J" : "N";
    /// <summary>
    /// Only an exact "J" means true. "j", " J" or an empty cell all store false.
    /// </summary>
    static void SetBuildingSupplementaryHeating(BuildingWrapper b, string v) => b.SupplementaryHeating = v == "J";

    static string BuildingSupplementaryOvenCell(int i) => "F38";
    static string GetBuildingSupplementaryOven(BuildingWrapper b) => b.SupplementaryOven ? "J" : "N";
    static void SetBuildingSupplementaryOven(BuildingWrapper b, string v) => b.SupplementaryOven = v == "J";

    static string BuildingPvPanelCell(int i) => "F43";
    static string GetBuildingPvPanel(BuildingWrapper b) => b.PvPanel ? "J" : "N";
    static void SetBuildingPvPanel(BuildingWrapper b, string v) => b.PvPanel = v == "J";

    static string BuildingWindmillCell(int i) => "F44";
    static string GetBuildingWindmill(BuildingWrapper b) => b.Windmill ? "J" : "N";
    static void SetBuildingWindmill(BuildingWrapper b, string v) => b.Windmill = v == "J";

    static string BuildingTypeCell(int i) => "C10";
    static string GetBuildingType(BuildingWrapper b) => b.BuildingType;
    /// <summary>
    /// As with heat supply, the getter returns the full code while the setter accepts a letter.
    /// Letter and code differ as text even when they mean the same thing.
    /// </summary>
    static void SetBuildingType(BuildingWrapper b, string v) => b.BuildingType = LetterToBtype(v);

    static string BuildingDwellingsCell(int i) => "C15";
    /// <summary>
    /// The reported value is at least 1. A model with 0 dwellings reads as "1", so a read followed
    /// by a write stores 1.
    /// </summary>
    static string GetBuildingDwellings(BuildingWrapper b) => System.Math.Max(b.Dwellings, 1).ToString(Inv);
    /// <summary>
    /// Math.Round uses banker's rounding by default, so "2.5" gives 2 and "3.5" gives 4. A
    /// non-integer value in the sheet is silently rounded.
    /// </summary>
    static void SetBuildingDwellings(BuildingWrapper b, string v) => b.Dwellings = (int)System.Math.Round(D(v));

    static string BuildingOtherAreaCell(int i) => "J19";
    static string GetBuildingOtherArea(BuildingWrapper b) => N(b.OtherArea);
    static void SetBuildingOtherArea(BuildingWrapper b, string v) => b.OtherArea = D(v);

    static string BuildingFootprintAreaCell(int i) => "C20";
    static string GetBuildingFootprintArea(BuildingWrapper b) => N(b.FootprintArea);
    static void SetBuildingFootprintArea(BuildingWrapper b, string v) => b.FootprintArea = D(v);

    static string BuildingUsageHoursCell(int i) => "C22";
    static string GetBuildingUsageHours(BuildingWrapper b) => N(b.UsageHoursPerWeek);
    static void SetBuildingUsageHours(BuildingWrapper b, string v) => b.UsageHoursPerWeek = D(v);

    static string BuildingStartHourCell(int i) => "I22";
    static string GetBuildingStartHour(BuildingWrapper b) => b.StartHour.ToString(Inv);
    /// <summary>
    /// Same rounding rule as the dwelling count: "7.5" gives 8 and "6.5" gives 6.
    /// </summary>
    static void SetBuildingStartHour(BuildingWrapper b, string v) => b.StartHour = (int)System.Math.Round(D(v));

    static string BuildingEndHourCell(int i) => "K22";
    static string GetBuildingEndHour(BuildingWrapper b) => b.EndHour.ToString(Inv);
    static void SetBuildingEndHour(BuildingWrapper b, string v) => b.EndHour = (int)System.Math.Round(D(v));

    static string BuildingEnergyFrameCorrectionCell(int i) => "F29";
    static string GetBuildingEnergyFrameCorrection(BuildingWrapper b) => N(b.EnergyFrameCorrection);
    static void SetBuildingEnergyFrameCorrection(BuildingWrapper b, string v) => b.EnergyFrameCorrection = D(v);

    // Model-level fields

    static IReadOnlyList<Be05Model> ModelRows(Be05Model m) => [m];

    /// <summary>
    /// The model itself is the only row, so the empty key is enough.
    /// </summary>
    static string ModelRowKey(Be05Model m, int i) => "";

    static string ModelF39Cell(int i) => "F39";
    /// <summary>
    /// Trimming and uppercasing make " a" and "A" compare equal.
    /// </summary>
    static string NormalizeModelF39(string s) => s.Trim().ToUpperInvariant();

    static string ModelF40Cell(int i) => "F40";
    static string NormalizeModelF40(string s) => s.Trim().ToUpperInvariant();

    static string HeatPump1ModeCell(int i) => "F41";
    static string GetHeatPump1Mode(Be05Model m) => HpModeCodeAt(m, 0);
    /// <summary>
    /// This is normalised the same way as F39/F40, so a letter in any case matches.
    /// </summary>
    static string NormalizeHeatPump1Mode(string s) => s.Trim().ToUpperInvariant();

    static string HeatPump2ModeCell(int i) => "F42";
    static string GetHeatPump2Mode(Be05Model m) => HpModeCodeAt(m, 1);
    static string NormalizeHeatPump2Mode(string s) => s.Trim().ToUpperInvariant();

    // Windows

    static IReadOnlyList<WindowRow> WindowRows(Be05Model m) =>
        m.Windows.Select(w => new WindowRow(w, m)).ToList();

    /// <summary>
    /// Windows are matched by name, so two windows with the same name cannot be told apart when
    /// comparing.
    /// </summary>
    static string WindowRowKey(WindowRow r, int i) => r.W.Name;

    /// <summary>
    /// Window rows start at sheet row 6: i = 0 gives B6, and i = 3 gives B9.
    /// </summary>
    static string WindowNameCell(int i) => $"B{6 + i}";
    static string GetWindowName(WindowRow r) => r.W.Name;
    static void SetWindowName(WindowRow r, string v) => r.W.Name = v;

    static string WindowCountCell(int i) => $"C{6 + i}";
    static string GetWindowCount(WindowRow r) => r.W.Count.ToString(Inv);
    static void SetWindowCount(WindowRow r, string v) => r.W.Count = (int)System.Math.Round(D(v));

    static string WindowOrientationCell(int i) => $"D{6 + i}";
    static string GetWindowOrientation(WindowRow r) => r.W.Orientation;
    /// <summary>
    /// Orientation is lowercased and trimmed on write, so a sheet value of " N " is stored as "n".
    /// </summary>
    static void SetWindowOrientation(WindowRow r, string v) => r.W.Orientation = v.Trim().ToLowerInvariant();

    static string WindowSlopeCell(int i) => $"E{6 + i}";
    static string GetWindowSlope(WindowRow r) => N(r.W.Slope);
    static void SetWindowSlope(WindowRow r, string v) => r.W.Slope = D(v);

    static string WindowAreaCell(int i) => $"F{6 + i}";
    static string GetWindowArea(WindowRow r) => N(r.W.Area);
    static void SetWindowArea(WindowRow r, string v) => r.W.Area = D(v);

    static string WindowUValueCell(int i) => $"G{6 + i}";
    static string GetWindowUValue(WindowRow r) => N(r.W.UValue);
    static void SetWindowUValue(WindowRow r, string v) => r.W.UValue = D(v);

    static string WindowBFactorCell(int i) => $"H{6 + i}";
    static string GetWindowBFactor(WindowRow r) => N(r.W.BFactor);
    static void SetWindowBFactor(WindowRow r, string v) => r.W.BFactor = D(v);

    static string WindowFrameFactorCell(int i) => $"K{6 + i}";
    static string GetWindowFrameFactor(WindowRow r) => N(r.W.FrameFactor);
    static void SetWindowFrameFactor(WindowRow r, string v) => r.W.FrameFactor = D(v);

    static string WindowGValueCell(int i) => $"L{6 + i}";
    static string GetWindowGValue(WindowRow r) => N(r.W.GValue);
    static void SetWindowGValue(WindowRow r, string v) => r.W.GValue = D(v);

    static string WindowShadingNrCell(int i) => $"M{6 + i}";
    static string GetWindowShadingNr(WindowRow r) => ShadingNr(r).ToString(Inv);
    /// <summary>
    /// The shading number is rounded to an integer before it is applied, so "2.4" selects 2.
    /// </summary>
    static void SetWindowShadingNr(WindowRow r, string v) => SetShadingNr(r, (int)System.Math.Round(D(v)));

    static string WindowShadingFactorCell(int i) => $"N{6 + i}";
    static string GetWindowShadingFactor(WindowRow r) => N(r.W.ShadingFactor);
    static void SetWindowShadingFactor(WindowRow r, string v) => r.W.ShadingFactor = D(v);

    static string WindowOvertempCell(int i) => $"O{6 + i}";
    static string GetWindowOvertemp(WindowRow r) => r.W.Overtemp ? "1" : "0";
    /// <summary>
    /// Any nonzero number counts as true, for example "0.5" or "-1". The getter always writes back
    /// "1" or "0".
    /// </summary>
    static void SetWindowOvertemp(WindowRow r, string v) => r.W.Overtemp = D(v) != 0d;

    // Opaque elements

    static IReadOnlyList<OpaqueConstructWrapper> OpaqueRows(Be05Model m) => m.OpaqueElements;

    static string OpaqueRowKey(OpaqueConstructWrapper o, int i) => o.Name;

    /// <summary>
    /// Opaque elements share the row offset of 6 with windows (i = 0 gives B6), but they fill a
    /// different set of columns.
    /// </summary>
    static string OpaqueNameCell(int i) => $"B{6 + i}";
    static string GetOpaqueName(OpaqueConstructWrapper o) => o.Name;
    static void SetOpaqueName(OpaqueConstructWrapper o, string v) => o.Name = v;

    static string OpaqueAreaCell(int i) => $"D{6 + i}";
    static string GetOpaqueArea(OpaqueConstructWrapper o) => N(o.Area);
    static void SetOpaqueArea(OpaqueConstructWrapper o, string v) => o.Area = D(v);

    static string OpaqueUValueCell(int i) => $"E{6 + i}";
    static string GetOpaqueUValue(OpaqueConstructWrapper o) => N(o.UValue);
    static void SetOpaqueUValue(OpaqueConstructWrapper o, string v) => o.UValue = D(v);

    static string OpaqueBFactorCell(int i) => $"F{6 + i}";
    static string GetOpaqueBFactor(OpaqueConstructWrapper o) => N(o.BFactor);
    static void SetOpaqueBFactor(OpaqueConstructWrapper o, string v) => o.BFactor = D(v);

    static string OpaqueTdInCell(int i) => $"I{6 + i}";
    static string GetOpaqueTdIn(OpaqueConstructWrapper o) => o.TdIn;
    /// <summary>
    /// Only whitespace is trimmed. Case is kept, unlike window orientation.
    /// </summary>
    static void SetOpaqueTdIn(OpaqueConstructWrapper o, string v) => o.TdIn = v.Trim();

    static string OpaqueTdOutCell(int i) => $"J{6 + i}";
    static string GetOpaqueTdOut(OpaqueConstructWrapper o) => o.TdOut;
    static void SetOpaqueTdOut(OpaqueConstructWrapper o, string v) => o.TdOut = v.Trim();

    // Cold bridges

    static IReadOnlyList<ColdBridgeWrapper> ColdBridgeRows(Be05Model m) => m.ColdBridges;

    static string ColdBridgeRowKey(ColdBridgeWrapper c, int i) => c.Name;

    /// <summary>
    /// Cold bridges start at row 30: i = 0 gives B30, and i = 5 gives B35.
    /// </summary>
    static string ColdBridgeNameCell(int i) => $"B{30 + i}";
    static string GetColdBridgeName(ColdBridgeWrapper c) => c.Name;
    static void SetColdBridgeName(ColdBridgeWrapper c, string v) => c.Name = v;

    static string ColdBridgeLengthCell(int i) => $"D{30 + i}";
    static string GetColdBridgeLength(ColdBridgeWrapper c) => N(c.Length);
    static void SetColdBridgeLength(ColdBridgeWrapper c, string v) => c.Length = D(v);

    static string ColdBridgePsiValueCell(int i) => $"E{30 + i}";
    static string GetColdBridgePsiValue(ColdBridgeWrapper c) => N(c.PsiValue);
    static void SetColdBridgePsiValue(ColdBridgeWrapper c, string v) => c.PsiValue = D(v);

    static string ColdBridgeBFactorCell(int i) => $"F{30 + i}";
    static string GetColdBridgeBFactor(ColdBridgeWrapper c) => N(c.BFactor);
    static void SetColdBridgeBFactor(ColdBridgeWrapper c, string v) => c.BFactor = D(v);

    static string ColdBridgeTdInCell(int i) => $"I{30 + i}";
    static string GetColdBridgeTdIn(ColdBridgeWrapper c) => c.TdIn;
    static void SetColdBridgeTdIn(ColdBridgeWrapper c, string v) => c.TdIn = v.Trim();

    static string ColdBridgeTdOutCell(int i) => $"J{30 + i}";
    static string GetColdBridgeTdOut(ColdBridgeWrapper c) => c.TdOut;
    static void SetColdBridgeTdOut(ColdBridgeWrapper c, string v) => c.TdOut = v.Trim();

    // Shadings

    static IReadOnlyList<ShadingWrapper> ShadingRows(Be05Model m) => m.Shadings;

    static string ShadingRowKey(ShadingWrapper s, int i) => s.Name;

    /// <summary>
    /// Shadings start one row lower than windows: i = 0 gives B7.
    /// </summary>
    static string ShadingNameCell(int i) => $"B{7 + i}";
    static string GetShadingName(ShadingWrapper s) => s.Name;
    static void SetShadingName(ShadingWrapper s, string v) => s.Name = v;

    static string ShadingHorizonCell(int i) => $"C{7 + i}";
    static string GetShadingHorizon(ShadingWrapper s) => N(s.Horizon);
    static void SetShadingHorizon(ShadingWrapper s, string v) => s.Horizon = D(v);

    static string ShadingOverhangCell(int i) => $"D{7 + i}";
    static string GetShadingOverhang(ShadingWrapper s) => N(s.Overhang);
    static void SetShadingOverhang(ShadingWrapper s, string v) => s.Overhang = D(v);

    static string ShadingSidefinLeftCell(int i) => $"E{7 + i}";
    static string GetShadingSidefinLeft(ShadingWrapper s) => N(s.SidefinLeft);
    static void SetShadingSidefinLeft(ShadingWrapper s, string v) => s.SidefinLeft = D(v);

    static string ShadingSidefinRightCell(int i) => $"F{7 + i}";
    static string GetShadingSidefinRight(ShadingWrapper s) => N(s.SidefinRight);
    static void SetShadingSidefinRight(ShadingWrapper s, string v) => s.SidefinRight = D(v);

    static string ShadingOpeningCell(int i) => $"G{7 + i}";
    static string GetShadingOpening(ShadingWrapper s) => N(s.Opening);
    static void SetShadingOpening(ShadingWrapper s, string v) => s.Opening = D(v);

    // Boilers (only when the heat supply is a boiler)

    static IReadOnlyList<BoilerWrapper> BoilerRows(Be05Model m) =>
        m.Building is { } b && SupplyCanon(b.HeatSupply) == "K" ? m.Boilers : [];

    /// <summary>
    /// Boilers are listed only when SupplyCanon gives "K". With any other supply, or with no
    /// building, the boiler cells are neither read nor written.
    /// </summary>
    static string BoilerRowKey(BoilerWrapper b, int i) => b.Name;

    static string BoilerFuelTypeCell(int i) => "C55";
    static string GetBoilerFuelType(BoilerWrapper b) => b.FuelType;
    /// <summary>
    /// The getter returns the full fuel name while the sheet may hold a letter, so compare through
    /// LetterToFuel.
    /// </summary>
    static void SetBoilerFuelType(BoilerWrapper b, string v) => b.FuelType = LetterToFuel(v);

    static string BoilerNumBoilersCell(int i) => "C59";
    static string GetBoilerNumBoilers(BoilerWrapper b) => N(b.NumBoilers);
    static void SetBoilerNumBoilers(BoilerWrapper b, string v) => b.NumBoilers = D(v);

    static string BoilerNomEffCell(int i) => "F59";
    static string GetBoilerNomEff(BoilerWrapper b) => N(b.NomEff);
    static void SetBoilerNomEff(BoilerWrapper b, string v) => b.NomEff = D(v);

    static string BoilerPartDhwCell(int i) => "J59";
    static string GetBoilerPartDhw(BoilerWrapper b) => N(b.PartDhw);
    static void SetBoilerPartDhw(BoilerWrapper b, string v) => b.PartDhw = D(v);

    static string BoilerFullLoadCell(int i) => "C63";
    static string GetBoilerFullLoad(BoilerWrapper b) => N(b.FullLoad);
    static void SetBoilerFullLoad(BoilerWrapper b, string v) => b.FullLoad = D(v);

    static string BoilerPartLoadCell(int i) => "C64";
    static string GetBoilerPartLoad(BoilerWrapper b) => N(b.PartLoad);
    static void SetBoilerPartLoad(BoilerWrapper b, string v) => b.PartLoad = D(v);

    static string BoilerStbLoadCell(int i) => "C69";
    static string GetBoilerStbLoad(BoilerWrapper b) => N(b.StbLoad);
    static void SetBoilerStbLoad(BoilerWrapper b, string v) => b.StbLoad = D(v);

    static string BoilerFullNgnCell(int i) => "E63";
    static string GetBoilerFullNgn(BoilerWrapper b) => N(b.FullNgn);
    static void SetBoilerFullNgn(BoilerWrapper b, string v) => b.FullNgn = D(v);

    static string BoilerFullTgnCell(int i) => "G63";
    static string GetBoilerFullTgn(BoilerWrapper b) => N(b.FullTgn);
    static void SetBoilerFullTgn(BoilerWrapper b, string v) => b.FullTgn = D(v);

    static string BoilerFullFcorCell(int i) => "I63";
    static string GetBoilerFullFcor(BoilerWrapper b) => N(b.FullFcor);
    static void SetBoilerFullFcor(BoilerWrapper b, string v) => b.FullFcor = D(v);

    static string BoilerPartNgnCell(int i) => "E64";
    static string GetBoilerPartNgn(BoilerWrapper b) => N(b.PartNgn);
    static void SetBoilerPartNgn(BoilerWrapper b, string v) => b.PartNgn = D(v);

    static string BoilerPartTgnCell(int i) => "G64";
    static string GetBoilerPartTgn(BoilerWrapper b) => N(b.PartTgn);
    static void SetBoilerPartTgn(BoilerWrapper b, string v) => b.PartTgn = D(v);

    static string BoilerPartFcorCell(int i) => "I64";
    static string GetBoilerPartFcor(BoilerWrapper b) => N(b.PartFcor);
    static void SetBoilerPartFcor(BoilerWrapper b, string v) => b.PartFcor = D(v);

    static string BoilerStbFracCell(int i) => "E69";
    static string GetBoilerStbFrac(BoilerWrapper b) => N(b.StbFrac);
    static void SetBoilerStbFrac(BoilerWrapper b, string v) => b.StbFrac = D(v);

    static string BoilerStbRgnCell(int i) => "G69";
    static string GetBoilerStbRgn(BoilerWrapper b) => N(b.StbRgn);
    static void SetBoilerStbRgn(BoilerWrapper b, string v) => b.StbRgn = D(v);

    static string BoilerStbDtgnCell(int i) => "I69";
    static string GetBoilerStbDtgn(BoilerWrapper b) => N(b.StbDtgn);
    static void SetBoilerStbDtgn(BoilerWrapper b, string v) => b.StbDtgn = D(v);

    static string BoilerMinBoilTempCell(int i) => "E72";
    static string GetBoilerMinBoilTemp(BoilerWrapper b) => N(b.MinBoilTemp);
    static void SetBoilerMinBoilTemp(BoilerWrapper b, string v) => b.MinBoilTemp = D(v);

    static string BoilerBFactorCell(int i) => "E73";
    static string GetBoilerBFactor(BoilerWrapper b) => N(b.BFactor);
    static void SetBoilerBFactor(BoilerWrapper b, string v) => b.BFactor = D(v);

    static string BoilerFanEffCell(int i) => "E74";
    static string GetBoilerFanEff(BoilerWrapper b) => N(b.FanEff);
    static void SetBoilerFanEff(BoilerWrapper b, string v) => b.FanEff = D(v);

    static string BoilerAutoStbCell(int i) => "E75";
    static string GetBoilerAutoStb(BoilerWrapper b) => N(b.AutoStb);
    static void SetBoilerAutoStb(BoilerWrapper b, string v) => b.AutoStb = D(v);

    // District heating exchanger (only when the heat supply is district heating)

    static IReadOnlyList<DistrictExchangerWrapper> DistrictRows(Be05Model m) =>
        m.Building is { } b && SupplyCanon(b.HeatSupply) == "F" && m.DistrictExchanger is { } d ? [d] : [];

    /// <summary>
    /// District heating has at most one row, and only when the supply is "F" and an exchanger
    /// exists. The empty key means the row is matched by position.
    /// </summary>
    static string DistrictRowKey(DistrictExchangerWrapper d, int i) => "";

    static string DistrictNomEffCell(int i) => "E82";
    static string GetDistrictNomEff(DistrictExchangerWrapper d) => N(d.NomEff);
    static void SetDistrictNomEff(DistrictExchangerWrapper d, string v) => d.NomEff = D(v);

    static string DistrictHeatLossCell(int i) => "E83";
    static string GetDistrictHeatLoss(DistrictExchangerWrapper d) => N(d.HeatLoss);
    static void SetDistrictHeatLoss(DistrictExchangerWrapper d, string v) => d.HeatLoss = D(v);

    static string DistrictDhwCell(int i) => "E84";
    static string GetDistrictDhw(DistrictExchangerWrapper d) => d.Dhw ? "J" : "N";
    /// <summary>
    /// As with the building flags, only an exact "J" sets the flag, and everything else clears it.
    /// </summary>
    static void SetDistrictDhw(DistrictExchangerWrapper d, string v) => d.Dhw = v == "J";

    static string DistrictMinTempCell(int i) => "E85";
    static string GetDistrictMinTemp(DistrictExchangerWrapper d) => N(d.MinTemp);
    static void SetDistrictMinTemp(DistrictExchangerWrapper d, string v) => d.MinTemp = D(v);

    static string DistrictBFactorCell(int i) => "E86";
    static string GetDistrictBFactor(DistrictExchangerWrapper d) => N(d.BFactor);
    static void SetDistrictBFactor(DistrictExchangerWrapper d, string v) => d.BFactor = D(v);

    static string DistrictAutoStbCell(int i) => "E87";
    static string GetDistrictAutoStb(DistrictExchangerWrapper d) => N(d.AutoStb);
    static void SetDistrictAutoStb(DistrictExchangerWrapper d, string v) => d.AutoStb = D(v);

    // Other heating

    static IReadOnlyList<OtherHeatingWrapper> OtherHeatingRows(Be05Model m) =>
        m.OtherHeating is { } o ? [o] : [];

    static string OtherHeatingRowKey(OtherHeatingWrapper o, int i) => "";

    static string OtherHeatingAFracHeatCell(int i) => "E93";
    static string GetOtherHeatingAFracHeat(OtherHeatingWrapper o) => N(o.AFracHeat);
    static void SetOtherHeatingAFracHeat(OtherHeatingWrapper o, string v) => o.AFracHeat = D(v);

    static string OtherHeatingAFracCell(int i) => "E97";
    static string GetOtherHeatingAFrac(OtherHeatingWrapper o) => N(o.AFrac);
    static void SetOtherHeatingAFrac(OtherHeatingWrapper o, string v) => o.AFrac = D(v);

    static string OtherHeatingEfficiencyCell(int i) => "E98";
    /// <summary>
    /// An efficiency of zero or below is shown as 0.5. The setter stores the sheet value as given,
    /// so 0 in the model can round-trip to 0.5.
    /// </summary>
    static string GetOtherHeatingEfficiency(OtherHeatingWrapper o) => N(o.Efficiency > 0d ? o.Efficiency : 0.5);
    static void SetOtherHeatingEfficiency(OtherHeatingWrapper o, string v) => o.Efficiency = D(v);

    static string OtherHeatingAirFlowCell(int i) => "E99";
    static string GetOtherHeatingAirFlow(OtherHeatingWrapper o) => N(o.AirFlow);
    static void SetOtherHeatingAirFlow(OtherHeatingWrapper o, string v) => o.AirFlow = D(v);

    // Heated room

    static IReadOnlyList<HeatedRoomWrapper> HeatedRoomRows(Be05Model m) =>
        m.HeatedRoom is { } h ? [h] : [];

    /// <summary>
    /// The heated room is a single optional row, matched by position.
    /// </summary>
    static string HeatedRoomRowKey(HeatedRoomWrapper h, int i) => "";

    static string HeatedRoomFirstCell(int i) => "C6";
}
