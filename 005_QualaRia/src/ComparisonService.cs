/*
 * Reads the numeric workbook cells named by a built-in mapping and compares XML result values
 * against them, returning CSV or HTML text. Every public method first parses BuiltInMapping into a
 * list of ComparisonEntry rows. Some methods then collect the mapped cells into a dictionary keyed
 * "Sheet!Cell" through CollectCells. The others hand the mapping, one or more XmlReader objects
 * and either an ExcelReader or a cached cell dictionary to ComparisonEngine. The diagnostic
 * overloads also return a warning from BuildSheetWarning when no cell could be read, and each
 * ExcelReader is disposed when its method returns.
 */
#pragma warning disable CS8602, CS8625, CS8629
using System;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Text.Json;
using QualaRia.Readers;

namespace QualaRia
{
    /// <summary>
    /// Static entry points with no fields besides the mapping constant, so the methods keep nothing
    /// between calls and can be called in any order.
    /// </summary>
    public class ComparisonService
    {
        /// <summary>
        /// Pipe-separated mapping rows whose columns follow the header line: XML table code, XML
        /// row code, Excel sheet, Excel cell, description and source. Every row points at column Q
        /// of the RESULTAT sheet and names res as its source. Rows are not in cell order:
        /// roomheatingreq_total at Q156 comes before Q153, and the electricwithfactors rows at Q98
        /// to Q102 come after Q362.
        /// </summary>
        private const string BuiltInMapping =
@"# XML Table CODE | XML Row CODE | Excel Sheet | Excel Cell | Description | Source
energydemand | energydemand_heat | RESULTAT | Q81 | Heat demand | res
energydemand | energydemand_electricity | RESULTAT | Q82 | Electricity demand | res
totalenergyfactors | totalenergyfactors_mwh | RESULTAT | Q108 | Samlet energibehov | res
externalheat | externalheat_boiler_district | RESULTAT | Q115 | Boiler/district heat | res
externalheat | externalheat_gas_radiator | RESULTAT | Q116 | Gas radiant heaters | res
externalheat | externalheat_gas_dhw | RESULTAT | Q117 | Gas water heaters | res
externalheat | externalheat_cooling | RESULTAT | Q118 | Cooling | res
externalheat | externalheat_total | RESULTAT | Q119 | Total heat supply | res
externalelectricservice | externalelectricservice_central_heat | RESULTAT | Q127 | Central heating | res
externalelectricservice | externalelectricservice_dhw | RESULTAT | Q128 | Hot water | res
externalelectricservice | externalelectricservice_ventilation | RESULTAT | Q129 | Ventilation | res
externalelectricservice | externalelectricservice_boiler_district | RESULTAT | Q130 | Boiler/DH elec | res
externalelectricservice | externalelectricservice_heat_pump | RESULTAT | Q131 | Heat pump | res
externalelectricservice | externalelectricservice_solar_heat | RESULTAT | Q132 | Solar heat elec | res
externalelectricservice | externalelectricservice_room_heating | RESULTAT | Q133 | Room heating elec | res
externalelectricservice | externalelectricservice_local_el_wh | RESULTAT | Q134 | Dec. el water heaters | res
externalelectricservice | externalelectricservice_cooling | RESULTAT | Q135 | Cooling elec | res
externalelectricservice | externalelectricservice_ot_cooling | RESULTAT | Q136 | Overtemp cooling elec | res
externalelectricservice | externalelectricservice_lighting | RESULTAT | Q137 | Lighting | res
externalelectricservice | externalelectricservice_total | RESULTAT | Q138 | Total building elec | res
externalelectricother | externalelectricother_lighting | RESULTAT | Q143 | Other lighting | res
roomheatingreq | roomheatingreq_total | RESULTAT | Q156 | Total room heating | res
roomheatingreq | roomheatingreq_in_room | RESULTAT | Q153 | In room | res
roomheatingreq | roomheatingreq_heat_coil | RESULTAT | Q154 | Vent heating coils | res
roomheatingreq | roomheatingreq_pipe_loss | RESULTAT | Q155 | Pipe losses | res
hotwaterheatreq | hotwaterheatreq_central_tank | RESULTAT | Q186 | Central DHW | res
hotwaterheatreq | hotwaterheatreq_local_el | RESULTAT | Q187 | Dec el heater | res
hotwaterheatreq | hotwaterheatreq_local_gas | RESULTAT | Q188 | Dec gas heater | res
hotwaterheatreq | hotwaterheatreq_heating_total | RESULTAT | Q189 | Total DHW heating | res
hotwaterheatreq | hotwaterheatreq_loss_central_tank | RESULTAT | Q191 | Central DHW losses | res
hotwaterheatreq | hotwaterheatreq_loss_pipe | RESULTAT | Q193 | DHW pipe losses | res
hotwaterheatreq | hotwaterheatreq_total_loss | RESULTAT | Q196 | Total DHW losses | res
hotwaterheatreq | hotwaterheatreq_total | RESULTAT | Q198 | Total hot water | res
electricheating | electricheating_direct | RESULTAT | Q216 | Direct room heating | res
electricheating | electricheating_pumps | RESULTAT | Q217 | Pumps | res
electricheating | electricheating_total | RESULTAT | Q218 | Total heating elec | res
electrichotwater | electrichotwater_central_tank | RESULTAT | Q225 | El central DHW | res
electrichotwater | electrichotwater_trace_pipes | RESULTAT | Q226 | El tracing | res
electrichotwater | electrichotwater_pipes_charging | RESULTAT | Q227 | Charging pump | res
electrichotwater | electrichotwater_pipes_circulation | RESULTAT | Q228 | Circulation pump | res
electrichotwater | electrichotwater_total | RESULTAT | Q229 | Total DHW elec | res
electricventilation | electricventilation_ht_coil | RESULTAT | Q236 | Heating coils | res
electricventilation | electricventilation_fans | RESULTAT | Q237 | Fans | res
electricventilation | electricventilation_total | RESULTAT | Q238 | Total vent elec | res
boilerheat | boilerheat_performance | RESULTAT | Q246 | Boiler output | res
boilerheat | boilerheat_consumption | RESULTAT | Q247 | Boiler consumption | res
boilerheat | boilerheat_useful_loss | RESULTAT | Q248 | Usable heat loss | res
boilerelectric | boilerelectric_burner | RESULTAT | Q253 | Burner elec | res
boilerelectric | boilerelectric_automatics | RESULTAT | Q254 | Control elec | res
boilerelectric | boilerelectric_total | RESULTAT | Q255 | Total boiler elec | res
heatpumpheat | heatpumpheat_performance_room | RESULTAT | Q263 | HP output room | res
heatpumpheat | heatpumpheat_performance_dhw | RESULTAT | Q264 | HP output DHW | res
heatpumpheat | heatpumpheat_total | RESULTAT | Q265 | HP total output | res
heatpumpelectric | heatpumpelectric_room_heat | RESULTAT | Q281 | HP elec room | res
heatpumpelectric | heatpumpelectric_room_heat_stb | RESULTAT | Q282 | HP standby room | res
heatpumpelectric | heatpumpelectric_dhw | RESULTAT | Q283 | HP elec DHW | res
heatpumpelectric | heatpumpelectric_dhw_stb | RESULTAT | Q284 | HP standby DHW | res
heatpumpelectric | heatpumpelectric_total | RESULTAT | Q285 | HP total elec | res
solarcollectorheat | solarcollectorheat_performance_room | RESULTAT | Q293 | Solar output room | res
solarcollectorheat | solarcollectorheat_performance_dhw | RESULTAT | Q294 | Solar output DHW | res
solarcollectorheat | solarcollectorheat_total | RESULTAT | Q295 | Solar total output | res
solarcollectorelectric | solarcollectorelectric_pump | RESULTAT | Q303 | Solar pump | res
solarcollectorelectric | solarcollectorelectric_automatics | RESULTAT | Q304 | Solar control | res
solarcollectorelectric | solarcollectorelectric_total | RESULTAT | Q305 | Solar total elec | res
lightingreq | lightingreq_general | RESULTAT | Q313 | General lighting use | res
lightingreq | lightingreq_general_stb | RESULTAT | Q314 | General lighting standby | res
lightingreq | lightingreq_work | RESULTAT | Q315 | Work lighting | res
lightingreq | lightingreq_total | RESULTAT | Q316 | Total building lighting | res
lightingother | lightingother_service | RESULTAT | Q321 | Other lighting use | res
lightingother | lightingother_night | RESULTAT | Q322 | Night lighting | res
lightingother | lightingother_parking | RESULTAT | Q323 | Parking lighting | res
lightingother | lightingother_outdoor | RESULTAT | Q324 | Outdoor lighting | res
lightingother | lightingother_total | RESULTAT | Q325 | Total other lighting | res
appliances | appliances_equipment | RESULTAT | Q332 | Appliances use | res
appliances | appliances_night | RESULTAT | Q333 | Appliances night | res
appliances | appliances_service | RESULTAT | Q334 | Special appliances use | res
appliances | appliances_always | RESULTAT | Q335 | Special appliances always | res
appliances | appliances_total | RESULTAT | Q336 | Total appliances | res
electricprofile | electricprofile_room_heat | RESULTAT | Q343 | Room heating profile | res
electricprofile | electricprofile_solar | RESULTAT | Q344 | Solar heat profile | res
electricprofile | electricprofile_lighting | RESULTAT | Q345 | General lighting profile | res
electricprofile | electricprofile_cooling | RESULTAT | Q346 | Cooling profile | res
electricprofile | electricprofile_bld_in_use | RESULTAT | Q347 | Building use hours | res
electricprofile | electricprofile_bld_outside | RESULTAT | Q348 | Building outside hours | res
electricprofile | electricprofile_bld_constant | RESULTAT | Q349 | Building constant | res
electricprofile | electricprofile_other_in_use | RESULTAT | Q350 | Other el use hours | res
electricprofile | electricprofile_other_outside | RESULTAT | Q351 | Other el outside hours | res
electricprofile | electricprofile_other_constant | RESULTAT | Q352 | Other el constant | res
electricprofile | electricprofile_outdoor | RESULTAT | Q353 | Outdoor lights profile | res
electricprofile | electricprofile_bld_total | RESULTAT | Q355 | Building total | res
electricprofile | electricprofile_other_total | RESULTAT | Q356 | Other el total | res
electricprofile | electricprofile_total | RESULTAT | Q357 | Total el profile | res
electricprofileperm2 | electricprofileperm2_bld_total | RESULTAT | Q360 | Building total kWh/m2 | res
electricprofileperm2 | electricprofileperm2_other_total | RESULTAT | Q361 | Other el total kWh/m2 | res
electricprofileperm2 | electricprofileperm2_total | RESULTAT | Q362 | Total el profile kWh/m2 | res
electricwithfactors | electricwithfactors_from_grid | RESULTAT | Q98 | Building from grid (factored) | res
electricwithfactors | electricwithfactors_from_ve | RESULTAT | Q99 | Building from RE (factored) | res
electricwithfactors | electricwithfactors_ve_to_other_offset | RESULTAT | Q100 | RE to other (deducted) | res
electricwithfactors | electricwithfactors_ve_to_grid_offset | RESULTAT | Q101 | RE to grid (deducted) | res
electricwithfactors | electricwithfactors_resulting | RESULTAT | Q102 | Resulting energy | res
pvkwh | pvkwh_solar_output | RESULTAT | Q369 | Solar panel output | res
pvkwh | pvkwh_wind_output | RESULTAT | Q370 | Wind turbine output | res
pvkwh | pvkwh_ve_total | RESULTAT | Q371 | Total RE output | res
pvkwh | pvkwh_to_building | RESULTAT | Q372 | RE to building | res
pvkwh | pvkwh_to_building_direct | RESULTAT | Q373 | RE direct to building | res
pvkwh | pvkwh_to_building_via_battery | RESULTAT | Q374 | RE via battery to building | res
pvkwh | pvkwh_to_other | RESULTAT | Q375 | RE to other | res
pvkwh | pvkwh_to_grid | RESULTAT | Q378 | RE to grid | res
pvkwhperm2 | pvkwhperm2_solar_output | RESULTAT | Q381 | Solar output kWh/m2 | res
pvkwhperm2 | pvkwhperm2_wind_output | RESULTAT | Q382 | Wind output kWh/m2 | res
pvkwhperm2 | pvkwhperm2_ve_total | RESULTAT | Q383 | Total RE output kWh/m2 | res
pvkwhperm2 | pvkwhperm2_to_building | RESULTAT | Q384 | RE to building kWh/m2 | res
pvkwhperm2 | pvkwhperm2_to_other | RESULTAT | Q385 | RE to other kWh/m2 | res
pvkwhperm2 | pvkwhperm2_to_grid | RESULTAT | Q386 | RE to grid kWh/m2 | res
pvfactor | pvfactor_to_building | RESULTAT | Q389 | RE to building factor | res
pvfactor | pvfactor_to_other | RESULTAT | Q390 | RE to other factor | res
heatdemand | heatdemand_heat_loss | RESULTAT | Q396 | Heat loss | res
heatdemand | heatdemand_solar_gain | RESULTAT | Q397 | Solar gain | res
heatdemand | heatdemand_internal_gains | RESULTAT | Q398 | Internal gain | res
heatdemand | heatdemand_pipe_gains | RESULTAT | Q399 | From pipes and DHW | res
heatdemand | heatdemand_total_gains | RESULTAT | Q400 | Total gain | res
heatdemand | heatdemand_util_factor | RESULTAT | Q404 | Utilization factor | res
heatdemand | heatdemand_heat_req | RESULTAT | Q408 | Heat demand | res
heatdemand | heatdemand_vent_heat | RESULTAT | Q409 | Heating in vent coil | res
heatdemand | heatdemand_net_heat | RESULTAT | Q410 | Net room heating | res
mechcooling | mechcooling_mwh | RESULTAT | Q416 | Mechanical cooling net (VaKo_bal) | res
mechcooling | mechcooling_kwh_per_m2 | RESULTAT | Q417 | Mech cooling kWh/m2 | res
summercomfort | summercomfort_solar_gain | RESULTAT | Q426 | Solar gain through windows kWh/m2 (year sum) | res
summercomfort | summercomfort_solar_max | RESULTAT | Q427 | Solar gain max W/m2 (year max) | res
summercomfort | summercomfort_temp_max | RESULTAT | Q429 | Room temp max °C (year max) | res
summercomfort | summercomfort_temp_mean | RESULTAT | Q430 | Room temp mean °C (year mean) | res
summercomfort | summercomfort_temp_min | RESULTAT | Q431 | Room temp min °C (year min) | res
summercomfort | summercomfort_h25 | RESULTAT | Q433 | Hours room temp > 25 °C (year sum) | res
summercomfort | summercomfort_h26 | RESULTAT | Q434 | Hours room temp > 26 °C (year sum) | res
summercomfort | summercomfort_h27 | RESULTAT | Q435 | Hours room temp > 27 °C (year sum) | res
summercomfort | summercomfort_h28 | RESULTAT | Q436 | Hours room temp > 28 °C (year sum) | res
";

