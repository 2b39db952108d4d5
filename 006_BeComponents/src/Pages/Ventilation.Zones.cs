using BeComponents.Components;
using BeComponents.Services;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Model.Table;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;


namespace BeComponents.Pages;


/// <summary>
/// Ventilation page. It has a general view of the building's ventilation and a per-zone table view that edits the
/// ventilation zones in blocks of up to 12 rows.
/// </summary>
public partial class Ventilation : BePageBase
{
    [Inject] private BuildingValidationService Validation { get; set; } = default!;


    /// <summary>
    /// One ownership instance is shared by all page instances. It is tied to the VENTILATION
    /// component and to the BUILDING has_ventilation flag.
    /// </summary>
    private static readonly IPageOwnership _ownershipStatic =
        new SimplePageOwnership("Ventilation", new[] { "VENTILATION" },
        new[] { (ComponentName: "BUILDING", Flags: "has_ventilation") });

    protected override string PageId => "Ventilation";
    protected override IPageOwnership Ownership => _ownershipStatic;


    private void Changed() => StateHasChanged();

    private async Task OnToggleTableView(bool v)
    {
        // Start the save before re-rendering so the toggle shows at once, then await the save so
        // its failure still surfaces here.
        var save = Settings.SaveVentShowAsTableAsync(v);
        StateHasChanged();
        await save;
    }


    /// <summary>The building's mechanically cooled share.</summary>
    private double CooledShare() => State.Model?.Building?.CoolingFraction ?? 0;

    /// <summary>
    /// The mechanically cooled area, summed over the ventilation zones. If no zone is cooled but the building has a
    /// cooled share, the area of all zones is used.
    /// </summary>
    private double CooledArea(List<VentilationWrapper> zones)
    {
        // Only zones flagged for mechanical cooling count first; a zero result falls through to
        // the share check below.
        var areaCooled = zones.Where(z => z.MechanicalCooling).Sum(z => z.Area);
        if (areaCooled > 0) return areaCooled;
        // Example: zones of 100 and 200 m², none flagged, share 0.3 gives 300; with share 0 it
        // gives 0. An empty list always gives 0.
        return CooledShare() > 0 ? zones.Sum(z => z.Area) : 0;      // sum all zone areas if none cooled
    }


    /// <summary>
    /// Locale-correct printing for a percentage given as a fraction; values between 0 and 1 percent keep one decimal.
    /// </summary>
    private static string PctText(double frac) => (frac * 100.0).ToString(frac * 100.0 > 0 && frac * 100.0 < 1 ? "0.#" : "0",
        BeCulture.Culture);

    /// <summary>Locale-correct printing for an area in m².</summary>
    private static string AreaText(double m2) => m2.ToString("#,##0", BeCulture.Culture);

    /// <summary>
    /// Parses a number under the current culture; throws a <see cref="FormatException"/> on non-numeric input.
    /// </summary>
    private static double ParseD(string s) => NumberText.ParseOrThrow(s, BeCulture.Culture);

    /// <summary>Flags may arrive in several spellings; be lenient on input.</summary>
    private static bool ParseBool(string s)
    {
        // Null becomes empty, so it reads as false. Case and surrounding spaces are ignored.
        s = (s ?? "").Trim().ToLowerInvariant();
        // Any other text, including "no" or "0", yields false; "?" and "x" count as true.
        return s is "true" or "ja" or "yes" or ".t." or "1" or "?" or "x";
    }


    /// <summary>Splits the zones into page blocks of up to 12 rows.</summary>
    private static List<List<VentilationWrapper>> ChunkZones(List<VentilationWrapper> src)
    {
        var blocks = new List<List<VentilationWrapper>>();
        // Example: 25 zones give blocks of 12, 12 and 1. An empty list gives no blocks.
        for (int i = 0; i < src.Count; i += 12)
            blocks.Add(src.GetRange(i, Math.Min(12, src.Count - i)));
        return blocks;
    }


    // ==================================== Table view ====================================

