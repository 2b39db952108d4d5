/*
 * Builds the table of editable BE05 form fields. Each entry is a ModelField<T> that ties a dotted
 * model path to a worksheet cell address. It also carries a selector that pulls the items of type
 * T out of a Be05Model, a label function, a getter that renders the value as text and a setter
 * that parses text back. Selectors return an empty array when the model lacks a section or its
 * building flag is not true, so that entry yields no items for that model. Repeated items either
 * share one fixed cell or, for heat tubes, get one row each from the item index; entries built
 * with a null setter can only be read.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FenbeVan.Model;

namespace QualaRia.ModelCompare;

/// <summary>
/// Field map : (model path, Excel cell ref, read, write) pour les champs
/// saisissables du formulaire BE05.
/// </summary>
public static partial class ModelFieldMap
{
    /// <summary>
    /// Creates a fresh list on every call; nothing is cached, so each call rebuilds every entry and
    /// every closure.
    /// </summary>
    public static IEnumerable<ModelField> BuildFields()
    {
        // Entries are appended in the order written below, which does not follow cell order: the
        // collector angle factor (D110) is added after D120, for example.
        var f = new List<ModelField>();

        // ================= SOLAIRE THERMIQUE ================================
        // -- commun --
        IReadOnlyList<HeatedRoomWrapper> Rooms(Be05Model m) => m.HeatedRooms;
        // Heated rooms carry no label, and the selector returns every room in HeatedRooms, while
        // each room field's cell function ignores the index, so C6, C7, B10, B11 and E11 are used
        // whatever a room's position.
        Func<HeatedRoomWrapper, int, string> roomLabel = (_, _) => "";
        f.Add(new ModelField<HeatedRoomWrapper>("solar.heated_rooms[0].area", Rooms, roomLabel, _ => "C6",
            d => N(d.Area), (d, v) => d.Area = D(v)));                                 // Coefficient surface chauffee Att/Isol
        f.Add(new ModelField<HeatedRoomWrapper>("solar.heated_rooms[0].heat_capacity", Rooms, roomLabel, _ => "C7",
            d => N(d.HeatCapacity), (d, v) => d.HeatCapacity = D(v)));                 // Capacite chaleur interieure
        f.Add(new ModelField<HeatedRoomWrapper>("solar.heated_rooms[0].vent_basic_air_ex", Rooms, roomLabel, _ => "B10",
            d => N(d.VentBasic), (d, v) => d.VentBasic = D(v)));                       // Debit extraction off/nuit
        f.Add(new ModelField<HeatedRoomWrapper>("solar.heated_rooms[0].vent_day_air_extr", Rooms, roomLabel, _ => "B11",
            d => N(d.VentDay), (d, v) => d.VentDay = D(v)));                           // Debit air neuf jour
        f.Add(new ModelField<HeatedRoomWrapper>("solar.heated_rooms[0].vent_night_air_extr", Rooms, roomLabel, _ => "E11",
            d => N(d.VentNight), (d, v) => d.VentNight = D(v)));                       // Debit extraction nuit

        // -- capteurs solaires --
        IReadOnlyList<SolarCollectorWrapper> SC(Be05Model m) =>
            m.Building?.SolarCollector == true ? m.SolarCollectors : Array.Empty<SolarCollectorWrapper>();
        // SC compares Building?.SolarCollector with true, so a null Building or a false flag gives
        // an empty list and none of the collector fields below apply; collectors are labelled by
        // their Name.
        Func<SolarCollectorWrapper, int, string> collectorName = (d, _) => d.Name;     // Nom capteur
        // The cell function discards the item index, so every collector is given D107 here and the
        // same D108 to D127 cells below; only the label differs from one collector to the next.
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].area", SC, collectorName, _ => "D107",
            d => N(d.Area), (d, v) => d.Area = D(v)));                                 // Surface capteur
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].heat_loss_coef", SC, collectorName, _ => "D108",
            d => N(d.HeatLossCoef), (d, v) => d.HeatLossCoef = D(v)));                 // Coef perte lineaire K1
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].heat_loss_coef2", SC, collectorName, _ => "D109",
            d => N(d.HeatLossCoef2), (d, v) => d.HeatLossCoef2 = D(v)));               // Coef perte quadratique K2
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].eta0", SC, collectorName, _ => "D111",
            d => N(d.Eta0), (d, v) => d.Eta0 = D(v)));                                 // Rendement optique eta0
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].tube_length", SC, collectorName, _ => "D114",
            d => N(d.TubeLength), (d, v) => d.TubeLength = D(v)));                     // Longueur tube capteur
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].tube_heat_loss", SC, collectorName, _ => "D115",
            d => N(d.TubeHeatLoss), (d, v) => d.TubeHeatLoss = D(v)));                 // Coef perte tuyauterie
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].loop_efficiency", SC, collectorName, _ => "D116",
            d => N(d.LoopEfficiency), (d, v) => d.LoopEfficiency = D(v)));             // Rendement boucle vers reservoir
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].pump_power", SC, collectorName, _ => "D119",
            d => N(d.PumpPower), (d, v) => d.PumpPower = D(v)));                       // Puissance electrique pompe
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].standby_power", SC, collectorName, _ => "D120",
            d => N(d.StandbyPower), (d, v) => d.StandbyPower = D(v)));                 // Puissance electrique pompe hors-charge
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].angle_factor", SC, collectorName, _ => "D110",
            d => N(d.AngleFactor), (d, v) => d.AngleFactor = D(v)));                   // Facteur angle d'incidence
        // Orientation is kept as text, not a number: the setter trims and lowercases, so "  NE "
        // is stored as "ne", and the getter returns the stored string as is.
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].orient", SC, collectorName, _ => "D123",
            d => d.Orient, (d, v) => d.Orient = v.Trim().ToLowerInvariant()));        // Orientation
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].slope", SC, collectorName, _ => "D124",
            d => N(d.Slope), (d, v) => d.Slope = D(v)));                               // Inclinaison
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].horizon", SC, collectorName, _ => "D125",
            d => N(d.Horizon), (d, v) => d.Horizon = D(v)));                           // Horizon au-dessus de l'horizontal
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].sidefin_left", SC, collectorName, _ => "D126",
            d => N(d.SidefinLeft), (d, v) => d.SidefinLeft = D(v)));                   // Ombrage ailette gauche
        f.Add(new ModelField<SolarCollectorWrapper>("solar.collectors[].sidefin_right", SC, collectorName, _ => "D127",
            d => N(d.SidefinRight), (d, v) => d.SidefinRight = D(v)));                 // Ombrage ailette droite

        // ================= POMPE A CHALEUR ==================================
        IReadOnlyList<HeatPumpWrapper> Pac(Be05Model m) =>
            m.Building?.HeatPump == true && m.HeatPumps.Count > 0
            ? new[] { m.HeatPumps[0] } : Array.Empty<HeatPumpWrapper>();
        // Pac takes only the first heat pump, and only when the HeatPump flag is true and the list
        // is non-empty, which is what PacSlot(m, 0) would return; the first pump's fraction sits
        // in D134, the second's in D169.
        f.Add(new ModelField<HeatPumpWrapper>("heatpump.pac0.fraction", Pac, (_, _) => "", _ => "D134",
            d => N(d.Fraction), (d, v) => d.Fraction = D(v)));                         // PAC 1 fraction couverture C.F.
        // The compressor fields come from VpCompFields with a path prefix and a selector; HpRhSlot
        // yields the pump's RoomHeating as a one-item list, or nothing when the flag is off, the
        // index is out of range or RoomHeating is null.
        f.AddRange(VpCompFields("heatpump.pac0.roomheat", m => HpRhSlot(m, 0), (_, _) => ""));
        // Same pattern for the DHW compressor of the first pump, read from its Dhw member through
        // HpDhwSlot.
        f.AddRange(VpCompFields("heatpump.pac0.dhw", m => HpDhwSlot(m, 0), (_, _) => ""));

        // The second pump is reached through PacSlot(m, 1), so it needs at least two entries in
        // HeatPumps; with only one pump the pac1 entries yield nothing while pac0 still does.
        f.Add(new ModelField<HeatPumpWrapper>("heatpump.pac1.fraction", m => PacSlot(m, 1), (_, _) => "", _ => "D169",
            d => N(d.Fraction), (d, v) => d.Fraction = D(v)));                         // PAC 2 fraction couverture C.F.
        f.AddRange(VpCompFields("heatpump.pac1.roomheat", m => HpRhSlot(m, 1), (_, _) => ""));
        f.AddRange(VpCompFields("heatpump.pac1.dhw", m => HpDhwSlot(m, 1), (_, _) => ""));

        // ================= PHOTOVOLTAIQUE ===================================
        Func<PvPanelWrapper, int, string> panelName = (p, _) => p.Name;               // Nom panneau
        // Pv, declared after the return, only yields panels when Building?.PvPanel is true; each
        // panel is labelled by its Name and, as with collectors, all panels share cells D205 to
        // D214.
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].area", Pv, panelName, _ => "D205",
            p => N(p.Area), (p, v) => p.Area = D(v)));                                 // Surface panneau
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].peak_power", Pv, panelName, _ => "D206",
            p => N(p.PeakPower), (p, v) => p.PeakPower = D(v)));                       // Puissance crete
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].system_efficiency", Pv, panelName, _ => "D207",
            p => N(p.SystemEfficiency), (p, v) => p.SystemEfficiency = D(v)));         // Rendement systeme
        // Same trimming and lowercasing as the collector orientation, so panel orientations are
        // stored in lower case.
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].orient", Pv, panelName, _ => "D210",
            p => p.Orient, (p, v) => p.Orient = v.Trim().ToLowerInvariant()));        // Orientation
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].slope", Pv, panelName, _ => "D211",
            p => N(p.Slope), (p, v) => p.Slope = D(v)));                               // Inclinaison
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].horizon", Pv, panelName, _ => "D212",
            p => N(p.Horizon), (p, v) => p.Horizon = D(v)));                           // Horizon
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].sidefin_left", Pv, panelName, _ => "D213",
            p => N(p.SidefinLeft), (p, v) => p.SidefinLeft = D(v)));                   // Ombrage ailette gauche
        f.Add(new ModelField<PvPanelWrapper>("pv_panels[].sidefin_right", Pv, panelName, _ => "D214",
            p => N(p.SidefinRight), (p, v) => p.SidefinRight = D(v)));                 // Ombrage ailette droite

        // ================= EOLIENNES ========================================
        Func<WindMillWrapper, int, string> windName = (w, _) => w.Name;               // Nom eolienne
        // Wi gates windmills on Building?.Windmill in the same way as Pv; every windmill field
        // sits in one of D221 to D227 regardless of item index.
        f.Add(new ModelField<WindMillWrapper>("windmills[].nominal_power", Wi, windName, _ => "D221",
            w => N(w.NominalPower), (w, v) => w.NominalPower = D(v)));                 // Puissance nominale
        f.Add(new ModelField<WindMillWrapper>("windmills[].nominal_wind_speed", Wi, windName, _ => "D222",
            w => N(w.NominalWindSpeed), (w, v) => w.NominalWindSpeed = D(v)));         // Vitesse vent nominale
        f.Add(new ModelField<WindMillWrapper>("windmills[].start_wind_speed", Wi, windName, _ => "D223",
            w => N(w.StartWindSpeed), (w, v) => w.StartWindSpeed = D(v)));             // Vitesse vent demarrage
        f.Add(new ModelField<WindMillWrapper>("windmills[].height", Wi, windName, _ => "D225",
            w => N(w.Height), (w, v) => w.Height = D(v)));                             // Hauteur
        f.Add(new ModelField<WindMillWrapper>("windmills[].rotor_diameter", Wi, windName, _ => "D226",
            w => N(w.RotorDiameter), (w, v) => w.RotorDiameter = D(v)));               // Diametre rotor
        f.Add(new ModelField<WindMillWrapper>("windmills[].roughness_length", Wi, windName, _ => "D227",
            w => N(w.RoughnessLength), (w, v) => w.RoughnessLength = D(v)));           // Longueur de rugosite

        // ================= REFROIDISSEMENT ==================================
        Func<CoolingWrapper, int, string> coolLabel = (_, _) => "";
        // Cool yields the single Cooling object only when Building?.CoolingFraction is greater
        // than zero and Cooling is not null; a null Building makes the lifted comparison false,
        // and a fraction of 0 hides these five fields even if Cooling exists.
        f.Add(new ModelField<CoolingWrapper>("cooling.el_dem", Cool, coolLabel, _ => "D234",
            c => N(c.ElDem), (c, v) => c.ElDem = D(v)));                               // Demande electrique
        f.Add(new ModelField<CoolingWrapper>("cooling.heat_dem", Cool, coolLabel, _ => "D235",
            c => N(c.HeatDem), (c, v) => c.HeatDem = D(v)));                           // Demande de chaleur
        f.Add(new ModelField<CoolingWrapper>("cooling.load_factor", Cool, coolLabel, _ => "D236",
            c => N(c.LoadFactor), (c, v) => c.LoadFactor = D(v)));                     // Facteur de charge
        f.Add(new ModelField<CoolingWrapper>("cooling.heat_cap_pc", Cool, coolLabel, _ => "D237",
            c => N(c.HeatCapPc), (c, v) => c.HeatCapPc = D(v)));                       // Capacite chaleur
        f.Add(new ModelField<CoolingWrapper>("cooling.additional_cooling", Cool, coolLabel, _ => "D238",
            c => N(c.AdditionalCooling), (c, v) => c.AdditionalCooling = D(v)));       // Refroidissement additionnel

        // ================= DISTRIBUTION CHAUFFAGE ===========================
        IReadOnlyList<HeatDistributionWrapper> HeatDist(Be05Model m) =>
            m.HeatDistribution is { } h ? new[] { h } : Array.Empty<HeatDistributionWrapper>();
        // HeatDist wraps HeatDistribution in a one-item array when it is not null, giving this
        // single-object section the same list shape every ModelField selector returns.
        Func<HeatDistributionWrapper, int, string> distLabel = (_, _) => "";
        f.Add(new ModelField<HeatDistributionWrapper>("heating_dem_dist.inlet_temp", HeatDist, distLabel, _ => "C9",
            h => N(h.InletTemp), (h, v) => h.InletTemp = D(v)));                       // Temp depart
        f.Add(new ModelField<HeatDistributionWrapper>("heating_dem_dist.return_temp", HeatDist, distLabel, _ => "C10",
            h => N(h.ReturnTemp), (h, v) => h.ReturnTemp = D(v)));                     // Temp retour
        // Tube type is an integer: the getter formats it with Inv, and the setter rounds the
        // parsed number before the cast; Math.Round defaults to rounding half to even, so "2.5"
        // becomes 2 and "3.5" becomes 4.
        f.Add(new ModelField<HeatDistributionWrapper>("heating_dem_dist.tube_type", HeatDist, distLabel, _ => "C11",
            h => h.TubeType.ToString(Inv), (h, v) => h.TubeType = (int)Math.Round(D(v)))); // Type de tube

        // ================= MAINTENANCE ======================================
        // -- Pompes (lecture seule) --
        IReadOnlyList<Be05Model> Model(Be05Model m) => new[] { m };
        // Model wraps the whole Be05Model as the single item, so the pump values below, computed
        // by PumpPnom and PumpFp from the model itself, fit the same per-item shape.
        Func<Be05Model, int, string> pumpLabel = (_, _) => "";
        // Passing null as the setter makes these pump entries read-only; each of the four pump
        // keys appears in one pnom entry (column C) and one Pstd entry (column D), in rows 16 to
        // 19.
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_const_year].pnom", Model, pumpLabel, _ => "C16",
            v => N(PumpPnom(v, "pump_const_year")), null));                            // P nom annuelle
        // Pstd is rendered only when PumpPnom for the same key is above zero; a zero or negative
        // nominal power gives an empty string for D16 and PumpFp is not called.
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_const_year].Pstd", Model, pumpLabel, _ => "D16",
            v => PumpPnom(v, "pump_const_year") > 0 ? N(PumpFp(v, "pump_const_year")) : "", null)); // P std annuelle
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_const_hs].pnom", Model, pumpLabel, _ => "C17",
            v => N(PumpPnom(v, "pump_const_hs")), null));                              // P nom chauffage saison
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_const_hs].Pstd", Model, pumpLabel, _ => "D17",
            v => PumpPnom(v, "pump_const_hs") > 0 ? N(PumpFp(v, "pump_const_hs")) : "", null)); // P std chauffage saison
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_timereg_hs].pnom", Model, pumpLabel, _ => "C18",
            v => N(PumpPnom(v, "pump_timereg_hs")), null));                            // P nom regulee saison
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_timereg_hs].Pstd", Model, pumpLabel, _ => "D18",
            v => PumpPnom(v, "pump_timereg_hs") > 0 ? N(PumpFp(v, "pump_timereg_hs")) : "", null)); // P std regulee saison
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_combi].pnom", Model, pumpLabel, _ => "C19",
            v => N(PumpPnom(v, "pump_combi")), null));                                 // P nom combi
        f.Add(new ModelField<Be05Model>("maintenance.pumps[pump_combi].Pstd", Model, pumpLabel, _ => "D19",
            v => PumpPnom(v, "pump_combi") > 0 ? N(PumpFp(v, "pump_combi")) : "", null)); // P std combi

        // -- Tubes : une ligne par tube a partir de 31 --
        IReadOnlyList<HeatTubeWrapper> Tubes(Be05Model m) => m.HeatDistribution?.Tubes ?? Array.Empty<HeatTubeWrapper>();
        // Tubes falls back to an empty array when HeatDistribution is null or its Tubes is null;
        // unlike most repeated items here, tubes get one row each because the cell function adds
        // the item index to 31.
        Func<HeatTubeWrapper, int, string> tubeName = (d, _) => d.Name;
        // Tube 0 goes to B31 and tube 2 to B33; columns B to G of that row hold name, length, psi
        // value, b factor and the two yes/no flags. The name setter stores the text untrimmed.
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].name", Tubes, tubeName, i => $"B{31 + i}",
            d => d.Name, (d, v) => d.Name = v));                                        // Nom tube
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].length", Tubes, tubeName, i => $"C{31 + i}",
            d => N(d.Length), (d, v) => d.Length = D(v)));                               // Longueur simple sans indication de sens
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].psi_value", Tubes, tubeName, i => $"D{31 + i}",
            d => N(d.PsiValue), (d, v) => d.PsiValue = D(v)));                           // Psi valeur tuyauterie
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].b_factor", Tubes, tubeName, i => $"E{31 + i}",
            d => N(d.BFactor), (d, v) => d.BFactor = D(v)));                             // Integration resistance
        // Yes/no flags are written as "J" or "N"; the setter sets true only for an exact "J", so
        // "j", " J" or an empty cell all give false.
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].outdoor_comp", Tubes, tubeName, i => $"F{31 + i}",
            d => d.OutdoorComp ? "J" : "N",
            (d, v) => d.OutdoorComp = v == "J"));                                       // Tube exterieur
        f.Add(new ModelField<HeatTubeWrapper>("heating_dem_dist.heat_tubes[].closed_summer", Tubes, tubeName, i => $"G{31 + i}",
            d => d.ClosedSummer ? "J" : "N",
            (d, v) => d.ClosedSummer = v == "J"));                                      // Boucle fermee sur ete

        // -- Production ECS --
        IReadOnlyList<DhwSystemWrapper> DhwSys(Be05Model m) => m.DhwSystem is { } sys ? new[] { sys } : Array.Empty<DhwSystemWrapper>();
        // DhwSys wraps DhwSystem in a one-item array when present; its consumption and temperature
        // fields sit in C58 and C60.
        Func<DhwSystemWrapper, int, string> dhwLabel = (_, _) => "";
        f.Add(new ModelField<DhwSystemWrapper>("domestic_hot_water.dhw_system.consumption", DhwSys, dhwLabel, _ => "C58",
            d => N(d.Consumption), (d, v) => d.Consumption = D(v)));                    // Conso 24h par personne
        f.Add(new ModelField<DhwSystemWrapper>("domestic_hot_water.dhw_system.temperature", DhwSys, dhwLabel, _ => "C60",
            d => N(d.Temperature), (d, v) => d.Temperature = D(v)));                    // Temp prelevement ECS
        // Tanks comes from DhwSystem.Tanks, or an empty array if either is null; every tank maps
        // to the same cells between C66 and F79, labelled by the tank's Name.
        IReadOnlyList<DhwTankWrapper> Tanks(Be05Model m) => m.DhwSystem?.Tanks ?? Array.Empty<DhwTankWrapper>();
        Func<DhwTankWrapper, int, string> tankName = (t, _) => t.Name;                 // Nom cuve ECS
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.temperature", Tanks, tankName, _ => "C69",
            t => N(t.OutletTemp), (t, v) => t.OutletTemp = D(v)));                      // Temp sonde fonc. la plus haute
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.heat_loss", Tanks, tankName, _ => "C73",
            t => N(t.HeatLoss), (t, v) => t.HeatLoss = D(v)));                          // Coef perte global
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.pump_power", Tanks, tankName, _ => "C79",
            t => N(t.PumpPower), (t, v) => t.PumpPower = D(v)));                        // Puissance pompe primaire
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.load_efficiency", Tanks, tankName, _ => "F79",
            t => N(t.LoadEff), (t, v) => t.LoadEff = D(v)));                            // Efficacite charge externe
        // The tank count is parsed as a number and rounded half to even before the cast, so "1.5"
        // stores 2, "2.5" also stores 2 and "0.4" stores 0.
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.count", Tanks, tankName, _ => "C66",
            t => t.Count.ToString(Inv), (t, v) => t.Count = (int)Math.Round(D(v))));   // Nombre de cuves
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.dhw_part", Tanks, tankName, _ => "C67",
            t => N(t.DhwPart), (t, v) => t.DhwPart = D(v)));                            // Part ECS
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.volume", Tanks, tankName, _ => "C68",
            t => N(t.Volume), (t, v) => t.Volume = D(v)));                              // Volume cuve ECS
        // ElHeat is stored as a coded grandeur: the setter trims and uppercases the cell text and
        // wraps it, so "ab" becomes ".DHW_AB.", and the getter returns the stored string
        // unchanged.
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.el_heat", Tanks, tankName, _ => "C70", t => t.ElHeat,
            (t, v) => t.ElHeat = ".DHW_" + v.Trim().ToUpperInvariant() + "."));          // Resistance integree (grandeur DHW_*)
        // Same J/N rule as the tube flags: only an exact "J" sets SolarHeat to true.
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.solar_heat", Tanks, tankName, _ => "C72",
            t => t.SolarHeat ? "J" : "N", (t, v) => t.SolarHeat = v == "J"));          // Chaud par solaire
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.b_factor", Tanks, tankName, _ => "C74",
            t => N(t.BFactor), (t, v) => t.BFactor = D(v)));                            // Integration resistance
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.regulated", Tanks, tankName, _ => "D79",
            t => t.Regulated ? "J" : "N", (t, v) => t.Regulated = v == "J"));          // Recuperation chauffage regulee
        // The exposed tank surface is stored the same way as ElHeat, with the ".DHW_" prefix and a
        // trailing dot added on write.
        f.Add(new ModelField<DhwTankWrapper>("domestic_hot_water.dhw_system.attachment.tank_surface_exposed", Tanks, tankName, _ => "C85", t => t.TankSurfaceExposed,
            (t, v) => t.TankSurfaceExposed = ".DHW_" + v.Trim().ToUpperInvariant() + "."));// Surface exposee (grandeur DHW_*)

        // The helpers after the return are local functions, which C# binds by name anywhere in the
        // enclosing body, so they can be used above their declarations; Pv and Wi are static
        // because they capture nothing.
        return f;
        // Local function helpers
        IReadOnlyList<CoolingWrapper> Cool(Be05Model m) =>
            m.Building?.CoolingFraction > 0 && m.Cooling is { } c ? new[] { c } : Array.Empty<CoolingWrapper>();
        // PacSlot returns the pump at index i as a one-item list when the HeatPump flag is true
        // and HeatPumps has more than i entries; it is only called here with i = 1.
        IReadOnlyList<HeatPumpWrapper> PacSlot(Be05Model m, int i) =>
            m.Building?.HeatPump == true && m.HeatPumps.Count > i
            ? new[] { m.HeatPumps[i] } : Array.Empty<HeatPumpWrapper>();
        // HpRhSlot repeats PacSlot's checks and also requires RoomHeating to be non-null; the
        // pattern binds it to rh, so the array holds that sub-object rather than the pump.
        IReadOnlyList<VpCompWrapper> HpRhSlot(Be05Model m, int i) =>
            m.Building?.HeatPump == true && m.HeatPumps.Count > i && m.HeatPumps[i].RoomHeating is { } rh
            ? new[] { rh } : Array.Empty<VpCompWrapper>();
        // Same as HpRhSlot, but for the pump's Dhw member, bound to dhw.
        IReadOnlyList<VpCompWrapper> HpDhwSlot(Be05Model m, int i) =>
            m.Building?.HeatPump == true && m.HeatPumps.Count > i && m.HeatPumps[i].Dhw is { } dhw
            ? new[] { dhw } : Array.Empty<VpCompWrapper>();
        // With a false or null PvPanel flag this returns an empty array even when PvPanels holds
        // entries, so no panel field yields items.
        static IReadOnlyList<PvPanelWrapper> Pv(Be05Model m) =>
            m.Building?.PvPanel == true ? m.PvPanels : Array.Empty<PvPanelWrapper>();
        static IReadOnlyList<WindMillWrapper> Wi(Be05Model m) =>
            m.Building?.Windmill == true ? m.WindMills : Array.Empty<WindMillWrapper>();
    }
}