        /// <summary>
        /// Reads every mapped cell from the workbook at the given path and pairs the dictionary
        /// with a warning, which is null whenever at least one numeric cell was found. The reader
        /// stays open until both CollectCells and BuildSheetWarning have run, because the warning
        /// asks the same reader for its sheet names.
        /// </summary>
        public static (Dictionary<string, double> cells, string warning) ReadAllMappedCellsWithDiagnostics(string excelPath)
        {
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);
            using var reader = new ExcelReader(excelPath);
            var cells = CollectCells(mapping, reader);
            var warning = BuildSheetWarning(mapping, reader, cells);
            return (cells, warning);
        }

        /// <summary>
        /// Same steps as the path overload, but the workbook comes from a stream the caller
        /// supplies.
        /// </summary>
        public static (Dictionary<string, double> cells, string warning) ReadAllMappedCellsWithDiagnostics(Stream stream)
        {
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);
            using var reader = new ExcelReader(stream);
            var cells = CollectCells(mapping, reader);
            var warning = BuildSheetWarning(mapping, reader, cells);
            return (cells, warning);
        }

        /// <summary>
        /// Builds a message only when nothing was read; if the dictionary holds any value it
        /// returns null at once. Otherwise it works out which mapping sheets are absent from the
        /// workbook and words one of two Danish messages. Both messages end with the workbook's own
        /// sheet names joined by commas, so the user sees what the file actually contains.
        /// </summary>
        private static string? BuildSheetWarning(
            List<QualaRia.Models.ComparisonEntry> mapping,
            ExcelReader reader,
            Dictionary<string, double> values)
        {
            if (values.Count > 0) return null;

            // A case-insensitive Distinct makes RESULTAT and resultat count as one expected sheet,
            // so each missing sheet is reported once.
            var expectedSheets = mapping.Select(e => e.ExcelSheet).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var actualSheets   = reader.GetSheetNames();
            // A sheet counts as present when any workbook sheet name contains it as a substring,
            // ignoring case. An expected RESULTAT is therefore found in a workbook whose sheet is
            // called RESULTAT (2), but not in one whose sheet is called RES.
            var missing = expectedSheets
                .Where(s => !actualSheets.Any(a => a.Contains(s, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // All sheets were found yet no cell yielded a number. The message says the sheets
            // exist but their cells held no numeric values, which points at the cell contents
            // rather than the sheet names.
            if (missing.Count == 0)
                return $"Ingen celler blev aflæst. Fanebladene blev fundet, men cellerne havde ikke numeriske værdier. " +
                       $"Fundne faner: {string.Join(", ", actualSheets)}.";

            // At least one expected sheet matched nothing, so the message lists those sheet names
            // first.
            return $"Ingen celler blev aflæst. Forventede faner der mangler: {string.Join(", ", missing)}. " +
                   $"Filer i projektmappen: {string.Join(", ", actualSheets)}.";
        }

        /// <summary>
        /// Same collection as the diagnostic overload but without the warning. An empty dictionary
        /// therefore cannot tell a missing sheet apart from non-numeric cells.
        /// </summary>
        public static Dictionary<string, double> ReadAllMappedCells(string excelPath)
        {
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);

            // Read ALL listed cells regardless of comparison type — no filtering

            using var reader = new ExcelReader(excelPath);
            return CollectCells(mapping, reader);
        }

        /// <summary>
        /// Stream variant of the path overload, with the same unfiltered collection.
        /// </summary>
        public static Dictionary<string, double> ReadAllMappedCells(Stream stream)
        {
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);
            using var reader = new ExcelReader(stream);
            return CollectCells(mapping, reader);
        }

        /// <summary>
        /// Looks up each mapping row's sheet and cell and stores only the cells that yield a value,
        /// under a key such as RESULTAT!Q81. Cells without a value are left out rather than stored
        /// as zero, so callers must treat an absent key as unread. Keys compare case-insensitively,
        /// and if two rows named the same sheet and cell the later row would overwrite the earlier.
        /// </summary>
        private static Dictionary<string, double> CollectCells(
            List<QualaRia.Models.ComparisonEntry> mapping,
            ExcelReader reader)
        {
            var values = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in mapping)
            {
                // GetCellValue returns a nullable number, and only a non-null result reaches the
                // dictionary.
                var val = reader.GetCellValue(entry.ExcelSheet, entry.ExcelCell);
                if (val.HasValue)
                    values[$"{entry.ExcelSheet}!{entry.ExcelCell}"] = val.Value;
            }
            return values;
        }

        // ── Comparison mode: compare XML res against cached Excel values ──────

        /// <summary>
        /// Compare XML res results against cached values from Excel.
        /// </summary>
        public static string CompareXmlToCachedExcel(
            Dictionary<string, double> cachedCells,
            string xmlResContent)
        {
            // No sheet override is applied here, unlike CompareXmlToExcel, so the entries keep the
            // sheet names from the mapping text. Dictionaries built by CollectCells from that same
            // unmodified mapping use the same Sheet!Cell form.
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);
            // Only the res source is registered, and every row of BuiltInMapping names res as its
            // source.
            var xmlReaders = new Dictionary<string, QualaRia.Readers.XmlReader>(StringComparer.OrdinalIgnoreCase)
            {
                ["res"] = new QualaRia.Readers.XmlReader(xmlResContent)
            };

            // The engine gets the cached dictionary instead of an ExcelReader, so no workbook is
            // opened and the output is always CSV.
            var engine  = new QualaRia.Engine.ComparisonEngine(mapping);
            var results = engine.Compare(xmlReaders, cachedCells);
            return QualaRia.Engine.ComparisonEngine.GenerateCsv(results);
        }

        /// <summary>
        /// Compare XML res results against a user-provided Excel file (reference).
        /// </summary>
        public static string CompareXmlToExcel(
            string excelPath,
            string xmlResContent,
            string excelSheetName = "RESULTAT")
        {
            // Every entry's sheet is replaced by excelSheetName before the engine runs, so all
            // mapped cells are read from that one sheet. With the default RESULTAT this leaves the
            // mapping as written.
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);
            foreach (var entry in mapping)
                entry.ExcelSheet = excelSheetName;

            // The XML content is passed as a string rather than a path, and only the res source is
            // available.
            var xmlReaders = new Dictionary<string, QualaRia.Readers.XmlReader>(StringComparer.OrdinalIgnoreCase)
            {
                ["res"] = new QualaRia.Readers.XmlReader(xmlResContent)
            };

            // Declared with using var, the reader stays open through Compare and GenerateCsv and
            // is disposed only when the method returns.
            using var reader = new ExcelReader(excelPath);
            var engine  = new QualaRia.Engine.ComparisonEngine(mapping);
            // This Compare overload takes the open ExcelReader itself, whereas
            // CompareXmlToCachedExcel passes a dictionary of already-read cells.
            var results = engine.Compare(xmlReaders, reader);
            return QualaRia.Engine.ComparisonEngine.GenerateCsv(results);
        }

        // ── 3-way comparison: Excel + res + key + model ───────────────────────

        /// <summary>
        /// Full 3-way comparison: Excel file against up to three XML result files.
        /// Returns a CSV or HTML string.
        /// </summary>
        public static string FullCompare(
            string  excelPath,
            string? xmlResPath    = null,
            string? xmlKeyPath    = null,
            string? xmlModelPath  = null,
            string  excelSheetName = "RESULTAT",
            string  format         = "csv")   // "csv" or "html"
        {
            // Load built-in mapping
            var mapping = QualaRia.Mapping.MappingLoader.LoadMappingFromString(BuiltInMapping);

            // Override Excel sheet name if caller specified one
            foreach (var entry in mapping)
                entry.ExcelSheet = excelSheetName;

            // Build XML reader dictionary — only include files that exist
            var xmlReaders = new Dictionary<string, QualaRia.Readers.XmlReader>(StringComparer.OrdinalIgnoreCase);

            // A path that is null, empty or not an existing file is skipped without error, so the
            // engine may get one, two, three or no readers. Compare is still called when none were
            // added.
            if (!string.IsNullOrEmpty(xmlResPath) && File.Exists(xmlResPath))
                xmlReaders["res"]   = QualaRia.Readers.XmlReader.FromFile(xmlResPath);

            // Registered under key, which the dictionary matches regardless of case.
            if (!string.IsNullOrEmpty(xmlKeyPath) && File.Exists(xmlKeyPath))
                xmlReaders["key"]   = QualaRia.Readers.XmlReader.FromFile(xmlKeyPath);

            // Registered under model; each of the three checks is independent, so any combination
            // of files may be present.
            if (!string.IsNullOrEmpty(xmlModelPath) && File.Exists(xmlModelPath))
                xmlReaders["model"] = QualaRia.Readers.XmlReader.FromFile(xmlModelPath);

            // Open Excel
            using var reader = new ExcelReader(excelPath);

            // Run comparison
            var engine  = new QualaRia.Engine.ComparisonEngine(mapping);
            // Unlike the XML paths, excelPath is not checked beforehand, so a missing workbook is
            // left to ExcelReader when it is constructed.
            var results = engine.Compare(xmlReaders, reader);

            // The format is lowered before the test, so HTML or Html also select HTML output, and
            // any other string, including csv, produces CSV.
            return format.ToLower() == "html"
                ? QualaRia.Engine.ComparisonEngine.GenerateHtml(results)
                : QualaRia.Engine.ComparisonEngine.GenerateCsv(results);
        }
    }
}
