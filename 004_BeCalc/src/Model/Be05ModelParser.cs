/*
 * Builds a Be05Model from a BE05 XML string. Every direct child of the root that has a rid
 * attribute is indexed by its trimmed rid. The BUILDING element acts as the hub: its has_*
 * children hold "#n" references, which ResolveRef and ResolveRefs turn back into elements that
 * each model type's FromXElement then reads. Heating-system parts hang off a second hub reached
 * through has_heating_systems. Nested structures such as unheated spaces, DHW tanks, heat
 * distribution and heat pumps are resolved by the private helpers. After the model is assembled,
 * disabled renewables are emptied and Building.CoolingFraction is computed from the ventilation
 * zones; references that cannot be resolved are dropped without error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace BeCalc.Model;

// ══ BE05ModelParser.cs ══════════════════════════════════════════════════════════
// Parses a BE05 XML string into a Be05Model tree.
// This is the entry point — everything starts with the XML document.

public static class Be05ModelParser
{
    // ── Main entry point ──────────────────────────────────────────────────────

    public static Be05Model Parse(string xml)
    {
        var doc  = XDocument.Parse(xml);
        // Only direct children of the root go into the index, and ToDictionary throws if two of
        // them share a rid. Lookups keep the leading '#' of a reference, so a key matches only
        // when the rid attribute is written the same way.
        var root = doc.Root ?? throw new InvalidOperationException("Empty XML document.");

        // Build a dictionary: rid → element, for fast RID resolution
        var byRid = root.Elements()
            .Where(e => e.Attribute("rid") != null)
            .ToDictionary(e => e.Attribute("rid")!.Value.Trim());

        // BUILDING element holds most project-level settings
        var buildingEl = byRid.Values.FirstOrDefault(e => e.Name.LocalName == "BUILDING")
            ?? throw new InvalidOperationException("No <BUILDING> element found.");
        // BUILDING is parsed before everything else because its PvPanel, Windmill, SolarCollector
        // and MechanicalCooling flags are read further down.
        var building = Building.FromXElement(buildingEl);

        // Climate file — take the 'dry' file name from the climate referenced by the BE05 element
        string? climateFile = null;
        // The BE05 element and its climate link are optional; if either is missing, or the link
        // does not point to a BE06_CLIM, ClimateFileName stays null.
        var be05El = byRid.Values.FirstOrDefault(e => e.Name.LocalName == "BE05");
        if (be05El != null)
        {
            var climEl = ResolveRef(be05El, "has_climate", byRid);
            if (climEl != null && climEl.Name.LocalName == "BE06_CLIM")
            {
                var dry = climEl.Element("dry")?.Value?.Trim();
                // A "$" value is treated the same as an empty one, so no file name is recorded.
                if (!string.IsNullOrEmpty(dry) && dry != "$")
                    climateFile = dry;
            }
        }

        // SHADING elements in the file — build a RID→Shading map so windows can look them up
        var shadingByRid = FilterByTag(byRid, "SHADING")
            .ToDictionary(kv => kv.Key, kv => Shading.FromXElement(kv.Value));

        // ── Opaque constructions ──────────────────────────────────────────────
        var opaqueConstructions = ResolveRefs(buildingEl, "has_opaque_const", byRid)
            .Select(e => OpaqueConstruction.FromXElement(e))
            .ToList();

        // Cold bridges use the same type as opaque constructions and are only told apart by the
        // isColdBridge flag.
        var coldBridges = ResolveRefs(buildingEl, "has_cold_bridge", byRid)
            .Select(e => OpaqueConstruction.FromXElement(e, isColdBridge: true))
            .ToList();

        // ── Windows ───────────────────────────────────────────────────────────
        var windows = ResolveRefs(buildingEl, "has_transp_const", byRid)
            .Select(e => Window.FromXElement(e, shadingByRid))
            .ToList();

        // ── Unheated spaces ───────────────────────────────────────────────────
        var unheated = ResolveRefs(buildingEl, "has_unheated_space", byRid)
            .Select(el =>
            {
                // Each unheated space resolves its own interior and exterior component references;
                // these Select sequences are lazy and are only evaluated when
                // UnheatedSpace.FromXElement enumerates them.
                var intComps = ResolveRefs(el, "has_int_const", byRid).Select(UnheatedElement.FromXElement);
                var extComps = ResolveRefs(el, "has_ext_const", byRid).Select(UnheatedElement.FromXElement);
                return UnheatedSpace.FromXElement(el, intComps, extComps);
            })
            .ToList();

        // ── Ventilation ───────────────────────────────────────────────────────
        var ventilations = ResolveRefs(buildingEl, "has_ventilation", byRid)
            .Select(Ventilation.FromXElement)
            .ToList();

        // ── Heated room ───────────────────────────────────────────────────────
        var heatedRoomEl = ResolveRef(buildingEl, "has_heated_room", byRid);
        // HeatedRoom is null when has_heated_room is missing, is "$", or names a rid that is not
        // in the file.
        var heatedRoom   = heatedRoomEl != null ? HeatedRoom.FromXElement(heatedRoomEl) : null;

        // ── Usage and lighting ────────────────────────────────────────────────
        var usage    = ParseUsage(buildingEl, byRid);
        var lighting = ParseLighting(buildingEl, byRid);

        // ── DHW system ────────────────────────────────────────────────────────
        var dhwSystem = ParseDhwSystem(buildingEl, byRid);

        // ── Heating systems ───────────────────────────────────────────────────
        var heatingSysEl = ResolveRef(buildingEl, "has_heating_systems", byRid);
        // Empty lists and nulls are the defaults, so the model is still complete when BUILDING has
        // no heating-systems reference.
        var solarCollectors = new List<SolarCollector>();
        var pvPanels        = new List<PvPanel>();
        var windMills       = new List<WindMill>();
        Battery?      battery  = null;
        var boilers           = new List<Boiler>();
        var heatPumps         = new List<HeatPumpSystem>();
        DistrictExchanger? districtExchanger = null;
        OtherHeating?      otherHeating      = null;

        if (heatingSysEl != null)
        {
            // These references are read from the heating-systems element, not from BUILDING, so a
            // part linked directly from BUILDING would not be found.
            solarCollectors = ResolveRefs(heatingSysEl, "has_solar_collector", byRid).Select(SolarCollector.FromXElement).ToList();
            pvPanels        = ResolveRefs(heatingSysEl, "has_pv_cell", byRid).Select(PvPanel.FromXElement).ToList();
            windMills       = ResolveRefs(heatingSysEl, "has_wind_mill", byRid).Select(WindMill.FromXElement).ToList();

            var batteryEl  = ResolveRef(heatingSysEl, "has_battery", byRid);
            battery         = batteryEl != null ? Battery.FromXElement(batteryEl) : null;

            boilers         = ResolveRefs(heatingSysEl, "has_boiler", byRid).Select(Boiler.FromXElement).ToList();
            heatPumps       = ParseHeatPumps(heatingSysEl, byRid);

            var dhxEl        = ResolveRef(heatingSysEl, "has_d_h_exch", byRid);
            districtExchanger = dhxEl != null ? DistrictExchanger.FromXElement(dhxEl) : null;

            var otherHeatEl  = ResolveRef(heatingSysEl, "has_sup_room_heat", byRid);
            otherHeating     = otherHeatEl != null ? OtherHeating.FromXElement(otherHeatEl) : null;
        }

        // ── Heat distribution ─────────────────────────────────────────────────
        var heatDistributions = ResolveRefs(buildingEl, "has_heat_distribution", byRid)
            .Select(el => ParseHeatDistribution(el, byRid))
            .ToList();

        // ── Cooling ───────────────────────────────────────────────────────────
        var coolingEl = ResolveRef(buildingEl, "has_cooling", byRid);
        var cooling   = coolingEl != null ? Cooling.FromXElement(coolingEl) : null;

        // BUILDING flags control whether renewable elements are actually active.
        // Elements that exist in the XML but are disabled in BUILDING are ignored.
        if (!building.PvPanel)        pvPanels.Clear();
        if (!building.Windmill)       windMills.Clear();
        if (!building.SolarCollector) solarCollectors.Clear();

        // ── Heaters ───────────────────────────────────────────────────────────
        var heaterElEl = ResolveRef(buildingEl, "has_el_heater", byRid);
        var heaterEl   = heaterElEl != null ? HeaterEl.FromXElement(heaterElEl) : null;

        var heaterGasEl = ResolveRef(buildingEl, "has_gas_heater", byRid);
        var heaterGas   = heaterGasEl != null ? HeaterGas.FromXElement(heaterGasEl) : null;

        // Shadings receives every SHADING element in the file, including ones that no window
        // references.
        var model = new Be05Model
        {
            Building            = building,
            ClimateFileName     = climateFile,
            OpaqueConstructions = opaqueConstructions,
            ColdBridges         = coldBridges,
            Windows             = windows,
            Shadings            = shadingByRid.Values.ToList(),
            UnheatedSpaces      = unheated,
            Ventilations        = ventilations,
            HeatedRoom          = heatedRoom,
            Usage               = usage,
            Lighting            = lighting,
            DhwSystem           = dhwSystem,
            Boilers             = boilers,
            HeatDistributions   = heatDistributions,
            HeatPumps           = heatPumps,
            Cooling             = cooling,
            SolarCollectors     = solarCollectors,
            PvPanels            = pvPanels,
            WindMills           = windMills,
            Battery             = battery,
            HeaterEl            = heaterEl,
            HeaterGas           = heaterGas,
            DistrictExchanger   = districtExchanger,
            OtherHeating        = otherHeating,
        };

        // CoolingFraction is driven by INCL_IN_COOLING_FRAC and MECHANICAL_COOLING
        // per ventilation zone.
        model.Building.CoolingFraction = ComputeCoolingFraction(model);

        return model;
    }

    /// <summary>
    /// Computes the share of area that is mechanically cooled. If any zone is flagged for
    /// inclusion, only included zones count: an included cooled 100 m² zone plus an included
    /// uncooled 50 m² zone give 100/150 ≈ 0.667. If no zone is included, all zones count: 100 m²
    /// cooled out of 400 m² gives 0.25. With no ventilations the result is 0, and then
    /// Building.MechanicalCooling can raise it to 1.0.
    /// </summary>
    private static double ComputeCoolingFraction(Be05Model model)
    {
        double cooledAreaInclusive = 0;
        double inclusiveArea = 0;
        double cooledAreaAll = 0;
        double totalArea = 0;

        foreach (var vent in model.Ventilations)
        {
            totalArea += vent.Area;

            if (vent.MechanicalCooling)
                cooledAreaAll += vent.Area;

            if (vent.InclInCoolingFrac)
            {
                inclusiveArea += vent.Area;
                if (vent.MechanicalCooling)
                    cooledAreaInclusive += vent.Area;
            }
        }

        double coolingFrac;
        // The 1e-6 thresholds treat areas that are practically zero as absent, which also keeps
        // the divisions away from a zero denominator.
        if (inclusiveArea < 1e-6 && totalArea > 1e-6)
            coolingFrac = cooledAreaAll / totalArea;
        else
            coolingFrac = inclusiveArea > 1e-6 ? cooledAreaInclusive / inclusiveArea : 0.0;

        // If model-level mechanical cooling is active but no ventilation area
        // contributed to cooling, use full area.
        if (coolingFrac < 1e-6 && model.Building.MechanicalCooling)
            coolingFrac = 1.0;

        return coolingFrac;
    }

    // ── Reference resolution helpers ──────────────────────────────────────────

    /// <summary>
    /// Resolves a space-separated list of RID references (e.g. "#110 #111 #112")
    /// to the corresponding XElements.
    /// </summary>
    private static IEnumerable<XElement> ResolveRefs(
        XElement parent, string refElement, Dictionary<string, XElement> byRid)
    {
        // A missing reference element becomes an empty string and therefore an empty sequence. The
        // value is split on single spaces and each token is trimmed; tokens without '#' and rids
        // that are not indexed are skipped. For "#110 $ #999", only #110 is returned, and only if
        // it exists. A rid listed twice yields the same element twice.
        var val = parent.Element(refElement)?.Value ?? "";
        return val.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                  .Where(r => r.StartsWith('#') && r != "$")
                  .Where(r  => byRid.ContainsKey(r))
                  .Select(r => byRid[r]);
    }

    private static XElement? ResolveRef(
        XElement parent, string refElement, Dictionary<string, XElement> byRid)
    {
        var val = parent.Element(refElement)?.Value?.Trim();
        // The whole trimmed value is treated as one reference, so a list such as "#1 #2" matches
        // no key and gives null.
        if (string.IsNullOrEmpty(val) || val == "$" || !val.StartsWith('#')) return null;
        return byRid.TryGetValue(val, out var el) ? el : null;
    }

    /// <summary>
    /// Matching uses the local name only, so the element's XML namespace is ignored.
    /// </summary>
    private static IEnumerable<KeyValuePair<string, XElement>> FilterByTag(
        Dictionary<string, XElement> byRid, string tagName)
        => byRid.Where(kv => kv.Value.Name.LocalName == tagName);

    // ── Complex element parsers ───────────────────────────────────────────────

    private static Usage? ParseUsage(XElement buildingEl, Dictionary<string, XElement> byRid)
    {
        // Returns null when there is no usage reference. Name and Sfb fall back to "", and the
        // numbers fall back to 0 through D.
        var usageEl = ResolveRef(buildingEl, "has_usage", byRid);
        if (usageEl == null) return null;

        var loads = ResolveRefs(usageEl, "has_usage_load", byRid)
            .Select(UsageLoad.FromXElement).ToList();

        return new Usage
        {
            Name           = usageEl.Element("id")?.Value ?? "",
            Sfb            = usageEl.Element("sfb")?.Value ?? "",
            ApplianceUse   = D(usageEl, "app_use"),
            ApplianceAlways = D(usageEl, "app_always"),
            Loads          = loads,
        };
    }

    private static Lighting? ParseLighting(XElement buildingEl, Dictionary<string, XElement> byRid)
    {
        var lightEl = ResolveRef(buildingEl, "has_lighting", byRid);
        if (lightEl == null) return null;

        // Base loads and additional loads are both read as LightLoad, but from separate reference
        // lists.
        var loads = ResolveRefs(lightEl, "has_light_load", byRid)
            .Select(LightLoad.FromXElement).ToList();
        var addLoads = ResolveRefs(lightEl, "has_light_add", byRid)
            .Select(LightLoad.FromXElement).ToList();

        return new Lighting
        {
            Name           = lightEl.Element("id")?.Value ?? "",
            Sfb            = lightEl.Element("sfb")?.Value ?? "",
            OutdoorLighting = D(lightEl, "outdoor"),
            Loads          = loads,
            AdditionalLoads = addLoads,
        };
    }

    private static DhwSystem? ParseDhwSystem(XElement buildingEl, Dictionary<string, XElement> byRid)
    {
        var hotWaterEl = ResolveRef(buildingEl, "has_hot_water", byRid);
        if (hotWaterEl == null) return null;

        // Each tank collects its own pipes, plus an optional circulation pump that carries its own
        // pipe list under has_tube.
        var tanks = ResolveRefs(hotWaterEl, "has_dhw_tank", byRid).Select(tEl =>
        {
            var pipes = ResolveRefs(tEl, "has_dhw_pipe", byRid)
                .Select(DhwPipe.FromXElement);

            var pumpEl  = ResolveRef(tEl, "has_dhw_pump_circ", byRid);
            DhwPumpCirc? pump = null;
            if (pumpEl != null)
            {
                var pumpPipes = ResolveRefs(pumpEl, "has_tube", byRid)
                    .Select(DhwPipe.FromXElement);
                pump = DhwPumpCirc.FromXElement(pumpEl, pumpPipes);
            }

            return DhwTank.FromXElement(tEl, pipes, pump);
        }).ToList();

        return DhwSystem.FromXElement(hotWaterEl, tanks);
    }

    private static HeatDistribution ParseHeatDistribution(XElement hdEl, Dictionary<string, XElement> byRid)
    {
        // The inlet and return temperatures are references to separate elements whose temp child
        // holds the value. They default to 65 and 45 only when the reference is absent; a
        // referenced element that lacks temp gives 0.
        var inletEl  = ResolveRef(hdEl, "inlet_temp",  byRid);
        var returnEl = ResolveRef(hdEl, "return_temp", byRid);

        // The four pump lists differ only by the reference element they come from; all of them are
        // parsed as DistPump.
        var tubes    = ResolveRefs(hdEl, "has_tube",          byRid).Select(HeatTube.FromXElement).ToList();
        var pumpCY   = ResolveRefs(hdEl, "pump_const_year",   byRid).Select(DistPump.FromXElement).ToList();
        var pumpHs   = ResolveRefs(hdEl, "pump_const_hs",     byRid).Select(DistPump.FromXElement).ToList();
        var pumpTHs  = ResolveRefs(hdEl, "pump_timereg_hs",   byRid).Select(DistPump.FromXElement).ToList();
        var pumpCmb  = ResolveRefs(hdEl, "pump_combi",        byRid).Select(DistPump.FromXElement).ToList();

        // The cast truncates the parsed number toward zero, and a missing or unparseable tube_type
        // becomes 0.
        return new HeatDistribution
        {
            Name       = hdEl.Element("id")?.Value ?? "",
            TubeType   = (int)D(hdEl, "tube_type"),
            InletTemp  = inletEl  != null ? D(inletEl,  "temp") : 65,
            ReturnTemp = returnEl != null ? D(returnEl, "temp") : 45,
            Tubes          = tubes,
            PumpConstYear  = pumpCY,
            PumpConstHs    = pumpHs,
            PumpTimeregHs  = pumpTHs,
            PumpCombi      = pumpCmb,
        };
    }

    private static List<HeatPumpSystem> ParseHeatPumps(
        XElement heatingSysEl, Dictionary<string, XElement> byRid)
    {
        return ResolveRefs(heatingSysEl, "has_heat_pump", byRid).Select(hpEl =>
        {
            // RoomHeating and Dhw stay null when their references are missing or unresolved.
            var roomEl = ResolveRef(hpEl, "room_heating", byRid);
            var dhwEl  = ResolveRef(hpEl, "dhw",          byRid);

            var hp = new HeatPumpSystem
            {
                Name    = hpEl.Element("id")?.Value ?? "",
                AFrac   = D(hpEl, "a_frac"),
                VpType  = ParseVpType(hpEl.Element("has_type")?.Value),
                RoomHeating = roomEl != null ? VpComp.FromXElement(roomEl) : null,
                Dhw         = dhwEl  != null ? VpComp.FromXElement(dhwEl)  : null,
            };

            // Outdoor temperature table
            var tSourceEl = hpEl.Element("t_source");
            // Fills at most the first 12 TSource slots. The value is first split on ';'. If that
            // gives fewer than 12 entries, it is split again on spaces, so "1 2 … 12" is read
            // correctly. Extra values are ignored, and an entry that does not parse leaves its
            // slot unchanged.
            if (tSourceEl != null)
            {
                // semicolon-joined (new format) or space-separated (old format)
                var vals = tSourceEl.Value.Split(';',
                    StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (vals.Length < 12)
                    vals = tSourceEl.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < Math.Min(vals.Length, 12); i++)
                    if (double.TryParse(vals[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                        hp.TSource[i] = v;
            }

            return hp;
        }).ToList();
    }

    /// <summary>
    /// A missing, null or unrecognised type falls back to VpComb.
    /// </summary>
    private static VpType ParseVpType(string? s) => s?.Trim() switch
    {
        ".VP_DHW."  => VpType.VpDhw,
        ".VP_ROOM." => VpType.VpRoom,
        ".VP_COMB." => VpType.VpComb,
        ".VP_DUO."  => VpType.VpDuo,
        _           => VpType.VpComb,
    };

    // ── Utility ───────────────────────────────────────────────────────────────

    private static double D(XElement el, string name)
    {
        // Returns 0 when the child element is missing or its text does not parse. Commas are
        // replaced with dots first, so "0,91" reads as 0.91 and "$" gives 0.
        var val = el.Element(name)?.Value;
        if (val == null) return 0;
        val = val.Replace(',', '.').Trim();
        return double.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0;
    }
}