    /// <summary>
    /// The 16-column layout of the zone table. Each numeric cell's setter validates the parsed value via
    /// <see cref="BuildingValidationService.Correct"/>; flag cells show 0 or 1.
    /// </summary>
    private List<TableColumn<VentilationWrapper>> TransferColumns => new()
    {
        new TableColumn<VentilationWrapper>
        {
            // The list is built anew on every access, so the setters always use the current
            // Validation and Loc.
            Header = Loc["TBL_HDR_VENT_NAME"], Kind = TableCellKind.Text,
            Text = x => x.Name, Set = (x, v) => x.Name = v
        },
        new TableColumn<VentilationWrapper>     // AREA
        {
            Header = Loc["TBL_HDR_VENT_AREA"], Kind = TableCellKind.Number,
            NumberFormat = "0.#", Number = x => x.Area,
            Set = (x, v) => x.Area = Validation.Correct(ParseD(v), BuildingLimits.VentArea)
        },
        new TableColumn<VentilationWrapper>     // OCCUPANCY
        {
            Header = Loc["TBL_HDR_VENT_OCC"], Kind = TableCellKind.Number,
            Number = x => x.OccupancyFactor,
            Set = (x, v) => x.OccupancyFactor = Validation.Correct(ParseD(v), BuildingLimits.OccupancyFactor)
        },
        new TableColumn<VentilationWrapper>     // MECH_FLOW
        {
            Header = Loc["TBL_HDR_VENT_MECH_FLOW"], Kind = TableCellKind.Number,
            Number = x => x.MechVentFlow,
            Set = (x, v) => x.MechVentFlow = Validation.Correct(ParseD(v), BuildingLimits.MechVentFlow)
        },
        new TableColumn<VentilationWrapper>     // HR_EFF
        {
            Header = Loc["TBL_HDR_VENT_HR_EFF"], Kind = TableCellKind.Number,
            Number = x => x.HeatRecoveryEff,
            Set = (x, v) => x.HeatRecoveryEff = Validation.Correct(ParseD(v), BuildingLimits.HeatRecoveryEff)
        },
        new TableColumn<VentilationWrapper>     // SUPPLY_TEMP
        {
            Header = Loc["TBL_HDR_VENT_SUPPLY_TEMP"], Kind = TableCellKind.Number,
            NumberFormat = "0.#", Number = x => x.SupplyAirTemp,
            Set = (x, v) => x.SupplyAirTemp = Validation.Correct(ParseD(v), BuildingLimits.SupplyAirTemp)
        },
        new TableColumn<VentilationWrapper>     // INF_OCCUPIED
        {
            Header = Loc["TBL_HDR_VENT_INF_OCC"], Kind = TableCellKind.Number,
            Number = x => x.InfiltrationOccupied,
            Set = (x, v) => x.InfiltrationOccupied = Validation.Correct(ParseD(v), BuildingLimits.Infiltration)
        },
        new TableColumn<VentilationWrapper>     // INF_STANDBY
        {
            Header = Loc["TBL_HDR_VENT_INF_STB"], Kind = TableCellKind.Number,
            Number = x => x.InfiltrationStandby,
            Set = (x, v) => x.InfiltrationStandby = Validation.Correct(ParseD(v), BuildingLimits.InfiltrationStandby)
        },
        new TableColumn<VentilationWrapper>     // SPEC_ELEC
        {
            Header = Loc["TBL_HDR_VENT_SEL"], Kind = TableCellKind.Number,
            Number = x => x.SpecificElectricity,
            Set = (x, v) => x.SpecificElectricity = Validation.Correct(ParseD(v), BuildingLimits.SpecificElectricity)
        },
        new TableColumn<VentilationWrapper>     // MECH_FLOW_DAY
        {
            Header = Loc["TBL_HDR_VENT_DAY_FLOW"], Kind = TableCellKind.Number,
            Number = x => x.MechVentDay,
            Set = (x, v) => x.MechVentDay = Validation.Correct(ParseD(v), BuildingLimits.MechVentFlowDay)
        },
        new TableColumn<VentilationWrapper>     // INF_DAY
        {
            Header = Loc["TBL_HDR_VENT_DAY_INF"], Kind = TableCellKind.Number,
            Number = x => x.InfiltrationDay,
            Set = (x, v) => x.InfiltrationDay = Validation.Correct(ParseD(v), BuildingLimits.InfiltrationDay)
        },
        new TableColumn<VentilationWrapper>     // MECH_FLOW_NIGHT
        {
            Header = Loc["TBL_HDR_VENT_NIGHT_FLOW"], Kind = TableCellKind.Number,
            Number = x => x.MechVentNight,
            Set = (x, v) => x.MechVentNight = Validation.Correct(ParseD(v), BuildingLimits.MechVentFlowNight)
        },
        new TableColumn<VentilationWrapper>     // INF_NIGHT
        {
            Header = Loc["TBL_HDR_VENT_NIGHT_INF"], Kind = TableCellKind.Number,
            Number = x => x.InfiltrationNight,
            Set = (x, v) => x.InfiltrationNight = Validation.Correct(ParseD(v), BuildingLimits.InfiltrationNight)
        },
        new TableColumn<VentilationWrapper>     // ELEC_PREHEAT Flag
        {
            Header = Loc["TBL_HDR_VENT_EL_PREHEAT"], Kind = TableCellKind.Number,
            NumberFormat = "0", Number = x => x.ElectricPreHeat ? 1 : 0,
            Set = (x, v) => x.ElectricPreHeat = ParseBool(v)
        },
        new TableColumn<VentilationWrapper>     // MECH_COOLING Flag
        {
            Header = Loc["TBL_HDR_VENT_MECH_COOLING"], Kind = TableCellKind.Number,
            NumberFormat = "0", Number = x => x.MechanicalCooling ? 1 : 0,
            Set = (x, v) => x.MechanicalCooling = ParseBool(v)
        },
        new TableColumn<VentilationWrapper>     // OVERLAPPING Flag
        {
            Header = Loc["TBL_HDR_VENT_OVERLAPPING"], Kind = TableCellKind.Number,
            NumberFormat = "0", Number = x => x.InclInCoolingFrac ? 0 : 1,
            Set = (x, v) => x.InclInCoolingFrac = !ParseBool(v)
        }
    };

    private void AddVentilated()
    {
        // The change is recorded before the model is altered, and the rebuild comes last so the
        // view reflects the new zone list.
        RecordStructural("BTN_ADD_VENT_ZONE");
        // Model is assumed loaded here; a null model throws.
        State.Model!.AddVentilation(false, true);
        RebuildModel();
    }

    private void DeleteZone(VentilationWrapper vent)
    {
        // Same order as adding: record, remove, rebuild. The rebuild must follow the removal or
        // the table keeps showing the deleted zone.
        RecordStructural("BTN_DELETE_VENT_ZONE");
        State.Model!.RemoveVentilation(vent);
        RebuildModel();
    }

    [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;
}
