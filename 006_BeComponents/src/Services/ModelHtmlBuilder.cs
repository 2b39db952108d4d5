/*
 * Turns an energy model into a read-only HTML report in which every value is formatted and
 * localized. Build wraps the fragment from BuildBody in a complete page. BuildBody writes a style
 * block, a meta line and a heading, then calls a fixed series of section renderers into one shared
 * StringBuilder. Each renderer writes either two-column key/value tables or multi-column data
 * tables through small helpers that open, fill and close the table markup, so every Start call
 * must be paired with its End call. Numbers go through N and text goes through L, Up or Esc, and
 * all of them use the culture from Ui.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using FenbeVan.Model;
using BeLocalize;

using Microsoft.Extensions.Localization;

namespace BeComponents.Services
{
    /// <summary>
    /// Renders a Be05Model to a read-only HTML report.
    /// </summary>
    public static class ModelHtmlBuilder
    {
        /// <summary>
        /// Eight compass labels, one for each 45° sector, starting at 0° and running clockwise.
        /// OrientLabel indexes into this array with 0..7.
        /// </summary>
        private static readonly string[] OrientLabels = ["N", "NØ", "Ø", "SØ", "S", "SV", "V", "NV"];
        /// <summary>
        /// Expression-bodied, so BeCulture.Culture is read again on every access rather than
        /// captured once. Every number and date in one report uses whatever culture is current
        /// while it is being built.
        /// </summary>
        private static CultureInfo Ui => BeCulture.Culture;

        /// <summary>
        /// Escapes the model name for the title and places the BuildBody fragment inside body.
        /// isDark only chooses which embedded style block is used.
        /// </summary>
        public static string Build(Be05Model model, IStringLocalizer<SharedResources> loc, bool isDark = false)
            => $"<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n<meta name=\"generator\" content=\"Be26\">\n<title>{Esc(model.Name)}</title>\n</head>\n<body>\n{BuildBody(model, loc, isDark)}\n</body>\n</html>";

        /// <summary>
        /// The returned fragment begins with its own style element and one wrapping div. It can
        /// therefore be embedded in another page without Build, and the styles stay scoped to that
        /// div.
        /// </summary>
        public static string BuildBody(Be05Model model, IStringLocalizer<SharedResources> loc, bool isDark = false)
        {
            StringBuilder b = new();
            b.Append(isDark ? StyleDark : StyleLight);
            b.Append(@"<div class=""be-model-doc"">");
            // The date is DateTime.Now at build time, so two builds of the same model can differ.
            // The pattern is fixed, but its ':' separator comes from the Ui culture.
            b.Append($@"<div class=""meta""><div>{Esc(loc["DOC_META_MODEL"])} {Esc(model.Name)}</div><div>{Esc(loc["DOC_META_DATE"])} {DateTime.Now.ToString("dd.MM.yyyy HH:mm", Ui)}</div></div>");
            b.Append($"<h1>{Esc(model.Name)}</h1>");

            // These five sections read only the building object. They are skipped together when
            // Building is not a BuildingWrapper, and the sections after this block still render.
            if (model.Building is BuildingWrapper bld)
            {
                BuildingSection(b, loc, bld);
                CalcConditionSection(b, loc, bld);
                SupplySection(b, loc, bld);
                SetpointsSection(b, loc, bld);
                DesignTempSection(b, loc, bld);
            }
            // The order of these calls is the order of the report. Each renderer decides for
            // itself whether it writes anything, which it does by returning early on a null object
            // or an empty list, or by looping over zero items.
            OpaqueSection(b, loc, model);
            ColdBridgeSection(b, loc, model);
            WindowsSection(b, loc, model);
            ShadingSection(b, loc, model);
            VentilationSection(b, loc, model);
            UsageSection(b, loc, model);
            LightingSection(b, loc, model);
            OtherElectricitySection(b, loc, model);
            CoolingSection(b, loc, model);
            HeatDistributionSection(b, loc, model);
            DhwSection(b, loc, model);
            WaterHeaterSection(b, loc, model);
            BoilerSection(b, loc, model);
            DistrictExchangerSection(b, loc, model);
            OtherHeatingSection(b, loc, model);
            SolarCollectorSection(b, loc, model);
            HeatPumpSection(b, loc, model);
            PvSection(b, loc, model);
            WindMillSection(b, loc, model);
            BatterySection(b, loc, model);

            // Closes the be-model-doc div opened near the top, which contains every section.
            b.Append("</div>");
            return b.ToString();
        }

        // ── Section renderers ────────────────────────────────────────────
        private static void BuildingSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, BuildingWrapper b)
        {
            // Always rendered when a building exists. Each value is formatted with a fixed number
            // of decimals and a unit suffix is added after formatting.
            Kv2Start(sb, loc["DOC_SEC_BUILDING"]);
            Kv(sb, loc["DOC_BLD_TYPE"], BuildingTypeLabel(loc, b.BuildingType));
            Kv(sb, loc["DOC_BLD_ROTATION"], N(b.Rotation, 1) + " °");
            Kv(sb, loc["DOC_BLD_HEATEDAREA"], N(b.HeatedArea, 1) + " m²");
            Kv(sb, loc["DOC_BLD_BASEMENT"], N(b.HeatedBasement, 1) + " m²");
            Kv(sb, loc["DOC_BLD_OTHERAREA"], N(b.OtherArea, 1) + " m²");
            Kv(sb, loc["DOC_BLD_GROSS"], N(b.GrossArea, 1) + " m²");
            Kv(sb, loc["DOC_BLD_HEATCAP"], N(b.HeatCapacity, 1) + " Wh/K·m²");
            // Dwellings is formatted through ToString(Ui) rather than N, so it prints with no
            // forced decimals.
            Kv(sb, loc["DOC_BLD_DWELLINGS"], b.Dwellings.ToString(Ui));
            Kv(sb, loc["DOC_BLD_USAGEHOURS"], N(b.UsageHoursPerWeek, 0));
            // Start and end hours are concatenated with their default ToString, not through N or
            // Ui.
            Kv(sb, loc["DOC_BLD_USAGETIME"], b.StartHour + " – " + b.EndHour);
            Kv2End(sb);
        }

        private static void CalcConditionSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, BuildingWrapper b)
        {
            Kv2Start(sb, loc["DOC_SEC_CALC"]);
            // The condition code becomes a localized label through CalcConditionLabel, and unknown
            // codes appear with their dots trimmed.
            Kv(sb, loc["DOC_SEC_CALC"], CalcConditionLabel(loc, b.CalcCondition));
            Kv(sb, loc["DOC_CALC_FRAME"], N(b.EnergyFrameCorrection, 1) + " kWh/m² år");
            Kv2End(sb);
        }

        private static void SupplySection(StringBuilder sb, IStringLocalizer<SharedResources> loc, BuildingWrapper b)
        {
            Kv2Start(sb, loc["DOC_SEC_SUPPLY"]);
            // The first row maps the supply code. The remaining rows are yes/no flags taken from
            // the building.
            Kv(sb, loc["DOC_SUP_BASIC"], SupplyLabel(loc, b.HeatSupply));
            Kv(sb, loc["DOC_SUP_ELPANEL"], YesNo(loc, b.SupplementaryHeating));
            Kv(sb, loc["DOC_SUP_OVEN"], YesNo(loc, b.SupplementaryOven));
            Kv(sb, loc["DOC_SEC_SOLAR"], YesNo(loc, b.SolarCollector));
            Kv(sb, loc["DOC_SEC_HEATPUMP"], YesNo(loc, b.HeatPump));
            Kv(sb, loc["DOC_SEC_PV"], YesNo(loc, b.PvPanel));
            Kv(sb, loc["DOC_SEC_WIND"], YesNo(loc, b.Windmill));
            Kv(sb, loc["DOC_SEC_BATTERY"], YesNo(loc, b.Battery));
            // Cooling has no boolean of its own here. It shows yes only when CoolingFraction is
            // above zero, so a fraction of 0 or below shows no.
            Kv(sb, loc["DOC_SEC_COOLING"], YesNo(loc, b.CoolingFraction > 0));
            Kv2End(sb);
        }

        private static void SetpointsSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, BuildingWrapper b)
        {
            Kv2Start(sb, loc["DOC_SEC_SETPOINTS"]);
            Kv(sb, loc["DOC_SP_HEATING"], N(b.HeatingSetpoint, 1) + " °C");
            Kv(sb, loc["DOC_SP_WANTED"], N(b.OverheatSetpoint, 1) + " °C");
            Kv(sb, loc["DOC_SP_NATVENT"], N(b.NatVentSetpoint, 1) + " °C");
            Kv(sb, loc["DOC_SEC_COOLING"], N(b.CoolingSetpoint, 1) + " °C");
            Kv(sb, loc["DOC_SP_STORE"], N(b.StoreHeatingSetpoint, 1) + " °C");
            Kv2End(sb);
        }

        private static void DesignTempSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, BuildingWrapper b)
        {
            Kv2Start(sb, loc["DOC_SEC_DIMTEMP"]);
            Kv(sb, loc["DOC_DT_ROOM"], N(b.DesignRoomTemp, 1) + " °C");
            Kv(sb, loc["DOC_DT_OUTDOOR"], N(b.OutdoorDesignTemp, 1) + " °C");
            Kv(sb, loc["DOC_DT_STORE"], N(b.DesignStoreTemp, 1) + " °C");
            Kv2End(sb);
        }

        private static void OpaqueSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // The whole table, totals row included, is omitted when there are no opaque elements.
            if (model.OpaqueElements.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_OPAQUE"], loc["DOC_COL_COMPONENT"], loc["DOC_COL_AREA"], loc["DOC_COL_U"], loc["DOC_COL_B"], loc["DOC_COL_HT"]);
            foreach (OpaqueConstructWrapper o in model.OpaqueElements)
                Row(sb, L(o.Name), N(o.Area, 1), N(o.UValue, 2), N(o.BFactor, 3), N(o.HtWK(), 2));
            // Only area and Ht are summed, because per-element U and b values cannot be added;
            // their total cells show "-". HtWK() is evaluated again for the sum, apart from the
            // value shown in the rows.
            TotalRow(sb, loc["DOC_TOTAL"], N(model.OpaqueElements.Sum(x => x.Area), 1), "-", "-", N(model.OpaqueElements.Sum(x => x.HtWK()), 2));
            TableEnd(sb);
        }

        private static void ColdBridgeSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            if (model.ColdBridges.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_COLDBRIDGE"], loc["DOC_COL_COMPONENT"], loc["DOC_COL_LENGTH"], loc["DOC_COL_PSI"], loc["DOC_COL_B"], loc["DOC_COL_HT"]);
            foreach (ColdBridgeWrapper c in model.ColdBridges)
                Row(sb, L(c.Name), N(c.Length, 1), N(c.PsiValue, 2), N(c.BFactor, 3), N(c.HtWK(), 2));
            // Same layout as the opaque table. Length and Ht are totalled, while psi and b show
            // "-".
            TotalRow(sb, loc["DOC_TOTAL"], N(model.ColdBridges.Sum(x => x.Length), 1), "-", "-", N(model.ColdBridges.Sum(x => x.HtWK()), 2));
            TableEnd(sb);
        }

        private static void WindowsSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            if (model.Windows.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_WINDOWS"], loc["DOC_COL_COMPONENT"], loc["DOC_COL_COUNT"], loc["DOC_COL_ORIENT"], loc["DOC_COL_SLOPE"], loc["DOC_COL_AREA"],
                loc["DOC_COL_U"], loc["DOC_COL_B"], loc["DOC_COL_FF"], loc["DOC_COL_G"], loc["DOC_COL_FC"]);
            foreach (TranspConstructWrapper w in model.Windows)
                Row(sb, L(w.Name), w.Count.ToString(Ui), N(w.OrientationDegrees, 0) + " (" + OrientLabel(w.OrientationDegrees) + ")", N(w.Slope, 0), N(w.TotalArea(), 1),
                    N(w.UValue, 2), N(w.BFactor, 3), N(w.FrameFactor, 2), N(w.GValue, 2), N(w.ShadingFactor, 2));
            // The count total is an integer sum of Count, and the area total sums TotalArea() for
            // each window. The other eight columns get "-" so the cell count matches the eleven
            // headers.
            TotalRow(sb, loc["DOC_TOTAL"], model.Windows.Sum(x => x.Count).ToString(Ui), "-", "-", N(model.Windows.Sum(x => x.TotalArea()), 1), "-", "-", "-", "-", "-");
            TableEnd(sb);
        }

        private static void ShadingSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            if (model.Shadings.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_SHADING"], loc["DOC_COL_DESC"], loc["DOC_COL_HORIZON"], loc["DOC_COL_OVERHANG"], loc["DOC_COL_LEFT"], loc["DOC_COL_RIGHT"], loc["DOC_COL_OPENING"]);
            foreach (ShadingWrapper s in model.Shadings)
                Row(sb, L(s.Name), N(s.Horizon, 0), N(s.Overhang, 0), N(s.SidefinLeft, 0), N(s.SidefinRight, 0), N(s.Opening, 0));
            TableEnd(sb);
        }

        private static void VentilationSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            if (model.Ventilations.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_VENT"], loc["DOC_COL_ZONE"], loc["DOC_COL_AREA"], loc["DOC_COL_FO"], loc["DOC_COL_QM_WINTER"], loc["DOC_COL_NVGV"], loc["DOC_COL_TI"], loc["DOC_COL_QM_SUMMER"], loc["DOC_COL_QM_NIGHT"], loc["DOC_COL_SEL"]);
            foreach (VentilationWrapper v in model.Ventilations)
                Row(sb, L(v.Name), N(v.Area, 1), N(v.OccupancyFactor, 2), N(v.MechVentFlow, 2), N(v.HeatRecoveryEff, 2), N(v.SupplyAirTemp, 1), N(v.MechVentDay, 2), N(v.MechVentNight, 2), N(v.SpecificElectricity, 1));
            // These totals are area-weighted sums, not plain sums. A zone of 100 m² with occupancy
            // factor 0.8 adds 80 to the first total, so the Area column's total is Σ area·factor.
            // The flow totals work the same way: Σ area·flow for the winter flow, and for the day
            // and night flows.
            TotalRow(sb, loc["DOC_VENT_TOTAL"], N(model.Ventilations.Sum(x => x.Area * x.OccupancyFactor), 1), "-", N(model.Ventilations.Sum(x => x.Area * x.MechVentFlow), 1), "-", "-",
                N(model.Ventilations.Sum(x => x.Area * x.MechVentDay), 1), N(model.Ventilations.Sum(x => x.Area * x.MechVentNight), 1), "-");
            TableEnd(sb);
        }

        private static void UsageSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            UsageWrapper? u = model.Usage;
            // Skipped when there is no usage object or when it has no loads.
            // OtherElectricitySection below needs only the usage object, so it can still render
            // without this table.
            if (u is null || u.Loads.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_USAGE"], loc["DOC_COL_ZONE"], loc["DOC_COL_AREA"], loc["DOC_COL_PERSONS"], loc["DOC_COL_APP_DAY"], loc["DOC_COL_APP_NIGHT"]);
            foreach (UsageLoadWrapper l in u.Loads)
                Row(sb, L(l.Name), N(l.Area, 1), N(l.OccupantGain, 1), N(l.EquipmentGainDay, 1), N(l.EquipmentGainNight, 1));
            TotalRow(sb, loc["DOC_TOTAL"], N(u.Loads.Sum(x => x.Area), 1), "-", "-", "-");
            TableEnd(sb);
        }

        private static void LightingSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            LightingWrapper? lgt = model.Lighting;
            if (lgt is null || lgt.Loads.Count == 0) return;
            TableStart(sb, loc["DOC_SEC_LIGHTING"], loc["DOC_COL_ZONE"], loc["DOC_COL_AREA"], loc["DOC_COL_GEN_MIN"], loc["DOC_COL_GEN_MAX"], loc["DOC_COL_LUX"], loc["DOC_COL_DF"],
                loc["DOC_COL_CONTROL"], loc["DOC_COL_FO"], loc["DOC_COL_WORK"], loc["DOC_COL_OTHERW"], loc["DOC_COL_STANDBY"], loc["DOC_COL_NIGHTW"]);
            foreach (LightLoadWrapper l in lgt.Loads)
                Row(sb, L(l.Name), N(l.Area, 1), N(l.IlluminanceMin, 1), N(l.IlluminanceMax, 1), N(l.IlluminanceSetpoint, 0), N(l.DaylightFactor, 2),
                    Esc(ControlLabel(loc, l.ControlType)), N(l.OccupancyFactor, 2), N(l.TaskLighting, 1), N(l.OtherLighting, 1), N(l.StandbyPower, 1), N(l.NightLighting, 1));
            // Only area is totalled. The eleven other data columns get "-" so the row lines up
            // with the twelve headers.
            TotalRow(sb, loc["DOC_TOTAL"], N(lgt.Loads.Sum(x => x.Area), 1), "-", "-", "-", "-", "-", "-", "-", "-", "-", "-");
            TableEnd(sb);
        }

        private static void OtherElectricitySection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            UsageWrapper? u = model.Usage;
            // Rendered whenever Usage exists, even with zero loads.
            if (u is null) return;
            Kv2Start(sb, loc["DOC_SEC_OTHEREL"]);
            Kv(sb, loc["DOC_OEL_USE"], N(u.ApplianceUse, 1) + " W");
            Kv(sb, loc["DOC_OEL_ALWAYS"], N(u.ApplianceAlways, 1) + " W");
            Kv2End(sb);
        }

        private static void CoolingSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            CoolingWrapper? c = model.Cooling;
            if (c is null) return;
            Kv2Start(sb, loc["DOC_SEC_COOLING"]);
            Kv(sb, loc["DOC_COL_DESC"], L(c.Name));
            // The cooling fraction comes from the building, not from the cooling object, and shows
            // 0 when no building is present.
            Kv(sb, loc["DOC_COOL_FRAC"], N(model.Building?.CoolingFraction ?? 0, 2));
            Kv(sb, loc["DOC_COOL_COP"], N(c.Efficiency, 2));
            Kv(sb, loc["DOC_COOL_ADD"], N(c.AdditionalCooling, 2));
            Kv(sb, loc["DOC_COOL_LOAD"], N(c.LoadFactor, 2));
            Kv(sb, loc["DOC_COOL_ELDEM"], N(c.ElDem, 2));
            Kv(sb, loc["DOC_COOL_HEATDEM"], N(c.HeatDem, 2));
            Kv(sb, loc["DOC_COOL_PHASE"], N(c.HeatCapPc, 1) + " Wh/m²");
            Kv2End(sb);
        }

        private static void HeatDistributionSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            HeatDistributionWrapper? d = model.HeatDistribution;
            if (d is null) return;
            Kv2Start(sb, loc["DOC_SEC_DISTRIB"]);
            Kv(sb, loc["DOC_COL_DESC"], L(d.Name));
            Kv(sb, loc["DOC_DIST_SUPPLYTEMP"], N(d.InletTemp, 1) + " °C");
            Kv(sb, loc["DOC_DIST_RETURNTEMP"], N(d.ReturnTemp, 1) + " °C");
            // A TubeType of exactly 1 selects the one-string label. Any other value, including 0,
            // shows the two-string label.
            Kv(sb, loc["DOC_DIST_PLANTTYPE"], d.TubeType == 1 ? loc["DOC_DIST_1STRING"] : loc["DOC_DIST_2STRING"]);
            Kv2End(sb);
        }

        private static void DhwSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            DhwSystemWrapper? dhw = model.DhwSystem;
            if (dhw is null) return;
            Kv2Start(sb, loc["DOC_SEC_DHW"]);
            Kv(sb, loc["DOC_COL_DESC"], L(dhw.Name));
            Kv(sb, loc["DOC_DHW_CONS"], N(dhw.Consumption, 1) + " l/m²");
            Kv(sb, loc["DOC_DHW_TEMP"], N(dhw.Temperature, 1) + " °C");
            Kv2End(sb);
            // The key/value block is always written first. The tank table follows only when at
            // least one tank exists.
            if (dhw.Tanks.Count > 0)
            {
                TableStart(sb, loc["DOC_SEC_DHWTANKS"], loc["DOC_COL_DESC"], loc["DOC_COL_COUNT"], loc["DOC_DHW_VOLUME"], loc["DOC_DHW_SUPPLYTEMP"], loc["DOC_DHW_HEATLOSS"], loc["DOC_DHW_TEMPFAC"], loc["DOC_DHW_SOLAR"]);
                foreach (DhwTankWrapper t in dhw.Tanks)
                    Row(sb, L(t.Name), t.Count.ToString(Ui), N(t.Volume, 1), N(t.OutletTemp, 1), N(t.HeatLoss, 2), N(t.BFactor, 2), YesNo(loc, t.SolarHeat));
                TableEnd(sb);
            }
        }

        private static void WaterHeaterSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // The electric and gas heaters are checked independently, so the report can show
            // neither, one or both blocks.
            if (model.HeaterEl is HeaterElWrapper el)
            {
                Kv2Start(sb, loc["DOC_SEC_HEATEREL"]);
                Kv(sb, loc["DOC_COL_DESC"], L(el.Name));
                Kv(sb, loc["DOC_WH_ELFRAC"], N(el.DhwFrac, 2));
                Kv(sb, loc["DOC_WH_HEATLOSS"], N(el.HeatLoss, 2) + " W/K");
                Kv(sb, loc["DOC_WH_TEMPFAC"], N(el.B, 2));
                Kv2End(sb);
            }
            if (model.HeaterGas is HeaterGasWrapper gas)
            {
                Kv2Start(sb, loc["DOC_SEC_HEATERGAS"]);
                Kv(sb, loc["DOC_COL_DESC"], L(gas.Name));
                Kv(sb, loc["DOC_WH_GASFRAC"], N(gas.DhwFrac, 2));
                Kv(sb, loc["DOC_WH_HEATLOSS"], N(gas.HeatLoss, 2) + " W/K");
                Kv(sb, loc["DOC_WH_EFF"], N(gas.Efficiency, 2));
                Kv(sb, loc["DOC_WH_PILOT"], N(gas.Pilot, 1) + " W");
                Kv(sb, loc["DOC_WH_TEMPFAC"], N(gas.B, 2));
                Kv2End(sb);
            }
        }

        private static void BoilerSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // One key/value table per boiler. An empty list writes nothing and has no heading of
            // its own.
            foreach (BoilerWrapper bo in model.Boilers)
            {
                Kv2Start(sb, loc["DOC_SEC_BOILER"]);
                Kv(sb, loc["DOC_COL_DESC"], L(bo.Name));
                // Surrounding dots are trimmed from the fuel code before display, so ".ABC." is
                // shown as "ABC". Unlike the label mappers, it is not translated.
                Kv(sb, loc["DOC_BOIL_FUEL"], L(bo.FuelType.Trim('.')));
                Kv(sb, loc["DOC_BOIL_COUNT"], N(bo.NumBoilers, 0));
                Kv(sb, loc["DOC_BOIL_NOMEFF"], N(bo.NomEff, 2));
                Kv(sb, loc["DOC_BOIL_PARTDHW"], N(bo.PartDhw, 2));
                Kv(sb, loc["DOC_BOIL_FULLEFF"], N(bo.FullNgn, 2));
                Kv(sb, loc["DOC_BOIL_PARTEFF"], N(bo.PartNgn, 2));
                Kv(sb, loc["DOC_BOIL_IDLE"], N(bo.StbFrac, 3));
                Kv(sb, loc["DOC_BOIL_MINTEMP"], N(bo.MinBoilTemp, 1) + " °C");
                Kv(sb, loc["DOC_WH_TEMPFAC"], N(bo.BFactor, 2));
                Kv(sb, loc["DOC_BOIL_FAN"], N(bo.FanEff, 1) + " W");
                Kv(sb, loc["DOC_BOIL_AUTO"], N(bo.AutoStb, 1) + " W");
                Kv2End(sb);
            }
        }

        private static void DistrictExchangerSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            DistrictExchangerWrapper? d = model.DistrictExchanger;
            if (d is null) return;
            Kv2Start(sb, loc["DOC_SEC_DISTRICT"]);
            Kv(sb, loc["DOC_COL_DESC"], L(d.Name));
            Kv(sb, loc["DOC_DEX_NOMEFF"], N(d.NomEff, 2));
            Kv(sb, loc["DOC_DEX_HEATLOSS"], N(d.HeatLoss, 2) + " W/K");
            Kv(sb, loc["DOC_DEX_DHW"], YesNo(loc, d.Dhw));
            Kv(sb, loc["DOC_DEX_MINTEMP"], N(d.MinTemp, 1) + " °C");
            Kv(sb, loc["DOC_WH_TEMPFAC"], N(d.BFactor, 2));
            Kv(sb, loc["DOC_DEX_AUTO"], N(d.AutoStb, 1) + " W");
            Kv2End(sb);
        }

        private static void OtherHeatingSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            OtherHeatingWrapper? o = model.OtherHeating;
            if (o is null) return;
            Kv2Start(sb, loc["DOC_SEC_OTHERHEAT"]);
            Kv(sb, loc["DOC_COL_DESC"], L(o.Name));
            Kv(sb, loc["DOC_COOL_FRAC"], N(o.AFracHeat, 2));
            Kv(sb, loc["DOC_WH_EFF"], N(o.Efficiency, 2));
            Kv(sb, loc["DOC_OH_AIRFLOW"], N(o.AirFlow, 2) + " m³/s");
            Kv2End(sb);
        }

        private static void SolarCollectorSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // One block per collector, in list order.
            foreach (SolarCollectorWrapper s in model.SolarCollectors)
            {
                Kv2Start(sb, loc["DOC_SEC_SOLAR"]);
                Kv(sb, loc["DOC_COL_DESC"], L(s.Name));
                // The collector type is shown as its code with surrounding dots trimmed and is not
                // translated. The row reuses the heat-pump type key as its label.
                Kv(sb, loc["DOC_SEC_HP_TYPE"], L(s.CollectorType.Trim('.')));
                Kv(sb, loc["DOC_SOL_AREA"], N(s.Area, 1) + " m²");
                // Up trims and upper-cases the orientation text, and shows "—" when it is blank.
                Kv(sb, loc["DOC_SOL_ORIENT"], Up(s.Orient));
                Kv(sb, loc["DOC_SOL_SLOPE"], N(s.Slope, 1) + " °");
                Kv(sb, loc["DOC_SOL_ETA0"], N(s.Eta0, 2));
                Kv(sb, loc["DOC_SOL_A1"], N(s.HeatLossCoef, 2) + " W/m²K");
                Kv(sb, loc["DOC_SOL_A2"], N(s.HeatLossCoef2, 3) + " W/m²K²");
                Kv(sb, loc["DOC_SOL_ANGLE"], N(s.AngleFactor, 2));
                // Horizon, left fin and right fin angles share one cell, separated by slashes.
                Kv(sb, loc["DOC_SOL_HLR"], N(s.Horizon, 0) + " / " + N(s.SidefinLeft, 0) + " / " + N(s.SidefinRight, 0) + " °");
                // Pipe length, pipe heat loss and loop efficiency share one cell, each with its
                // own unit and number of decimals.
                Kv(sb, loc["DOC_SOL_PIPE"], N(s.TubeLength, 1) + " m / " + N(s.TubeHeatLoss, 2) + " W/mK / " + N(s.LoopEfficiency, 2));
                Kv(sb, loc["DOC_SOL_PUMP"], N(s.PumpPower, 1) + " W");
                Kv(sb, loc["DOC_DEX_AUTO"], N(s.StandbyPower, 1) + " W");
                Kv2End(sb);
            }
        }

        private static void HeatPumpSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            foreach (HeatPumpWrapper hp in model.HeatPumps)
            {
                // Either component may be null. The ?. accesses below pass null to CompRow, which
                // prints "-" in that column, so a heat pump with only one part still renders both
                // columns.
                VpCompWrapper? r = hp.RoomHeating, d = hp.Dhw;
                Kv2Start(sb, loc["DOC_SEC_HEATPUMP"]);
                Kv(sb, loc["DOC_COL_DESC"], L(hp.Name));
                Kv(sb, loc["DOC_SEC_HP_TYPE"], VpSystemLabel(loc, hp.SystemType));
                Kv(sb, loc["DOC_HP_FRACTION"], N(hp.Fraction, 2));
                Kv2End(sb);

                // The first header is empty because column one holds the row labels. The three
                // headers make each sub-table's title span three columns.
                string[] hdr = ["", loc["DOC_HP_COL_ROOM"], loc["DOC_HP_COL_DHW"]];
                TableStart(sb, loc["DOC_SEC_HP_EL"], hdr);
                CompRow(sb, loc["DOC_HP_NOMEFF"], r?.NomEff, d?.NomEff, 1);
                CompRow(sb, loc["DOC_HP_NOMCOP"], r?.NomCop, d?.NomCop, 2);
                CompRow(sb, loc["DOC_HP_RELCOP"], r?.RelCop50, d?.RelCop50, 2);
                TableEnd(sb);

                TableStart(sb, loc["DOC_SEC_HP_TEST"], hdr);
                CompRow(sb, loc["DOC_HP_COLD"], r?.TempCold, d?.TempCold, 1);
                CompRow(sb, loc["DOC_HP_WARM"], r?.TempWarm, d?.TempWarm, 1);
                TableEnd(sb);

                TableStart(sb, loc["DOC_SEC_HP_TYPE"], hdr);
                // The mapped labels are escaped inside CompRowStr, which is why the raw mapper
                // output is passed here.
                CompRowStr(sb, loc["DOC_HP_COLD2"], VpColdLabel(loc, r?.TypeCold), VpColdLabel(loc, d?.TypeCold));
                CompRowStr(sb, loc["DOC_HP_WARM2"], VpWarmLabel(loc, r?.TypeWarm), VpWarmLabel(loc, d?.TypeWarm));
                TableEnd(sb);

                TableStart(sb, loc["DOC_SEC_HP_MISC"], hdr);
                CompRow(sb, loc["DOC_HP_EQUIP"], r?.Equip, d?.Equip, 1);
                CompRow(sb, loc["DOC_HP_AUTO"], r?.AutoStb, d?.AutoStb, 1);
                TableEnd(sb);

                TableStart(sb, loc["DOC_SEC_HP_VENT"], hdr);
                CompRow(sb, loc["DOC_HP_VGV"], r?.NyVgv, d?.NyVgv, 2);
                CompRow(sb, loc["DOC_HP_DIMTI"], r?.DimTi, d?.DimTi, 1);
                CompRow(sb, loc["DOC_HP_AIRFLOW"], r?.AirFlow, d?.AirFlow, 2);
                TableEnd(sb);

                TableStart(sb, loc["DOC_SEC_HP_SOURCE"], hdr);
                CompRow(sb, loc["DOC_HP_TDIFF"], r?.TempDiffCold, d?.TempDiffCold, 2);
                // The source temperatures are listed in one cell spanning both component columns,
                // each with one decimal and separated by spaces. An empty TSource gives an empty
                // cell.
                SpanRow(sb, loc["DOC_HP_SOURCETEMP"], string.Join(" ", hp.TSource.Select(t => N(t, 1))));
                TableEnd(sb);
            }
        }

        private static void PvSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // One block per PV panel, in the same row style as the solar collectors.
            foreach (PvPanelWrapper p in model.PvPanels)
            {
                Kv2Start(sb, loc["DOC_SEC_PV"]);
                Kv(sb, loc["DOC_COL_DESC"], L(p.Name));
                Kv(sb, loc["DOC_SOL_AREA"], N(p.Area, 1) + " m²");
                Kv(sb, loc["DOC_SOL_ORIENT"], Up(p.Orient));
                Kv(sb, loc["DOC_SOL_SLOPE"], N(p.Slope, 1) + " °");
                Kv(sb, loc["DOC_SOL_HLR"], N(p.Horizon, 0) + " / " + N(p.SidefinLeft, 0) + " / " + N(p.SidefinRight, 0) + " °");
                Kv(sb, loc["DOC_PV_PEAK"], N(p.PeakPower, 3) + " kW/m²");
                Kv(sb, loc["DOC_WH_EFF"], N(p.SystemEfficiency, 2));
                Kv2End(sb);
            }
        }

        private static void WindMillSection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            // One block per wind turbine. Speeds, power and height are rounded to whole numbers,
            // while rotor diameter and roughness keep one decimal.
            foreach (WindMillWrapper w in model.WindMills)
            {
                Kv2Start(sb, loc["DOC_SEC_WIND"]);
                Kv(sb, loc["DOC_COL_DESC"], L(w.Name));
                Kv(sb, loc["DOC_WIND_POWER"], N(w.NominalPower, 0) + " kW");
                Kv(sb, loc["DOC_WIND_NOMSPEED"], N(w.NominalWindSpeed, 0) + " m/s");
                Kv(sb, loc["DOC_WIND_STARTSPEED"], N(w.StartWindSpeed, 0) + " m/s");
                Kv(sb, loc["DOC_WIND_HEIGHT"], N(w.Height, 0) + " m");
                Kv(sb, loc["DOC_WIND_ROTOR"], N(w.RotorDiameter, 1) + " m");
                Kv(sb, loc["DOC_WIND_ROUGH"], N(w.RoughnessLength, 1) + " m");
                Kv2End(sb);
            }
        }

        private static void BatterySection(StringBuilder sb, IStringLocalizer<SharedResources> loc, Be05Model model)
        {
            BatteryWrapper? bat = model.Battery;
            // Skipped entirely when the model has no battery.
            if (bat is null) return;
            Kv2Start(sb, loc["DOC_SEC_BATTERY"]);
            Kv(sb, loc["DOC_COL_DESC"], L(bat.Name));
            Kv(sb, loc["DOC_BAT_CAP"], N(bat.Capacity, 1) + " kWh");
            Kv2End(sb);
        }

        // ── Compare-type helpers ──────────────────────────────────────────
        private static void CompRow(StringBuilder sb, string label, double? room, double? dhw, int dec)
            => Row(sb, Esc(label), room is null ? "-" : N(room.Value, dec), dhw is null ? "-" : N(dhw.Value, dec));

        /// <summary>
        /// Both values are escaped before Row writes them verbatim.
        /// </summary>
        private static void CompRowStr(StringBuilder sb, string label, string room, string dhw)
            => Row(sb, Esc(label), Esc(room), Esc(dhw));

        /// <summary>
        /// The value cell spans two columns so it fills both component columns of a three-column
        /// heat-pump table.
        /// </summary>
        private static void SpanRow(StringBuilder sb, string label, string value)
            => sb.Append($@"<tr><td class=""l"">{Esc(label)}</td><td colspan=""2"">{Esc(value)}</td></tr>");

        /// <summary>
        /// Matching is case-insensitive because the code is upper-cased first. An unknown code
        /// keeps its original casing with the dots trimmed. t must not be null.
        /// </summary>
        private static string VpSystemLabel(IStringLocalizer<SharedResources> loc, string t) => t.ToUpperInvariant() switch
        {
            ".VP_COMB." => loc["DOC_VPSYS_COMB"],
            ".VP_ROOM." => loc["DOC_VPSYS_ROOM"],
            ".VP_DHW." => loc["DOC_VPSYS_DHW"],
            _ => t.Trim('.'),
        };

        private static string VpColdLabel(IStringLocalizer<SharedResources> loc, string? t)
        {
            // null and empty both become "", which maps to "-". Unknown codes are shown
            // upper-cased with their dots trimmed.
            string u = (t ?? "").ToUpperInvariant();
            return u switch
            {
                "" => "-",
                ".VP_U." => loc["DOC_VPCOLD_OUTAIR"],
                ".VP_J." => loc["DOC_VPCOLD_GROUND"],
                ".VP_G." => loc["DOC_VPCOLD_WATER"],
                ".VP_A." => loc["DOC_VPCOLD_OTHER"],
                _ => u.Trim('.'),
            };
        }

        private static string VpWarmLabel(IStringLocalizer<SharedResources> loc, string? t)
        {
            string u = (t ?? "").ToUpperInvariant();
            // Two cases give "-": a missing value and the ".VP_R." code. Only ".VP_V." has a
            // localized label.
            return u switch { "" => "-", ".VP_V." => loc["DOC_VPWARM_HEATING"], ".VP_R." => "-", _ => u.Trim('.') };
        }

        /// <summary>
        /// Four lighting control codes are mapped, matched without regard to case. Any other code
        /// is shown with its dots trimmed. code must not be null.
        /// </summary>
        private static string ControlLabel(IStringLocalizer<SharedResources> loc, string code) => code.ToUpperInvariant() switch
        {
            ".K." => loc["OPT_LIGHT_K"],
            ".U." => loc["OPT_LIGHT_U"],
            ".A." => loc["OPT_LIGHT_A"],
            ".M." => loc["OPT_LIGHT_M"],
            _ => code.Trim('.'),
        };

        /// <summary>
        /// Six condition codes are mapped without regard to case, and unknown ones fall back to the
        /// trimmed code. c must not be null, because ToUpperInvariant is called on it before any
        /// check.
        /// </summary>
        private static string CalcConditionLabel(IStringLocalizer<SharedResources> loc, string c) => c.ToUpperInvariant() switch
        {
            ".STANDARD." => loc["OPT_COND_STANDARD"],
            ".STDREF." => loc["OPT_COND_LABEL"],
            ".ACTUAL." => loc["OPT_COND_ACTUAL"],
            ".REF." => loc["OPT_COND_REFERENCE"],
            ".SAVINGS." => loc["OPT_COND_SAVINGS"],
            ".OTHER." => loc["OPT_COND_OTHER"],
            _ => c.Trim('.'),
        };

        /// <summary>
        /// A blank or whitespace-only type matches no case and reaches the default arm, which shows
        /// "—". Any other unmatched code is shown with its dots trimmed.
        /// </summary>
        private static string BuildingTypeLabel(IStringLocalizer<SharedResources> loc, string t) => t.ToUpperInvariant() switch
        {
            ".FTYPE." => loc["OPT_BTYPE_DETACHED"],
            ".STYPE." => loc["OPT_BTYPE_TERRACED"],
            ".ETYPE." => loc["OPT_BTYPE_APARTMENT"],
            ".LTYPE." => loc["OPT_BTYPE_WAREHOUSE"],
            ".ATYPE." => loc["OPT_BTYPE_OTHER"],
            _ => string.IsNullOrWhiteSpace(t) ? "—" : t.Trim('.'),
        };

        /// <summary>
        /// Four supply codes are mapped, matched without regard to case. Any other value is shown
        /// with its dots trimmed.
        /// </summary>
        private static string SupplyLabel(IStringLocalizer<SharedResources> loc, string supply) => supply.ToUpperInvariant() switch
        {
            ".SUP_BOILER." => loc["OPT_HSUPPLY_BOILER"],
            ".SUP_DH." => loc["OPT_HSUPPLY_DISTRICT"],
            ".SUP_BLOCK." => loc["OPT_HSUPPLY_BLOCK"],
            ".SUP_EL." => loc["OPT_HSUPPLY_ELECTRIC"],
            _ => supply.Trim('.'),
        };

        private static string YesNo(IStringLocalizer<SharedResources> loc, bool v) => v ? loc["DOC_YES"] : loc["DOC_NO"];

        // ── HTML micro-helpers ────────────────────────────────────────────
        private static void Kv2Start(StringBuilder sb, string title)
            => sb.Append($@"<table><thead><tr><th class=""l"" colspan=""2"">{Esc(title)}</th></tr></thead><tbody>");

        private static void Kv(StringBuilder sb, string label, string value)
            => sb.Append($@"<tr><td class=""l"" style=""width:40%"">{Esc(label)}</td><td>{Esc(value)}</td></tr>");

        private static void Kv2End(StringBuilder sb) => sb.Append("</tbody></table>");

        /// <summary>
        /// The title row spans one column per header. Only the first header gets class l, which the
        /// styles render left-aligned, and the rest stay right-aligned for numbers. It must be
        /// closed with TableEnd.
        /// </summary>
        private static void TableStart(StringBuilder sb, string title, params string[] headers)
        {
            sb.Append($@"<table><thead><tr><th class=""l"" colspan=""{headers.Length}"">{Esc(title)}</th></tr><tr>");
            for (int i = 0; i < headers.Length; i++)
                sb.Append(i == 0 ? @"<th class=""l"">" : "<th>").Append(Esc(headers[i])).Append("</th>");
            sb.Append("</tr></thead><tbody>");
        }

        /// <summary>
        /// Writes first and every cell exactly as given without escaping, so callers pass text
        /// already run through L, Esc or N. Nothing checks that the cell count matches the headers.
        /// </summary>
        private static void Row(StringBuilder sb, string first, params string[] cells)
        {
            sb.Append(@"<tr><td class=""l"">").Append(first).Append("</td>");
            foreach (string c in cells) sb.Append("<td>").Append(c).Append("</td>");
            sb.Append("</tr>");
        }

        private static void TotalRow(StringBuilder sb, string first, params string[] cells)
        {
            // Unlike Row, this escapes the label itself. It adds the total class, which the styles
            // show bold on a tinted background.
            sb.Append(@"<tr class=""total""><td class=""l"">").Append(Esc(first)).Append("</td>");
            foreach (string c in cells) sb.Append("<td>").Append(c).Append("</td>");
            sb.Append("</tr>");
        }

        private static void TableEnd(StringBuilder sb) => sb.Append("</tbody></table>");

        /// <summary>
        /// Fixed-point formatting with exactly dec decimals and the culture's decimal separator.
        /// For example, 3.14159 with dec 2 gives "3.14", or "3,14" in a comma-decimal culture.
        /// </summary>
        private static string N(double v, int dec) => v.ToString("F" + dec, Ui);
        /// <summary>
        /// Null, empty or whitespace-only names show as "—". Everything else is escaped unchanged.
        /// </summary>
        private static string L(string s) => Esc(string.IsNullOrWhiteSpace(s) ? "—" : s);
        private static string Up(string s) => Esc(string.IsNullOrWhiteSpace(s) ? "—" : s.Trim().ToUpperInvariant());
        /// <summary>
        /// "&amp;" is replaced first, so the "&amp;lt;" and "&amp;gt;" added afterwards are not
        /// escaped a second time. null and empty both give "".
        /// </summary>
        private static string Esc(string s) => string.IsNullOrEmpty(s) ? "" : s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        private static string OrientLabel(double deg)
        {
            // The C# remainder keeps the sign of deg, so -90 stays -90 and is shifted to 270.
            // Values of 360 or more wrap, so 720 becomes 0.
            deg %= 360.0; if (deg < 0) deg += 360.0;
            // Rounding to the nearest 45° sector, with % 8 folding 360 back to index 0. For
            // example, 350/45 ≈ 7.78 rounds to 8, which becomes 0. Math.Round rounds halves to
            // even, so 22.5° gives 0.5, which rounds to 0.
            int i = (int)Math.Round(deg / 45.0) % 8;
            return OrientLabels[i];
        }

        /// <summary>
        /// Every rule is prefixed with .be-model-doc so the styles apply only inside the report
        /// container. The total class and the l class used by the helpers are defined here.
        /// </summary>
        private const string StyleLight = """
<style>
.be-model-doc { font-family: Segoe UI, Arial, sans-serif; font-size: 13px; color: #222; }
.be-model-doc h1 { font-size: 18px; }
.be-model-doc table { width: 100%; border-collapse: collapse; margin-bottom: 16px; }
.be-model-doc th, .be-model-doc td { border: 1px solid #b8c4d6; padding: 5px 8px; text-align: right; }
.be-model-doc td.l, .be-model-doc th.l { text-align: left; }
.be-model-doc thead th { background: #e0edff; text-align: left; }
.be-model-doc tr.total td { font-weight: 600; background: #f4f7fc; }
.be-model-doc .meta { display: flex; justify-content: space-between; margin-bottom: 12px; color: #555; }
@media print { .be-model-doc { margin: 0; } }
</style>
""";

        /// <summary>
        /// Same layout rules as the light style, with dark colours. It also sets explicit text
        /// colour on cells and adds h2/h3 rules.
        /// </summary>
        private const string StyleDark = """
<style>
.be-model-doc { font-family: Segoe UI, Arial, sans-serif; font-size: 13px; color: #ddd; }
.be-model-doc h1, .be-model-doc h2, .be-model-doc h3 { color: #e0e0e0; font-size: 18px; }
.be-model-doc h2 { font-size: 15px; }
.be-model-doc h3 { font-size: 13px; }
.be-model-doc table { width: 100%; border-collapse: collapse; margin-bottom: 16px; }
.be-model-doc th, .be-model-doc td { border: 1px solid #555; padding: 5px 8px; text-align: right; color: #ddd; }
.be-model-doc td.l, .be-model-doc th.l { text-align: left; }
.be-model-doc thead th { background: #1e2f4a; text-align: left; }
.be-model-doc tr.total td { font-weight: 600; background: #1a2535; }
.be-model-doc .meta { display: flex; justify-content: space-between; margin-bottom: 12px; color: #aaa; }
@media print { .be-model-doc { margin: 0; } }
</style>
""";
    }
}
