/*
 * Builds two XML reports from one monthly energy calculation result. BuildResXml makes a results
 * document of 35 monthly tables, and BuildKeyXml makes a key-figure document of annual values per
 * square metre. Each builder creates a document declared as ISO-8859-1 and adds a root stamped
 * with the assembly version, the local time and the building name. It then appends tables from the
 * private Show* methods in a fixed order and turns the whole tree into a string through
 * SerializeXml. The monthly tables share a few helpers. Table adds a header row, DataRowWithRowId
 * writes twelve month cells plus a sum, and SumArrays adds 12-element arrays. All numbers are
 * formatted with Danish culture, so decimals use commas.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BeCalc.Calculation;
using BeCalc.Climate;
using BeCalc.Enums;
using BeCalc.Model;

namespace BeCalc.Results
{
    /// <summary>
    /// Serialiserer BE05 resultater til XML.
    /// Returnerer XML-strengen i stedet for at skrive til fil (skal skrives af UI/CLI laget).
    /// </summary>
    public static class BeCalcXmlSerializer
    {
        /// <summary>
        /// Every ratio in this class uses this as its "effectively zero" cutoff: when a divisor is
        /// at or below 1e-06, the ratio is written as 0 instead of a huge or infinite value.
        /// </summary>
        private const double Delta = 1e-06;

        /// <summary>
        /// Every number written to the XML goes through this culture, so 12.5 with one decimal
        /// becomes "12,5". The literal "0,0" strings in ShowTotalHeatLoss follow the same format.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Da =
            System.Globalization.CultureInfo.GetCultureInfo("da-DK");

        private static readonly string AssemblyVersion =
            typeof(BeCalcXmlSerializer).Assembly.GetName().Version?.ToString() ?? "0.0.0.0";

        /// <summary>Bygger resultat-XML (be05results)</summary>
        public static string BuildResXml(MonthlyResults res, Be05Model model, ClimateData climate, bool prettyFormat = true)
        {
            // The declaration names ISO-8859-1. SerializeXml writes through a writer that reports
            // the same encoding, which keeps the emitted declaration in agreement with the
            // writer's settings.
            var doc = new XDocument(new XDeclaration("1.0", "ISO-8859-1", null));
            // The date attribute is local time from DateTime.Now, formatted day.month.year
            // hour.minute with dots, so two runs within the same minute get the same stamp.
            var root = new XElement("be05results",
                new XAttribute("version", AssemblyVersion),
                new XAttribute("date", DateTime.Now.ToString("dd.MM.yyyy HH.mm")),
                new XAttribute("company", "Contoso"),
                new XAttribute("model", model.Building.Name));
            doc.Add(root);

            // The title table carries only head and id attributes and no rows. It comes first so a
            // reader of the document meets the building name before any data.
            root.Add(new XElement("table",
                new XAttribute("head", "Be26 resultater: " + model.Building.Name),
                new XAttribute("id", "title_res")));

            // Most per-m² rows in the results document divide by the heated area alone.
            double refArea = model.Building.HeatedArea;
            // PV per m², mechanical cooling and total heat loss divide by heated area plus half
            // the heated basement instead. For example, 100 m² with a 40 m² heated basement gives
            // 100 + 0.5·40 = 120 m².
            double refAreaPlusHalfBasement = model.Building.HeatedArea + 0.5 * model.Building.HeatedBasement;

            // The order of these Add calls is the order of the tables in the output. Each id
            // string becomes both the table id and the prefix of every row id in that table, for
            // example "energydemand_heat".
            root.Add(ShowEnergyDemand(res, model, "energydemand"));
            root.Add(ShowElDemandWithoutFactors(res, "electricwithoutfactors"));
            root.Add(ShowElDemandWithFactors(res, model, "electricwithfactors"));
            root.Add(ShowTotalEnergyWithFactors(res, model, refArea, "totalenergyfactors"));
            root.Add(ShowHeatDemandExt(res, model, refArea, "externalheat"));
            root.Add(ShowElDemandExtService(res, model, "externalelectricservice"));
            root.Add(ShowElDemandExtOther(res, model, "externalelectricother"));
            root.Add(ShowRoomHeatingReq(res, refArea, "roomheatingreq"));
            root.Add(ShowRoomHeatingFulfil(res, "roomheatingfulfil"));
            root.Add(ShowHotWaterConsumption(res, "hotwaterconsumption"));
            root.Add(ShowHotWaterSupply(res, model, climate, "hotwatersupply"));
            root.Add(ShowHotWaterHeatReq(res, refArea, "hotwaterheatreq"));
            root.Add(ShowHotWaterHeatFulfil(res, "hotwaterheatfulfil"));
            root.Add(ShowElHeat(res, refArea, "electricheating"));
            root.Add(ShowElDhw(res, refArea, "electrichotwater"));
            root.Add(ShowElVent(res, refArea, "electricventilation"));
            root.Add(ShowBoilerHeat(res, "boilerheat"));
            root.Add(ShowBoilerEl(res, refArea, "boilerelectric"));
            root.Add(ShowHeatPumpHeat(res, "heatpumpheat"));
            root.Add(ShowHeatPumpEl(res, refArea, "heatpumpelectric"));
            root.Add(ShowSolarColHeat(res, "solarcollectorheat"));
            root.Add(ShowSolarColEl(res, refArea, "solarcollectorelectric"));
            root.Add(ShowElLightReq(res, refArea, "lightingreq"));
            root.Add(ShowElLightOther(res, refArea, "lightingother"));
            root.Add(ShowElApp(res, refArea, "appliances"));
            root.Add(ShowElDemandProfile(res, model, "electricprofile"));
            root.Add(ShowElDemandProfilePerM2(res, model, "electricprofileperm2"));
            root.Add(ShowPvKwh(res, model, "pvkwh"));
            root.Add(ShowPvKwhPerM2(res, refAreaPlusHalfBasement, "pvkwhperm2"));
            root.Add(ShowPvFactor(res, model, "pvfactor"));
            root.Add(ShowHeatDemand(res, refArea, "heatdemand"));
            root.Add(ShowMechCooling(res, refAreaPlusHalfBasement, "mechcooling"));
            root.Add(ShowSummerComfort(res, "summercomfort"));
            root.Add(ShowTotalHeatLoss(model, refAreaPlusHalfBasement, "totalheatlosses"));
            root.Add(ShowFuelUse(res, model, "fueluse"));

            // The document is complete only after all tables are added. Serialization happens
            // once, at the end.
            return SerializeXml(doc, prettyFormat);
        }

        /// <summary>Bygger nøgletals-XML (be05key_fig)</summary>
        public static string BuildKeyXml(MonthlyResults res, Be05Model model, ClimateData climate, bool prettyFormat = true)
        {
            // Same declaration and root attributes as BuildResXml; only the root element name
            // differs.
            var doc = new XDocument(new XDeclaration("1.0", "ISO-8859-1", null));
            var root = new XElement("be05key_fig",
                new XAttribute("version", AssemblyVersion),
                new XAttribute("date", DateTime.Now.ToString("dd.MM.yyyy HH.mm")),
                new XAttribute("company", "Contoso"),
                new XAttribute("model", model.Building.Name));
            doc.Add(root);

            // Every key figure divides by this area: heated area plus half the heated basement.
            // For example, 200 + 0.5·60 = 230 m². When it is zero or negative, each computed
            // demand value is written as 0, while limit and correction rows are still written.
            double volume = model.Building.HeatedArea + 0.5 * model.Building.HeatedBasement;

            // Five energy-frame tables share one demand figure but each gets its own limit from
            // EnergyFrameCalc. The head text before the first comma becomes the row label.
            root.Add(ShowEnergyFrameTable(res, model, volume, "Renoveringsklasse 2, kWh/m² år",
                Calculation.EnergyFrameCalc.EFrameRen2(model.Building), "energyframe_ren2"));
            root.Add(ShowEnergyFrameTable(res, model, volume, "Renoveringsklasse 1, kWh/m² år",
                Calculation.EnergyFrameCalc.EFrameBR2010(model.Building), "energyframe_ren1"));
            root.Add(ShowEnergyFrameTable(res, model, volume, "Energiramme BR 2018, kWh/m² år",
                Calculation.EnergyFrameCalc.EFrameBR(model.Building), "energyframe_br2018"));
            root.Add(ShowEnergyFrameTable(res, model, volume, "Renovering nulemissionsklasse, kWh/m² år",
                Calculation.EnergyFrameCalc.EFrameRenZEB(model.Building), "energyframe_renzeb"));
            root.Add(ShowEnergyFrameTable(res, model, volume, "Energiramme lavenergi, kWh/m² år",
                Calculation.EnergyFrameCalc.EFrameClass1(model.Building), "energyframe_lowenergy"));
            root.Add(ShowContributionKey(res, volume, "contribution"));
            root.Add(ShowNetDemandKey(res, volume, "netreq"));
            root.Add(ShowSelectedElKey(res, volume, "selected_el"));
            root.Add(ShowTotalElKey(res, volume, "total_el"));
            root.Add(ShowInstLossesKey(res, volume, "heat_loss_inst"));
            root.Add(ShowSpecialSourcesKey(res, volume, "output_spec"));

            return SerializeXml(doc, prettyFormat);
        }

        /// <summary>
        /// Pretty mode indents and uses the platform newline. Compact mode turns indentation off
        /// and sets an empty newline string, so the whole document comes out on one line.
        /// </summary>
        private static string SerializeXml(XDocument doc, bool prettyFormat)
        {
            var settings = new XmlWriterSettings
            {
                Encoding = Encoding.GetEncoding("ISO-8859-1"),
                OmitXmlDeclaration = false,
                Indent = prettyFormat,
                NewLineHandling = prettyFormat ? NewLineHandling.Replace : NewLineHandling.None,
                NewLineChars = prettyFormat ? Environment.NewLine : string.Empty,
            };

            // XmlWriter writing to a TextWriter takes the encoding for its declaration from that
            // writer. A plain StringWriter reports UTF-16, so this subclass reports ISO-8859-1 to
            // keep the emitted declaration consistent with the document.
            using var stringWriter = new StringWriterWithEncoding(settings.Encoding);
            using (var writer = XmlWriter.Create(stringWriter, settings))
            {
                // Saving inside the inner using block disposes and flushes the XmlWriter before
                // the buffer is read. Reading the StringWriter earlier could return incomplete
                // text.
                doc.Save(writer);
            }
            // The result is still a .NET string. Its declared encoding only matches the bytes if
            // the caller writes it out as ISO-8859-1.
            return stringWriter.ToString();
        }

        // --- Key figure (nøgletals) tables ---

        private static XElement ShowEnergyFrameTable(MonthlyResults res, Be05Model model,
            double aeg, string head, double limit, string id)
        {
            // The energy-frame table has no monthly header row; it holds only single-value rows
            // built by ValueRowWithId.
            var t = new XElement("table",
                new XAttribute("head", head),
                new XAttribute("id", id));

            // One annual weighted-energy figure in kWh/m², computed the same way in each of the
            // five frame tables.
            double atotal = GetTotalPrimaryEnergyKwhPerM2(res, model, aeg);
            // The label is the head up to its first comma, with "Energiramme " added in front
            // unless it already starts with that word. "Renoveringsklasse 2, kWh/m² år" becomes
            // "Energiramme Renoveringsklasse 2", while "Energiramme BR 2018, kWh/m² år" stays
            // "Energiramme BR 2018".
            string label = head.Split(',')[0];
            if (!label.StartsWith("Energiramme"))
                label = "Energiramme " + label;
            // Four rows: the uncorrected limit, the building's correction, their sum and the
            // demand. A limit of 30 plus a correction of 5 gives a total of 35, to compare with
            // the demand row.
            var rows = new[]
            {
                ValueRowWithId(id + "_limit", label + ", uden korrektion", limit, 1),
                ValueRowWithId(id + "_add_spec", "Korrektion for særlige betingelser", model.Building.EnergyFrameCorrection, 1),
                ValueRowWithId(id + "_total", "Samlet energiramme", limit + model.Building.EnergyFrameCorrection, 1),
                ValueRowWithId(id + "_demand", "Samlet energibehov", atotal, 1),
            };
            foreach (var r in rows) t.Add(r);
            return t;
        }

        private static XElement ShowContributionKey(MonthlyResults res, double aeg, string id)
        {
            // Two annual contributions per m²: delivered heat and building-operation electricity.
            var t = new XElement("table",
                new XAttribute("head", "Bidrag til energibehovet, kWh/m² år"),
                new XAttribute("id", id));

            // Heat is the year's QBlDel sum scaled by 1000 and divided by area. For example, 12
            // over 120 m² gives 100.
            double heatKWh = aeg > 0 ? res.QBlDel.Sum() * 1000 / aeg : 0;
            // For each month, He·1000 minus QVe2015 at the same scale; the year total is then
            // multiplied by 1.9 and divided by area. Zip stops at the shorter of the two arrays.
            double elKWh = aeg > 0
                ? res.He.Zip(res.QVe2015, (h, v) => h * 1000 - v).Sum() * 1.9 / aeg
                : 0;

            t.Add(ValueRowWithId(id + "_heat", "Varme", heatKWh, 1));
            t.Add(ValueRowWithId(id + "_electricity", "El til bygningsdrift", elKWh, 1));
            return t;
        }

        private static XElement ShowNetDemandKey(MonthlyResults res, double aeg, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Netto behov, kWh/m² år"),
                new XAttribute("id", id));

            // Room heating uses the ready-made annual scalar QhGrossAnnual instead of summing a
            // monthly array.
            t.Add(ValueRowWithId(id + "_room_heating", "Rumopvarmning",
                aeg > 0 ? res.QhGrossAnnual * 1000 / aeg : 0, 1));

            // Hot water adds the central, electric and gas heating arrays to all five loss arrays
            // before taking the year total, so losses are part of the net demand here.
            double dhwTotal = SumArrays(res.QDhw, res.QHwEl, res.QHwGas, res.QHwLsCnt,
                res.QHwLsCon, res.QHwLsTub, res.QHwLsEl, res.QHwLsGas).Sum();
            t.Add(ValueRowWithId(id + "_dhw", "Varmt brugsvand",
                aeg > 0 ? dhwTotal * 1000 / aeg : 0, 1));

            // Cooling is the annual ClDem sum per area, with the same ×1000 scaling as the other
            // rows.
            t.Add(ValueRowWithId(id + "_cooling", "Køling",
                aeg > 0 ? res.ClDem.Sum() * 1000 / aeg : 0, 1));

            return t;
        }

        private static XElement ShowSelectedElKey(MonthlyResults res, double aeg, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Udvalgte elbehov, kWh/m² år"),
                new XAttribute("id", id));

            // With a zero inverse, every row in this table becomes 0 when the area is zero or
            // negative. No row is divided by zero.
            double aegInv = aeg > 0 ? 1.0 / aeg : 0;

            t.Add(ValueRowWithId(id + "_lighting", "Belysning",
                (res.QElLight.Sum() + res.QElLightStb.Sum() + res.QElLightWork.Sum()) * 1000 * aegInv, 1));
            t.Add(ValueRowWithId(id + "_room_heating", "Opvarmning af rum",
                SumArrays(res.QHdEl, res.ElVf).Sum() * 1000 * aegInv, 1));
            // Hot water combines tank heating, trace heating and local electric heaters with the
            // hot-water pump electricity.
            t.Add(ValueRowWithId(id + "_dhw", "Opvarmning af varmt brugsvand",
                (SumArrays(res.QHwDkCnt, res.QHwDkTub, res.QHwDkEl).Sum() * 1000 + res.QElDhwPump.Sum() * 1000) * aegInv, 1));
            t.Add(ValueRowWithId(id + "_heat_pump", "Varmepumpe",
                SumArrays(res.QVpRoom, res.QVpStb, res.QVpDhw, res.QVpHwStb).Sum() * 1000 * aegInv, 1));
            t.Add(ValueRowWithId(id + "_fans", "Ventilatorer",
                res.QElVent.Sum() * 1000 * aegInv, 1));
            // The pumps row adds heating pumps, solar pumps and the hot-water pump electricity.
            t.Add(ValueRowWithId(id + "_pumps", "Pumper",
                (SumArrays(res.QElPump, res.QScPump).Sum() * 1000 + res.QElDhwPump.Sum() * 1000) * aegInv, 1));
            t.Add(ValueRowWithId(id + "_cooling", "Køling",
                res.QCool.Sum() * 1000 * aegInv, 1));
            // Only one fifth of ClOt counts, the same share used wherever ClOt enters an
            // electricity total in this class.
            t.Add(ValueRowWithId(id + "_ot_cooling", "Overtemperatur i rum",
                aeg > 0 ? res.ClOt.Sum() * 1000 / (5 * aeg) : 0, 1));

            return t;
        }

        private static XElement ShowTotalElKey(MonthlyResults res, double aeg, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Samlet elbehov, kWh/m² år"),
                new XAttribute("id", id));

            // Per month: He minus QHdEl, plus one fifth of ClOt, all scaled by 1000. For example,
            // He 2, QHdEl 0.5 and ClOt 1 give 1500 + 200 = 1700.
            double[] elTot = new double[12];
            for (int i = 0; i < 12; i++)
                elTot[i] = (res.He[i] - res.QHdEl[i]) * 1000 + res.ClOt[i] * 1000 / 5.0;

            // Appliance and other-lighting arrays are each scaled by 1000 before adding, so every
            // addend is on the same scale as elTot. Only the year total is then divided by area.
            double el = SumArrays(
                elTot,
                res.QElApp.Select(v => v * 1000).ToArray(),
                res.QElAppNight.Select(v => v * 1000).ToArray(),
                res.QElAppSpec.Select(v => v * 1000).ToArray(),
                res.QElAppAlways.Select(v => v * 1000).ToArray(),
                res.QElLightWorkAdd.Select(v => v * 1000).ToArray(),
                res.QElLightNight.Select(v => v * 1000).ToArray(),
                res.QElLightSup.Select(v => v * 1000).ToArray(),
                res.QElLightOutdoor.Select(v => v * 1000).ToArray())
                .Sum();

            t.Add(ValueRowWithId(id + "_demand", "Elbehov",
                aeg > 0 ? el / aeg : 0, 1));

            return t;
        }

        private static XElement ShowInstLossesKey(MonthlyResults res, double aeg, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Varmetab fra installationer, kWh/m² år"),
                new XAttribute("id", id));

            // Room-heating losses are QHdTub alone.
            t.Add(ValueRowWithId(id + "_room_heating", "Rumopvarmning",
                aeg > 0 ? res.QHdTub.Sum() * 1000 / aeg : 0, 1));

            // Hot-water losses sum the central tank, connection pipe, circulation pipe and both
            // local heater loss arrays.
            double dhwTotal = SumArrays(res.QHwLsCnt, res.QHwLsCon, res.QHwLsTub, res.QHwLsEl, res.QHwLsGas).Sum();
            t.Add(ValueRowWithId(id + "_dhw", "Varmt brugsvand",
                aeg > 0 ? dhwTotal * 1000 / aeg : 0, 1));

            return t;
        }

        private static XElement ShowSpecialSourcesKey(MonthlyResults res, double aeg, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Ydelse fra særlige kilder, kWh/m² år"),
                new XAttribute("id", id));

            // One multiplier serves all four rows. For example, an area of 230 gives 1000/230 ≈
            // 4.35, and it is 0 when the area is not positive.
            double factor = aeg > 0 ? 1000.0 / aeg : 0;

            t.Add(ValueRowWithId(id + "_solar_heat", "Solvarme",
                SumArrays(res.QScHeat, res.QScDhw).Sum() * factor, 1));
            t.Add(ValueRowWithId(id + "_heat_pump", "Varmepumpe",
                SumArrays(res.QVpHt, res.QVpHw).Sum() * factor, 1));
            // Solar cells and wind use the annual scalars QPvAnnual and QWindAnnual, not monthly
            // arrays.
            t.Add(ValueRowWithId(id + "_solar_cells", "Solceller",
                res.QPvAnnual * factor, 1));
            t.Add(ValueRowWithId(id + "_wind_mills", "Vindmøller",
                res.QWindAnnual * factor, 1));

            return t;
        }

        private static double GetTotalPrimaryEnergyKwhPerM2(MonthlyResults res, Be05Model model, double aeg)
        {
            // An area at or below Delta gives 0, so the demand row in each frame table reads 0,0
            // instead of infinity.
            if (aeg <= Delta) return 0;

            // District heating weights fuel by 0.85; every other heat supply weights it by 1.0.
            double fuelFac = model.Building.HeatSupply == HeatSupplyType.DistrictHeat ? 0.85 : 1.0;
            const double elFac = 1.9;

            double total = 0;
            for (int i = 0; i < 12; i++)
            {
                // Building electricity at the ×1000 scale, with one fifth of ClOt added. For
                // example, He 2 and ClOt 0.5 give 2000 + 100 = 2100.
                double el = res.He[i] * 1000 + res.ClOt[i] * 1000 / 5.0;
                double vBld = res.QVeDirectBld[i] + res.QBatToBld[i];
                double vOther = res.QVeDirectOther[i] + res.QBatToOther[i];
                // Grid power is weighted by 1.9, renewables used in the building count once,
                // renewables used for other purposes are subtracted, and export is offset by 0.9.
                // With el 2100, vBld 300, vOther 50 and export 100: 1.9·1800 + 300 − 50 − 90 =
                // 3580.
                double elSum = elFac * (el - vBld) + vBld - vOther
                               - (elFac - 1) * res.QVeToGrid[i];
                // Fuel is boiler delivery plus gas used for local water heaters, on the MWh-scale
                // arrays, which is why elSum is divided by 1000 before it is added.
                double fuelBld = res.QBlDel[i] + res.QHwGasFuel[i];
                double row = fuelFac * fuelBld + elSum / 1000;
                total += row;
            }
            // The summed months are scaled by 1000 and divided by area. The formula matches
            // ShowTotalEnergyWithFactors row by row, so the frame demand equals that table's
            // annual kWh/m² figure when both use the same area.
            return total * 1000 / aeg;
        }

        private static XElement ValueRowWithId(string rowId, string label, double val, int decimals = 1)
        {
            // Single-value row: the row id goes in an attribute, the label in a child named "id",
            // and the number in "value", with no month cells.
            return new XElement("row",
                new XAttribute("id", rowId),
                new XElement("id", label),
                new XElement("value", val.ToString($"F{decimals}", Da)));
        }

        // --- Energibehov ---

        private static XElement ShowEnergyDemand(MonthlyResults res, Be05Model model, string id)
        {
            // Heat and electricity demand per month, in MWh, both with two decimals.
            var t = Table("Energibehov (MWh)", id, "MWh");

            // The flag is true for every heat supply except Electric. Only then does heat start
            // from boiler use minus its loss plus gas for water heaters; otherwise it starts at
            // zero.
            bool electric = model.Building.HeatSupply != HeatSupplyType.Electric;
            double[] heat = new double[12];
            if (electric)
                for (int i = 0; i < 12; i++) heat[i] = res.QBlUse[i] - res.QBlLoss[i];
            double[] heatSum = electric ? SumArrays(heat, res.QHwGasFuel) : ConstArray(0);
            // When a cooling model exists, ClDem × AdditionalCooling × HeatDem is added in every
            // month. This adds into heatSum in place, which works because SumArrays and ConstArray
            // both return fresh arrays.
            for (int i = 0; i < 12; i++)
                if (model.Cooling != null)
                    heatSum[i] += res.ClDem[i] * model.Cooling.AdditionalCooling * model.Cooling.HeatDem;
            t.Add(DataRowWithRowId(id + "_heat", "Varme", heatSum, 2));

            double[] elSum = new double[12];
            // Electricity is He plus one fifth of ClOt, kept in MWh to match the table.
            for (int i = 0; i < 12; i++)
                elSum[i] = res.He[i] + res.ClOt[i] / 5.0;
            t.Add(DataRowWithRowId(id + "_electricity", "El", elSum, 2));

            return t;
        }

        // --- Elbehov uden/med faktorer ---

        private static XElement ShowElDemandWithoutFactors(MonthlyResults res, string id)
        {
            var t = Table("Elbehov (uden energifaktorer) (kWh)", id, "kWh");
            // The MWh building electricity is scaled by 1000. The renewable arrays are used as
            // they are, on that same scale.
            var no_bld = res.He.Select(v => v * 1000).ToArray();
            var no_ve = res.QVeDirectBld.Zip(res.QBatToBld, (d, b) => d + b).ToArray();
            // Grid supply is building electricity minus renewables reaching the building, direct
            // or via the battery. For example, 2000 − (300 + 100) = 1600.
            var from_grid = no_bld.Zip(no_ve, (t, v) => t - v).ToArray();
            var no_v = res.QVeDirectOther.Zip(res.QBatToOther, (d, b) => d + b).ToArray();

            t.Add(DataRowWithRowId(id + "_from_grid", "Bygningsdrift fra nettet", from_grid, 0));
            t.Add(DataRowWithRowId(id + "_from_ve", "Bygningsdrift fra VE", no_ve, 0));
            t.Add(DataRowWithRowId(id + "_ve_to_other", "VE til andet", no_v, 0));
            // Export to the grid is shown unweighted here; the weighted version is in
            // ShowElDemandWithFactors.
            t.Add(DataRowWithRowId(id + "_ve_to_grid", "VE til elnettet", res.QVeToGrid, 0));
            return t;
        }

        private static XElement ShowElDemandWithFactors(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Elbehov (med energifaktorer) (kWh)", id, "kWh");

            double[] el = new double[12];
            // Unlike the unweighted table, this base includes one fifth of ClOt.
            for (int i = 0; i < 12; i++)
                el[i] = res.He[i] * 1000 + res.ClOt[i] * 1000 / 5.0;

            var no_ve = res.QVeDirectBld.Zip(res.QBatToBld, (d, b) => d + b).ToArray();
            var no_bld = el.Zip(no_ve, (t, v) => t - v).ToArray();
            var no_v = res.QVeDirectOther.Zip(res.QBatToOther, (d, b) => d + b).ToArray();

            // Grid supply is multiplied by 1.9.
            var from_grid = no_bld.Select(v => 1.9 * v).ToArray();
            // Renewables sent to other uses are negated.
            var no_v_off = no_v.Select(v => -v).ToArray();
            // Export is offset at 0.9 per unit.
            var grid_off = res.QVeToGrid.Select(v => -0.9 * v).ToArray();

            double[] sum = new double[12];
            // The resulting row is the monthly weighted electricity. With grid 1800, renewables to
            // building 300, to other 50 and export 100: 3420 + 300 − 50 − 90 = 3580.
            for (int i = 0; i < 12; i++)
                sum[i] = from_grid[i] + no_ve[i] + no_v_off[i] + grid_off[i];

            t.Add(DataRowWithRowId(id + "_from_grid", "Bygningsdrift fra nettet", from_grid, 0));
            t.Add(DataRowWithRowId(id + "_from_ve", "Bygningsdrift fra VE", no_ve, 0));
            t.Add(DataRowWithRowId(id + "_ve_to_other_offset", "VE til andet (modregning)", no_v_off, 0));
            t.Add(DataRowWithRowId(id + "_ve_to_grid_offset", "VE til nettet (modregning)", grid_off, 0));
            t.Add(DataRowWithRowId(id + "_resulting", "Resulterende", sum, 0));
            return t;
        }

        private static XElement ShowTotalEnergyWithFactors(MonthlyResults res, Be05Model model, double AREA, string id)
        {
            var t = Table("Samlet energibehov (med energifaktorer) (MWh)", id, "MWh");
            // Fuel is boiler delivery plus gas for water heaters, in MWh.
            double[] fuelSum = SumArrays(res.QBlDel, res.QHwGasFuel);
            double fuelFac = model.Building.HeatSupply == HeatSupplyType.DistrictHeat ? 0.85 : 1.0;
            double[] arSum = new double[12];
            for (int i = 0; i < 12; i++)
            {
                double el = res.He[i] * 1000 + res.ClOt[i] * 1000 / 5.0;
                double vBld = res.QVeDirectBld[i] + res.QBatToBld[i];
                double vOther = res.QVeDirectOther[i] + res.QBatToOther[i];
                // Same weighting as GetTotalPrimaryEnergyKwhPerM2. Dividing elSum by 1000 brings
                // the electricity back to the MWh scale of the fuel before the two are added.
                double elSum = 1.9 * (el - vBld) + vBld - vOther - 0.9 * res.QVeToGrid[i];
                arSum[i] = fuelFac * fuelSum[i] + elSum / 1000;
            }
            t.Add(DataRowWithRowId(id + "_mwh", "MWh", arSum, 2));
            // With a non-positive area the kWh/m² row is left out entirely instead of being
            // written as zeros.
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    arSum.Select(v => v * 1000 / AREA).ToArray(), 1));
            return t;
        }

        // --- Andet forbrug: varme ---

        private static XElement ShowHeatDemandExt(MonthlyResults res, Be05Model model, double AREA, string id)
        {
            var t = Table("Varmebehov (MWh)", id, "MWh");

            double[] kedel = new double[12];
            // Boiler or district-heat contribution is use minus the boiler's loss.
            for (int i = 0; i < 12; i++)
                kedel[i] = res.QBlUse[i] - res.QBlLoss[i];
            t.Add(DataRowWithRowId(id + "_boiler_district", "Kedel/fjernvarme", kedel, 2));

            // A missing OtherHeating, or an efficiency at or below Delta, gives 1.0, which leaves
            // QHdGas unchanged. With 0.8, a month of 4 becomes 4 / 0.8 = 5.
            double eff = model.OtherHeating?.Efficiency > Delta ? model.OtherHeating.Efficiency : 1.0;
            double[] gasVaerelse = res.QHdGas.Select(v => v / eff).ToArray();
            t.Add(DataRowWithRowId(id + "_gas_radiator", "Gasstrålevarmere", gasVaerelse, 2));
            t.Add(DataRowWithRowId(id + "_gas_dhw", "Gasvandvarmere", res.QHwGasFuel, 2));

            double[] cooling = new double[12];
            var cool = model.Cooling;
            // Unlike ShowEnergyDemand, cooling is added only in months where ClDem is positive,
            // and stays 0 when there is no cooling model.
            if (cool != null)
                for (int i = 0; i < 12; i++)
                    if (res.ClDem[i] > 0)
                        cooling[i] = res.ClDem[i] * cool.AdditionalCooling * cool.HeatDem;
            t.Add(DataRowWithRowId(id + "_cooling", "Køling", cooling, 2));

            // The total adds the four rows shown, so it matches their sum month by month.
            double[] total = SumArrays(kedel, gasVaerelse, res.QHwGasFuel, cooling);
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 2));

            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v * 1000 / AREA).ToArray(), 1));
            return t;
        }

        // --- Andet forbrug: el fordelt på service-type ---

        private static XElement ShowElDemandExtService(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Elbehov. Bygningsdrift (kWh)", id, "kWh");
            // This table divides by heated area only, without the basement share.
            double AREA = model.Building.HeatedArea;

            // Other and Warehouse buildings count general lighting as building operation. Every
            // other type reports it under other electricity in ShowElDemandExtOther.
            bool isIndustrialOrWarehouse = model.Building.BuildingType == BuildingType.Other ||
                model.Building.BuildingType == BuildingType.Warehouse;

            t.Add(DataRowWithRowId(id + "_central_heat", "Centralvarmeanlæg",
                res.QElPump.Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_dhw", "Varmt brugsvand", SumArrays(
                res.QHwDkCnt.Select(v => v * 1000).ToArray(),
                res.QHwDkTub.Select(v => v * 1000).ToArray(),
                res.QElDhwPump.Select(v => v * 1000).ToArray()), 0));
            t.Add(DataRowWithRowId(id + "_ventilation", "Ventilationsanlæg",
                SumArrays(res.QElVent, res.ElVf).Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_boiler_district", "Kedel/fjernvarme",
                SumArrays(res.QBlBurn, res.QBlAuto).Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_heat_pump", "Varmepumpe",
                SumArrays(res.QVpRoom, res.QVpStb, res.QVpDhw, res.QVpHwStb).Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_solar_heat", "Solvarme",
                SumArrays(res.QScPump, res.QScAuto).Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_room_heating", "Rumopvarmning",
                res.QHdEl.Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_local_el_wh", "Dec. elvandvarmere",
                res.QHwDkEl.Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_cooling", "Køling",
                res.QCool.Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_ot_cooling", "Overtemperatur nedkøling",
                res.ClOt.Select(v => v * 1000 / 5.0).ToArray(), 0));

            // For non-industrial types the lighting row is all zeros but is still written, so the
            // row set stays the same for every building type.
            double[] lighting = isIndustrialOrWarehouse
                ? SumArrays(res.QElLight, res.QElLightStb, res.QElLightWork).Select(v => v * 1000).ToArray()
                : ConstArray(0);
            t.Add(DataRowWithRowId(id + "_lighting", "Belysning", lighting, 0));

            // The total is He plus one fifth of ClOt scaled by 1000, taken from the results
            // directly instead of adding the rows above.
            double[] total = SumArrays(
                res.He.Select(v => v * 1000).ToArray(),
                res.ClOt.Select(v => v * 1000 / 5.0).ToArray());
            t.Add(DataRowWithRowId(id + "_total", "I alt til bygningsdrift", total, 1));

            // The total is already at the ×1000 scale, so it is divided by area without a further
            // factor.
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));

            return t;
        }

        // --- Andet forbrug: el fordelt på forbrugstype ---

        private static XElement ShowElDemandExtOther(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Elbehov. Andet elforbrug (kWh)", id, "kWh");
            double AREA = model.Building.HeatedArea;

            bool isIndustrialOrWarehouse = model.Building.BuildingType == BuildingType.Other ||
                model.Building.BuildingType == BuildingType.Warehouse;

            // The two branches split lighting between this table and the building-operation table
            // without overlap. Other and Warehouse types keep only the four additional lighting
            // arrays here; every other type also gets general, standby and work lighting.
            double[] other = isIndustrialOrWarehouse
                ? SumArrays(res.QElLightWorkAdd, res.QElLightNight, res.QElLightOutdoor, res.QElLightSup)
                : SumArrays(res.QElLight, res.QElLightStb, res.QElLightWork,
                    res.QElLightWorkAdd, res.QElLightNight, res.QElLightOutdoor, res.QElLightSup);

            t.Add(DataRowWithRowId(id + "_lighting", "Anden belysning",
                other.Select(v => v * 1000).ToArray(), 0));

            double[] equipment = SumArrays(res.QElApp, res.QElAppNight, res.QElAppSpec, res.QElAppAlways);
            t.Add(DataRowWithRowId(id + "_equipment", "Apperatur",
                equipment.Select(v => v * 1000).ToArray(), 0));

            // The ×1000 scaling is applied once to the combined MWh arrays; the rows above scale
            // their own copies.
            double[] total = SumArrays(other, equipment).Select(v => v * 1000).ToArray();
            t.Add(DataRowWithRowId(id + "_total", "I alt til andet", total, 0));

            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));

            return t;
        }

        // --- Rumopvarmning ---

        private static XElement ShowRoomHeatingReq(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Rumopvarmning, Varmebehov (MWh)", id, "MWh");
            // Room heating demand is heat in the rooms, plus heat from ventilation coils, plus
            // pipe loss.
            double[] sum = SumArrays(res.QhGross, res.QhVf, res.QHdTub);

            t.Add(DataRowWithRowId(id + "_in_room", "I rum", res.QhGross, 2));
            t.Add(DataRowWithRowId(id + "_heat_coil", "Vent. varmefl.", res.QhVf, 2));
            t.Add(DataRowWithRowId(id + "_pipe_loss", "Rørtab", res.QHdTub, 2));
            t.Add(DataRowWithRowId(id + "_total", "I alt", sum, 2));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "I alt, kWh/m²",
                    sum.Select(v => v * 1000 / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowRoomHeatingFulfil(MonthlyResults res, string id)
        {
            var t = Table("Rumopvarmning, Dækning af varmebehov (MWh)", id, "MWh");
            // Boiler or district-heat delivery comes from QHdHt.
            double[] district = res.QHdHt;

            t.Add(DataRowWithRowId(id + "_boiler_district", "Kedel/fjernvarme", district, 2));
            t.Add(DataRowWithRowId(id + "_solar_heat", "Solvarmeanlæg", res.QScHeat, 2));
            t.Add(DataRowWithRowId(id + "_heat_pump", "Varmepumpe", res.QVpHt, 2));
            t.Add(DataRowWithRowId(id + "_el_room_heat", "El-rumopvarmning", res.QHdEl, 2));
            t.Add(DataRowWithRowId(id + "_el_vent_coil", "El-VF i ventilationsanlæg", res.ElVf, 2));
            t.Add(DataRowWithRowId(id + "_wood_stoves", "Brændeovne mm.", res.QHdGas, 2));
            // The total adds all six supply rows, so it matches the rows above.
            t.Add(DataRowWithRowId(id + "_total", "I alt",
                SumArrays(district, res.QScHeat, res.QVpHt, res.QHdEl, res.ElVf, res.QHdGas), 2));
            return t;
        }

        // --- Varmt brugsvand ---

        private static XElement ShowHotWaterConsumption(MonthlyResults res, string id)
        {
            var t = Table("Varmt brugsvand, Varmtvandsbehov (m3)", id, "m3");
            // Water volume, written with one decimal.
            t.Add(DataRowWithRowId(id + "_total", "Samlet forbrug", res.QDhwM3, 1));
            return t;
        }

        private static XElement ShowHotWaterSupply(MonthlyResults res, Be05Model model, ClimateData climate, string id)
        {
            var t = Table("Varmt brugsvand, Forsyning (m3)", id, "m3");
            double[] elc = new double[12];
            double[] gas = new double[12];
            // The local electric and gas volumes are computed per month by HotWaterCalc with month
            // indexes 0 to 11. Central volume and the total come from the results.
            for (int i = 0; i < 12; i++)
            {
                elc[i] = HotWaterCalc.ElDhwConsDec(model, climate, i);
                gas[i] = HotWaterCalc.GasDhwConsDec(model, climate, i);
            }
            t.Add(DataRowWithRowId(id + "_central", "Centralanlæg", res.QDhwM3Cnt, 1));
            t.Add(DataRowWithRowId(id + "_local_el", "Decentrale elvarmere", elc, 1));
            t.Add(DataRowWithRowId(id + "_local_gas", "Decentrale gasvarmere", gas, 1));
            // The total row is QDhwM3 from the results, not the sum of the three rows above.
            t.Add(DataRowWithRowId(id + "_total", "I alt", res.QDhwM3, 1));
            return t;
        }

        private static XElement ShowHotWaterHeatReq(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Varmt brugsvand, Varmebehov (MWh)", id, "MWh");
            // Losses from the central tank, connection pipe, circulation pipe and both kinds of
            // local heaters.
            double[] tab = SumArrays(res.QHwLsCnt, res.QHwLsCon, res.QHwLsTub, res.QHwLsEl, res.QHwLsGas);

            t.Add(DataRowWithRowId(id + "_central_tank", "Central VVB", res.QDhw, 2));
            t.Add(DataRowWithRowId(id + "_local_el", "Dec. elvarmer", res.QHwEl, 2));
            t.Add(DataRowWithRowId(id + "_local_gas", "Dec. gasvarmer", res.QHwGas, 2));
            t.Add(DataRowWithRowId(id + "_heating_total", "Opvarmning i alt",
                SumArrays(res.QDhw, res.QHwEl, res.QHwGas), 2));
            t.Add(DataRowWithRowId(id + "_loss_central_tank", "Tab central VVB", res.QHwLsCnt, 2));
            t.Add(DataRowWithRowId(id + "_loss_central_tube", "Tab tilslutningsrør til VVB", res.QHwLsCon, 2));
            t.Add(DataRowWithRowId(id + "_loss_pipe", "VBV rørtab", res.QHwLsTub, 2));
            t.Add(DataRowWithRowId(id + "_loss_local_el", "Tab dec. elvandvarmere", res.QHwLsEl, 2));
            t.Add(DataRowWithRowId(id + "_loss_local_gas", "Tab dec. gasvandvarmere", res.QHwLsGas, 2));
            t.Add(DataRowWithRowId(id + "_total_loss", "Tab i alt", tab, 2));

            // The total is heating plus losses, which equals the "Opvarmning i alt" row plus the
            // "Tab i alt" row.
            double[] total = SumArrays(res.QDhw, res.QHwEl, res.QHwGas, tab);
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 2));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v * 1000 / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowHotWaterHeatFulfil(MonthlyResults res, string id)
        {
            var t = Table("Varmt brugsvand, Dækning af varmebehov (MWh)", id, "MWh");
            t.Add(DataRowWithRowId(id + "_boiler_district", "Kedel/fjernvarme", res.QDhwNet, 2));
            t.Add(DataRowWithRowId(id + "_solar_heat", "Solvarmeanlæg", res.QScDhw, 2));
            t.Add(DataRowWithRowId(id + "_heat_pump", "Varmepumpe", res.QVpHw, 2));
            t.Add(DataRowWithRowId(id + "_el_central_tank", "El-opv. af central-VVB", res.QHwDkCnt, 2));
            t.Add(DataRowWithRowId(id + "_el_trace_pipes", "El-tracing af VBV rør", res.QHwDkTub, 2));
            t.Add(DataRowWithRowId(id + "_local_el", "Dec. elvandvarmere", res.QHwDkEl, 2));
            t.Add(DataRowWithRowId(id + "_local_gas", "Dec. gasvandvarmere", res.QHwDkGas, 2));
            // The total adds all seven supply rows.
            t.Add(DataRowWithRowId(id + "_total", "I alt",
                SumArrays(res.QDhwNet, res.QScDhw, res.QVpHw, res.QHwDkCnt,
                          res.QHwDkTub, res.QHwDkEl, res.QHwDkGas), 2));
            return t;
        }

        // --- El per anlæg ---

        private static XElement ShowElHeat(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov i varmeanlæg (kWh)", id, "kWh");
            // Direct room heating and heating pumps, each scaled by 1000.
            var direct = res.QHdEl.Select(v => v * 1000).ToArray();
            var pumps = res.QElPump.Select(v => v * 1000).ToArray();
            double[] total = SumArrays(direct, pumps);

            t.Add(DataRowWithRowId(id + "_direct", "Direkte rumopvarmning", direct, 0));
            t.Add(DataRowWithRowId(id + "_pumps", "Pumper", pumps, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowElDhw(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov i varmtbrugsvandsanlæg (kWh)", id, "kWh");
            var tank = res.QHwDkCnt.Select(v => v * 1000).ToArray();
            var trace = res.QHwDkTub.Select(v => v * 1000).ToArray();
            var charging = res.QElDhwPumpCharg.Select(v => v * 1000).ToArray();
            // Circulation is total hot-water pump electricity minus the charging pump part. For
            // example, (0.05 − 0.02)·1000 = 30. Tank, trace, charging and circulation together
            // therefore equal tank + trace + QElDhwPump.
            var circ = res.QElDhwPump.Zip(res.QElDhwPumpCharg, (tot, c) => (tot - c) * 1000).ToArray();
            double[] total = SumArrays(tank, trace, charging, circ);

            t.Add(DataRowWithRowId(id + "_central_tank", "El-opv. af central-VVB", tank, 0));
            t.Add(DataRowWithRowId(id + "_trace_pipes", "El-tracing af VBV rør", trace, 0));
            // The charging pump row is written with two decimals while the other rows use none.
            t.Add(DataRowWithRowId(id + "_pipes_charging", "Ladekredspumpe", charging, 2));
            t.Add(DataRowWithRowId(id + "_pipes_circulation", "Cirkulationspumpe vbv", circ, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowElVent(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov i ventilationsanlæg (kWh)", id, "kWh");
            var coil = res.ElVf.Select(v => v * 1000).ToArray();
            var fans = res.QElVent.Select(v => v * 1000).ToArray();
            // The total is summed before scaling, so it equals coil plus fans.
            double[] total = SumArrays(res.ElVf, res.QElVent).Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_ht_coil", "Varmeflader", coil, 0));
            t.Add(DataRowWithRowId(id + "_fans", "Ventilatorer", fans, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowBoilerHeat(MonthlyResults res, string id)
        {
            var t = Table("Kedel/fjernvarmeveksler, Varme (MWh)", id, "MWh");
            // Delivered heat, fuel use and the boiler's usable loss, in MWh.
            t.Add(DataRowWithRowId(id + "_performance", "Ydelse", res.QBlDel, 2));
            t.Add(DataRowWithRowId(id + "_consumption", "Forbrug", res.QBlUse, 2));
            t.Add(DataRowWithRowId(id + "_useful_loss", "Udnytteligt varmetab", res.QBlLoss, 2));

            double[] eff = new double[12];
            for (int i = 0; i < 12; i++)
                eff[i] = res.QBlUse[i] > Delta ? 100.0 * res.QBlDel[i] / res.QBlUse[i] : 0;

            double sumDel = res.QBlDel.Sum();
            double sumUse = res.QBlUse.Sum();
            // The annual value is the ratio of the sums, not an average of the months. January at
            // 9/10 and July at 0.5/1 give 9.5/11 ≈ 86 in the sum column, not the 70 an average
            // would give.
            double annualEff = sumUse > Delta ? 100.0 * sumDel / sumUse : 0;

            t.Add(DataRowWithIdAndCustomSum(id + "_efficiency", "Virkningsgrad", eff, annualEff, 0));
            return t;
        }

        private static XElement ShowBoilerEl(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Kedel/fjernvarmeveksler, Elbehov (kWh)", id, "kWh");
            // Burner and automatics electricity, each scaled by 1000.
            var burner = res.QBlBurn.Select(v => v * 1000).ToArray();
            var auto = res.QBlAuto.Select(v => v * 1000).ToArray();
            double[] total = SumArrays(burner, auto);

            t.Add(DataRowWithRowId(id + "_burner", "Brænder, kWh", burner, 0));
            t.Add(DataRowWithRowId(id + "_automatics", "Automatik, kWh", auto, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowHeatPumpHeat(MonthlyResults res, string id)
        {
            var t = Table("Varmepumpe, Varme (MWh)", id, "MWh");
            // Heat-pump output for room heating plus output for hot water.
            double[] total = SumArrays(res.QVpHt, res.QVpHw);

            t.Add(DataRowWithRowId(id + "_performance_room", "Ydelse, Rumopvarmning", res.QVpHt, 2));
            t.Add(DataRowWithRowId(id + "_performance_dhw", "Ydelse, VBV", res.QVpHw, 2));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 2));
            // The sum column holds annual coverage from AnnualCoverage, because adding twelve
            // monthly fractions would mean nothing.
            t.Add(DataRowWithIdAndCustomSum(id + "_contrib_room", "Dækningsgr. Rumopvarmning",
                res.FVpHt, AnnualCoverage(res.QVpHt, res.FVpHt), 2));
            t.Add(DataRowWithIdAndCustomSum(id + "_contrib_dhw", "Dækningsgr. VBV",
                res.FVpHw, AnnualCoverage(res.QVpHw, res.FVpHw), 2));
            return t;
        }

        private static double AnnualCoverage(double[] energy, double[] fraction)
        {
            // Monthly demand is rebuilt as energy divided by coverage, and the annual figure is
            // total energy over total rebuilt demand. For example, January 3 at 0.5 gives demand 6
            // and February 1 at 0.25 gives demand 4, so the result is 4 / 10 = 0.4.
            double annualEnergy = 0, annualDemand = 0;
            for (int i = 0; i < 12; i++)
            {
                // Months with coverage at or below Delta are skipped entirely, their energy
                // included, which avoids dividing by zero.
                if (fraction[i] > Delta)
                {
                    annualEnergy += energy[i];
                    annualDemand += energy[i] / fraction[i];
                }
            }
            // The result is 0 when no month has usable coverage.
            return annualDemand > Delta ? annualEnergy / annualDemand : 0;
        }

        private static XElement ShowHeatPumpEl(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Varmepumpe, Elbehov (kWh)", id, "kWh");
            t.Add(DataRowWithRowId(id + "_room_heat", "Elbehov, rumopvarmning", res.QVpRoom.Select(v => v * 1000).ToArray(), 0));
            // The standby rows use two decimals because their values are small next to the
            // operating rows.
            t.Add(DataRowWithRowId(id + "_room_heat_stb", "Elbehov, stb. rumopvarmning", res.QVpStb.Select(v => v * 1000).ToArray(), 2));
            t.Add(DataRowWithRowId(id + "_dhw", "Elbehov, VBV", res.QVpDhw.Select(v => v * 1000).ToArray(), 0));
            t.Add(DataRowWithRowId(id + "_dhw_stb", "Elbehov, stb. VBV", res.QVpHwStb.Select(v => v * 1000).ToArray(), 2));

            // The total is summed before scaling, so it equals the four rows above.
            var total = SumArrays(res.QVpRoom, res.QVpStb, res.QVpDhw, res.QVpHwStb).Select(v => v * 1000).ToArray();
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowSolarColHeat(MonthlyResults res, string id)
        {
            var t = Table("Solvarmeanlæg, Varme (MWh)", id, "MWh");
            // Solar-collector output for room heating plus output for hot water. The coverage rows
            // below use AnnualCoverage in the same way as the heat-pump table.
            double[] total = SumArrays(res.QScHeat, res.QScDhw);

            t.Add(DataRowWithRowId(id + "_performance_room", "Ydelse, Rumopvarmning", res.QScHeat, 2));
            t.Add(DataRowWithRowId(id + "_performance_dhw", "Ydelse, VBV", res.QScDhw, 2));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 2));
            t.Add(DataRowWithIdAndCustomSum(id + "_contrib_room", "Dækningsgr. Rumopvarmning",
                res.FScHeat, AnnualCoverage(res.QScHeat, res.FScHeat), 2));
            t.Add(DataRowWithIdAndCustomSum(id + "_contrib_dhw", "Dækningsgr. VBV",
                res.FScDhw, AnnualCoverage(res.QScDhw, res.FScDhw), 2));
            return t;
        }

        private static XElement ShowSolarColEl(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Solvarmeanlæg, Elbehov (kWh)", id, "kWh");
            var pump = res.QScPump.Select(v => v * 1000).ToArray();
            var auto = res.QScAuto.Select(v => v * 1000).ToArray();
            // The total is summed before scaling, so it equals pump plus automatics.
            double[] total = SumArrays(res.QScPump, res.QScAuto).Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_pump", "Pumpe", pump, 0));
            t.Add(DataRowWithRowId(id + "_automatics", "Automatik", auto, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowElLightReq(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov til belysning. Indgår i bygningens ydeevne (kWh)", id, "kWh");
            // These three lighting kinds are the ones the table head counts toward the building's
            // performance.
            var general = res.QElLight.Select(v => v * 1000).ToArray();
            var stb = res.QElLightStb.Select(v => v * 1000).ToArray();
            var work = res.QElLightWork.Select(v => v * 1000).ToArray();
            double[] total = SumArrays(res.QElLight, res.QElLightStb, res.QElLightWork).Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_general", "Almen i brugstiden", general, 0));
            t.Add(DataRowWithRowId(id + "_general_stb", "Alm. st.-by udenf. brug", stb, 0));
            t.Add(DataRowWithRowId(id + "_work", "Arbejdsbelysning i brugstid", work, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowElLightOther(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov til belysning. Anden belysning (kWh)", id, "kWh");
            var service = res.QElLightWorkAdd.Select(v => v * 1000).ToArray();
            var night = res.QElLightNight.Select(v => v * 1000).ToArray();
            var parking = res.QElLightSup.Select(v => v * 1000).ToArray();
            var outdoor = res.QElLightOutdoor.Select(v => v * 1000).ToArray();
            // Work-time additional, night, parking and outdoor lighting. The total adds the same
            // four arrays the rows show.
            double[] total = SumArrays(res.QElLightWorkAdd, res.QElLightNight,
                res.QElLightSup, res.QElLightOutdoor).Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_service", "I brugstiden", service, 0));
            t.Add(DataRowWithRowId(id + "_night", "Natforbrug", night, 0));
            t.Add(DataRowWithRowId(id + "_parking", "Parkeringskældre mv", parking, 0));
            t.Add(DataRowWithRowId(id + "_outdoor", "Udelys", outdoor, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowOtherLightingSummary(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Anden belysning i alt (kWh)", id, "kWh");
            // Single-row table with the year's four additional lighting arrays, scaled by 1000 and
            // added per month.
            var total = SumArrays(
                res.QElLightWorkAdd, res.QElLightNight,
                res.QElLightSup, res.QElLightOutdoor)
                .Select(v => v * 1000).ToArray();
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            return t;
        }

        private static XElement ShowElApp(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Elbehov til apperatur (kWh)", id, "kWh");
            // General, night, special in-use and always-on appliance electricity, each scaled by
            // 1000.
            var general = res.QElApp.Select(v => v * 1000).ToArray();
            var night = res.QElAppNight.Select(v => v * 1000).ToArray();
            var service = res.QElAppSpec.Select(v => v * 1000).ToArray();
            var always = res.QElAppAlways.Select(v => v * 1000).ToArray();
            // The total is summed before scaling, so it equals the four rows above.
            double[] total = SumArrays(res.QElApp, res.QElAppNight, res.QElAppSpec, res.QElAppAlways).Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_equipment", "Apperatur", general, 0));
            t.Add(DataRowWithRowId(id + "_night", "Natforbrug, apparatur", night, 0));
            t.Add(DataRowWithRowId(id + "_service", "Særligt app. i brugstiden", service, 0));
            t.Add(DataRowWithRowId(id + "_always", "Særligt app. altid", always, 0));
            t.Add(DataRowWithRowId(id + "_total", "I alt", total, 0));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    total.Select(v => v / AREA).ToArray(), 1));
            return t;
        }

        // --- Elbehov fordelt på brugsprofil ---

        private static XElement ShowElDemandProfile(MonthlyResults res, Be05Model model, string id)
        {
            // Splits the year's electricity into building-operation rows and other-electricity
            // rows. The final row adds the two subtotals, bldSum and otherSum.
            var t = Table("Elbehov fordelt på brugsprofil (kWh)", id, "kWh");
            bool isIndustrialOrWarehouse = model.Building.BuildingType == BuildingType.Other ||
                model.Building.BuildingType == BuildingType.Warehouse;

            // The room-heating row combines heating pumps, ventilation coils, burner, heat-pump
            // room heating and direct electric heating.
            double[] heatingPumps = SumArrays(
                res.QElPump.Select(v => v * 1000).ToArray(), res.ElVf.Select(v => v * 1000).ToArray(),
                res.QBlBurn.Select(v => v * 1000).ToArray(), res.QVpRoom.Select(v => v * 1000).ToArray(),
                res.QHdEl.Select(v => v * 1000).ToArray());
            var solarPumps = res.QScPump.Select(v => v * 1000).ToArray();
            // General lighting counts as building operation only for Other and Warehouse types;
            // the other types report it under otherInUse.
            var lighting = isIndustrialOrWarehouse
                ? res.QElLight.Select(v => v * 1000).ToArray() : ConstArray(0);
            var coolingTotal = new double[12];
            // Cooling is QCool plus one fifth of ClOt, both scaled by 1000.
            for (int i = 0; i < 12; i++)
                coolingTotal[i] = res.QCool[i] * 1000 + res.ClOt[i] * 1000 / 5.0;

            // Fans, plus work lighting for Other and Warehouse types, form the "in use" building-operation row.
            var fans = SumArrays(res.QElVent.Select(v => v * 1000).ToArray(),
                isIndustrialOrWarehouse ? res.QElLightWork.Select(v => v * 1000).ToArray() : ConstArray(0));
            // Standby lighting is building operation outside use hours only for Other and
            // Warehouse types; the other types place it in the night row.
            var lightStb = isIndustrialOrWarehouse
                ? res.QElLightStb.Select(v => v * 1000).ToArray() : ConstArray(0);
            // Constant building operation combines hot-water electricity, boiler and solar
            // automatics, heat-pump standby and heat-pump hot-water electricity.
            var otherPow = SumArrays(
                res.QHwDkCnt.Select(v => v * 1000).ToArray(), res.QHwDkTub.Select(v => v * 1000).ToArray(),
                res.QElDhwPump.Select(v => v * 1000).ToArray(), res.QHwDkEl.Select(v => v * 1000).ToArray(),
                res.QBlAuto.Select(v => v * 1000).ToArray(), res.QScAuto.Select(v => v * 1000).ToArray(),
                res.QVpStb.Select(v => v * 1000).ToArray(), res.QVpDhw.Select(v => v * 1000).ToArray(),
                res.QVpHwStb.Select(v => v * 1000).ToArray());

            // The subtotal adds all seven building rows, including the zero rows for types that
            // don't use them.
            double[] bldSum = SumArrays(heatingPumps, solarPumps, lighting, coolingTotal, fans, lightStb, otherPow);

            // The in-use other-electricity row: appliances, special appliances and extra work
            // lighting, plus general and work lighting for non-industrial types.
            var otherInUse = isIndustrialOrWarehouse
                ? SumArrays(res.QElApp, res.QElAppSpec, res.QElLightWorkAdd).Select(v => v * 1000).ToArray()
                : SumArrays(res.QElApp, res.QElAppSpec, res.QElLight, res.QElLightWork, res.QElLightWorkAdd).Select(v => v * 1000).ToArray();
            // Night use is always night appliances plus night lighting; non-industrial types also
            // add standby lighting.
            var night = isIndustrialOrWarehouse
                ? SumArrays(res.QElAppNight, res.QElLightNight).Select(v => v * 1000).ToArray()
                : SumArrays(res.QElAppNight, res.QElLightStb, res.QElLightNight).Select(v => v * 1000).ToArray();
            // Always-on use is constant appliances plus QElLightSup.
            var always = SumArrays(res.QElAppAlways, res.QElLightSup).Select(v => v * 1000).ToArray();
            var out_l = res.QElLightOutdoor.Select(v => v * 1000).ToArray();
            double[] otherSum = SumArrays(otherInUse, night, always, out_l);

            t.Add(DataRowWithRowId(id + "_room_heat", "Rumopvarmning", heatingPumps, 0));
            t.Add(DataRowWithRowId(id + "_solar", "Solvarmeanlæg", solarPumps, 0));
            t.Add(DataRowWithRowId(id + "_lighting", "Alm. Belysning", lighting, 0));
            t.Add(DataRowWithRowId(id + "_cooling", "Køling", coolingTotal, 0));
            t.Add(DataRowWithRowId(id + "_bld_in_use", "Bygningsdrift i brugstiden", fans, 0));
            t.Add(DataRowWithRowId(id + "_bld_outside", "Bygningsdrift - udenfor brugstiden", lightStb, 0));
            t.Add(DataRowWithRowId(id + "_bld_constant", "Bygningsdrift - konstant", otherPow, 0));
            t.Add(DataRowWithRowId(id + "_bld_total", "Bygningsdrift", bldSum, 0));

            t.Add(DataRowWithRowId(id + "_other_in_use", "Andet el i brugstiden", otherInUse, 0));
            t.Add(DataRowWithRowId(id + "_other_outside", "Andet el - udenfor brugstiden", night, 0));
            t.Add(DataRowWithRowId(id + "_other_constant", "Andet el - konstant", always, 0));
            t.Add(DataRowWithRowId(id + "_outdoor", "Udelys", out_l, 0));
            t.Add(DataRowWithRowId(id + "_other_total", "Andet elbehov", otherSum, 0));

            // The grand total adds the two subtotals month by month. Each lighting array lands in
            // exactly one of the two groups for either building type.
            double[] total = bldSum.Zip(otherSum, (b, o) => b + o).ToArray();
            t.Add(DataRowWithRowId(id + "_total", "Samlet elbehov", total, 0));
            return t;
        }

        private static XElement ShowElDemandProfilePerM2(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Elbehov fordelt på brugsprofil (kWh/m²)", id, "kWh/m²");
            // Unlike the kWh table, this one divides by heated area plus half the heated basement.
            double AREA = model.Building.HeatedArea + 0.5 * model.Building.HeatedBasement;

            // With a non-positive area, the three rows are written as zeros and nothing is
            // divided.
            if (AREA <= 0)
            {
                double[] zero = new double[12];
                t.Add(DataRowWithRowId(id + "_bld_total", "Bygningsdrift", zero, 2));
                t.Add(DataRowWithRowId(id + "_other_total", "Andet elbehov", zero, 2));
                t.Add(DataRowWithRowId(id + "_total", "Samlet elbehov", zero, 2));
                return t;
            }

            bool isIndustrialOrWarehouse = model.Building.BuildingType == BuildingType.Other ||
                model.Building.BuildingType == BuildingType.Warehouse;

            // Building operation here is built from the same arrays as in ShowElDemandProfile,
            // scaled by 1000 after they are added.
            double[] heatingPumps = SumArrays(
                res.QElPump, res.ElVf, res.QBlBurn, res.QVpRoom, res.QHdEl)
                .Select(v => v * 1000).ToArray();
            var solarPumps = res.QScPump.Select(v => v * 1000).ToArray();
            var lighting = isIndustrialOrWarehouse
                ? res.QElLight.Select(v => v * 1000).ToArray() : ConstArray(0);
            var coolingTotal = new double[12];
            for (int i = 0; i < 12; i++)
                coolingTotal[i] = res.QCool[i] * 1000 + res.ClOt[i] * 1000 / 5.0;

            var fans = SumArrays(res.QElVent, isIndustrialOrWarehouse ? res.QElLightWork : ConstArray(0)).Select(v => v * 1000).ToArray();
            var lightStb = isIndustrialOrWarehouse
                ? res.QElLightStb.Select(v => v * 1000).ToArray() : ConstArray(0);
            var otherPow = SumArrays(
                res.QHwDkCnt, res.QHwDkTub, res.QElDhwPump, res.QHwDkEl,
                res.QBlAuto, res.QScAuto, res.QVpStb, res.QVpDhw, res.QVpHwStb)
                .Select(v => v * 1000).ToArray();

            double[] bldSum = SumArrays(heatingPumps, solarPumps, lighting, coolingTotal, fans, lightStb, otherPow);

            // Other electricity uses the lighting split from ShowElDemandExtOther, so this row per
            // m² matches that table's total divided by this area.
            double[] in_use = isIndustrialOrWarehouse
                ? SumArrays(res.QElLightWorkAdd, res.QElLightNight, res.QElLightOutdoor, res.QElLightSup)
                : SumArrays(res.QElLight, res.QElLightStb, res.QElLightWork,
                    res.QElLightWorkAdd, res.QElLightNight, res.QElLightOutdoor, res.QElLightSup);
            // All four appliance arrays are added to the lighting before scaling by 1000.
            var all_ext = SumArrays(res.QElApp, res.QElAppNight, res.QElAppSpec,
                res.QElAppAlways, in_use)
                .Select(v => v * 1000).ToArray();

            t.Add(DataRowWithRowId(id + "_bld_total", "Bygningsdrift", bldSum.Select(v => v / AREA).ToArray(), 2));
            t.Add(DataRowWithRowId(id + "_other_total", "Andet elbehov", all_ext.Select(v => v / AREA).ToArray(), 2));
            // The total per m² is the two subtotals added and divided by area in one step.
            t.Add(DataRowWithRowId(id + "_total", "Samlet elbehov", bldSum.Zip(all_ext, (b, o) => (b + o) / AREA).ToArray(), 2));
            return t;
        }

        // --- Solceller, vindmølle, batteri ---

        private static XElement ShowPvKwh(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Solceller, vindmølle og batteri (kWh)", id, "kWh");
            // The battery flag only decides whether the two via-battery rows appear. The renewable
            // totals above them include battery flows either way.
            bool hasBattery = model.Building.Battery;
            var solar = res.QPv.Select(v => v * 1000).ToArray();
            var wind = res.QWind.Select(v => v * 1000).ToArray();
            // Total renewable output is PV plus wind, scaled by 1000.
            var eVEOut = res.QPv.Zip(res.QWind, (p, w) => (p + w) * 1000).ToArray();
            // Renewable supply to the building and to other uses each add direct use and battery
            // discharge.
            var vBldTotal = res.QVeDirectBld.Zip(res.QBatToBld, (d, b) => d + b).ToArray();
            var vOtheTotal = res.QVeDirectOther.Zip(res.QBatToOther, (d, b) => d + b).ToArray();

            t.Add(DataRowWithRowId(id + "_solar_output", "Solcellers ydelse", solar, 0));
            t.Add(DataRowWithRowId(id + "_wind_output", "Vindmøllers ydelse", wind, 0));
            t.Add(DataRowWithRowId(id + "_ve_total", "Samlet VE ydelse", eVEOut, 0));
            // The building-supply total is written with one decimal; the rows beside it use none.
            t.Add(DataRowWithRowId(id + "_to_building", "VE dækning af bygningsdrift", vBldTotal, 1));
            t.Add(DataRowWithRowId(id + "_to_building_direct", "- direkte", res.QVeDirectBld, 0));
            if (hasBattery)
                t.Add(DataRowWithRowId(id + "_to_building_via_battery", "- via batteri", res.QBatToBld, 0));
            t.Add(DataRowWithRowId(id + "_to_other", "VE dækning af andet elbehov", vOtheTotal, 0));
            t.Add(DataRowWithRowId(id + "_to_other_direct", "- direkte", res.QVeDirectOther, 0));
            if (hasBattery)
                t.Add(DataRowWithRowId(id + "_to_other_via_battery", "- via batteri", res.QBatToOther, 0));
            t.Add(DataRowWithRowId(id + "_to_grid", "VE til elnettet", res.QVeToGrid, 0));
            return t;
        }

        private static XElement ShowPvKwhPerM2(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Solceller, vindmølle og batteri (kWh/m²)", id, "kWh/m²");
            // With an area at or below Delta, the six rows are all written as zeros, so the row
            // ids stay the same as in the normal case.
            if (AREA <= Delta)
            {
                double[] zero = new double[12];
                t.Add(DataRowWithRowId(id + "_solar_output", "Solcellers ydelse", zero, 2));
                t.Add(DataRowWithRowId(id + "_wind_output", "Vindmøllers ydelse", zero, 2));
                t.Add(DataRowWithRowId(id + "_ve_total", "Samlet VE ydelse", zero, 2));
                t.Add(DataRowWithRowId(id + "_to_building", "VE dækning af bygningsdrift", zero, 2));
                t.Add(DataRowWithRowId(id + "_to_other", "VE dækning af andet elbehov", zero, 2));
                t.Add(DataRowWithRowId(id + "_to_grid", "VE til elnettet", zero, 2));
                return t;
            }

            // PV and wind are scaled by 1000 before dividing by area. The distribution arrays are
            // divided as they are.
            var solar = res.QPv.Select(v => v * 1000 / AREA).ToArray();
            var wind = res.QWind.Select(v => v * 1000 / AREA).ToArray();
            var eVEOut = res.QPv.Zip(res.QWind, (p, w) => (p + w) * 1000 / AREA).ToArray();
            var vBldTotal = res.QVeDirectBld.Zip(res.QBatToBld, (d, b) => (d + b) / AREA).ToArray();
            var vOtheTotal = res.QVeDirectOther.Zip(res.QBatToOther, (d, b) => (d + b) / AREA).ToArray();

            t.Add(DataRowWithRowId(id + "_solar_output", "Solcellers ydelse", solar, 2));
            t.Add(DataRowWithRowId(id + "_wind_output", "Vindmøllers ydelse", wind, 2));
            t.Add(DataRowWithRowId(id + "_ve_total", "Samlet VE ydelse", eVEOut, 2));
            t.Add(DataRowWithRowId(id + "_to_building", "VE dækning af bygningsdrift", vBldTotal, 2));
            t.Add(DataRowWithRowId(id + "_to_other", "VE dækning af andet elbehov", vOtheTotal, 2));
            t.Add(DataRowWithRowId(id + "_to_grid", "VE til elnettet", res.QVeToGrid.Select(v => v / AREA).ToArray(), 2));
            return t;
        }

        private static XElement ShowPvFactor(MonthlyResults res, Be05Model model, string id)
        {
            var t = Table("Solceller, vindmølle og batteri (Faktor)", id, "Faktor");
            bool isIndustrialOrWarehouse = model.Building.BuildingType == BuildingType.Other ||
                model.Building.BuildingType == BuildingType.Warehouse;

            // Building-operation demand combines heating pumps, ventilation coils, burner,
            // heat-pump room heating and direct electric heating.
            double[] powerBld = SumArrays(
                res.QElPump, res.ElVf, res.QBlBurn, res.QVpRoom, res.QHdEl)
                .Select(v => v * 1000).ToArray();
            var sol = res.QScPump.Select(v => v * 1000).ToArray();
            // Lighting counts toward building demand only for Other and Warehouse types; here that
            // means general plus standby lighting.
            var lightTot = isIndustrialOrWarehouse
                ? SumArrays(res.QElLight, res.QElLightStb).Select(v => v * 1000).ToArray()
                : ConstArray(0);
            var coolingTot = new double[12];
            for (int i = 0; i < 12; i++)
                coolingTot[i] = res.QCool[i] * 1000 + res.ClOt[i] * 1000 / 5.0;
            // Fans and work lighting are included for every building type.
            var otherPow = SumArrays(res.QElVent, res.QElLightWork).Select(v => v * 1000).ToArray();
            var constants = SumArrays(
                res.QHwDkCnt, res.QHwDkTub, res.QElDhwPump, res.QHwDkEl,
                res.QBlAuto, res.QScAuto, res.QVpStb, res.QVpDhw, res.QVpHwStb)
                .Select(v => v * 1000).ToArray();

            // The building-demand total that the renewable supply to the building is measured
            // against.
            double[] dSumBld = SumArrays(powerBld, sol, lightTot, coolingTot, otherPow, constants);
            double[] vSumBld = res.QVeDirectBld.Zip(res.QBatToBld, (d, b) => d + b).ToArray();
            // The monthly coverage factor is renewable supply over demand. For example, 500 / 2000
            // = 0.25; a month with demand at or below Delta gets 0.
            double[] faktorBld = dSumBld.Zip(vSumBld, (d, v) => d > Delta ? v / d : 0).ToArray();
            // The annual factor is the ratio of the yearly sums, so a month with large demand
            // weighs more than a month with small demand.
            double annFaktorBld = dSumBld.Sum() > Delta ? vSumBld.Sum() / dSumBld.Sum() : 0;

            // Other demand is all four appliance arrays plus the four additional lighting arrays,
            // for every building type.
            var otherDemand = SumArrays(res.QElApp, res.QElAppSpec, res.QElAppNight,
                res.QElAppAlways, res.QElLightWorkAdd, res.QElLightNight,
                res.QElLightSup, res.QElLightOutdoor).Select(v => v * 1000).ToArray();
            var vOtheTot = res.QVeDirectOther.Zip(res.QBatToOther, (d, b) => d + b).ToArray();
            double[] faktorOt = otherDemand.Zip(vOtheTot, (d, v) => d > Delta ? v / d : 0).ToArray();
            // The annual factor for other demand is the ratio of the sums, computed the same way
            // as the building factor.
            double annFaktorOt = otherDemand.Sum() > Delta ? vOtheTot.Sum() / otherDemand.Sum() : 0;

            t.Add(DataRowWithIdAndCustomSum(id + "_to_building", "VE dækning af bygningsdrift", faktorBld, annFaktorBld, 2));
            t.Add(DataRowWithIdAndCustomSum(id + "_to_other", "VE dækning af andet elbehov", faktorOt, annFaktorOt, 2));
            return t;
        }

        private static XElement ShowHeatDemand(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Nettovarmebehov i rum (MWh)", id, "MWh");

            // Gains from pipes and the hot-water tank are QTube plus QTubeVar.
            double[] qg = SumArrays(res.QTube, res.QTubeVar);
            double[] qg_inv = new double[12];
            // The loss row is Ql minus the heat covered by ventilation coils and by heat recovery.
            for (int i = 0; i < 12; i++) qg_inv[i] = res.Ql[i] - res.QhVf[i] - res.QhVgv[i];
            // Total gains are Qg plus QTubeVar.
            double[] qTotal = SumArrays(res.Qg, res.QTubeVar);

            // Net room heating is heat needed in the rooms plus heating in ventilation coils.
            double[] netHeat = SumArrays(res.QhGross, res.QhVf);

            t.Add(DataRowWithRowId(id + "_heat_loss", "Varmetab", qg_inv, 2));
            t.Add(DataRowWithRowId(id + "_solar_gain", "Solindfald", res.Qs, 2));
            t.Add(DataRowWithRowId(id + "_internal_gains", "Internt tilskud", res.Qi, 2));
            t.Add(DataRowWithRowId(id + "_pipe_gains", "Fra rør og VVB", qg, 2));
            t.Add(DataRowWithRowId(id + "_total_gains", "Samlet tilskud", qTotal, 2));

            double[] gamma = res.Gamma;
            // Gain ratio and utilization factor come per month from the results. Their annual
            // values are recomputed from totals, because a sum of monthly ratios would mean
            // nothing.
            t.Add(DataRowWithIdAndCustomSum(id + "_gain_ratio", "Relativt tilskud",
                gamma, annualGamma(res), 2));

            double[] etaArr = res.UsedFac;
            t.Add(DataRowWithIdAndCustomSum(id + "_util_factor", "Udnyttelses-faktor",
                etaArr, annualUsedEta(res), 2));

            t.Add(DataRowWithRowId(id + "_month_fraction", "Del af mnd. med opv.", res.PartRH, 2));
            t.Add(DataRowWithRowId(id + "_heat_req", "Varmebehov", res.QhGross, 2));
            t.Add(DataRowWithRowId(id + "_vent_heat", "Opvarm. i vent. VF", res.QhVf, 2));
            t.Add(DataRowWithRowId(id + "_net_heat", "Netto rumopvarmning", netHeat, 2));

            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_net_heat_per_m2", "I alt, kWh/m²",
                    netHeat.Select(v => v * 1000 / AREA).ToArray(), 1));

            return t;
        }

        private static double annualGamma(MonthlyResults res)
        {
            // Total gains are taken over the same arrays as the "Samlet tilskud" row.
            double totalGains = res.Qg.Sum() + res.QTubeVar.Sum();
            double totalNeed = 0;
            for (int i = 0; i < 12; i++)
                totalNeed += res.Ql[i] - res.QhVf[i] - res.QhVgv[i];
            // Annual ratio of total gains to total loss. For example, gains of 8 against losses of
            // 20 give 0.4, and it is 0 when losses are at or below Delta.
            return totalNeed > Delta ? totalGains / totalNeed : 0;
        }

        private static double annualUsedEta(MonthlyResults res)
        {
            double totalNeed = 0;
            double totalGains = res.Qg.Sum() + res.QTubeVar.Sum();
            for (int i = 0; i < 12; i++)
                totalNeed += res.Ql[i] - res.QhVf[i] - res.QhVgv[i];
            double totalUsed = res.QhGross.Sum();

            // The part of the loss not met by heating, divided by total gains. Losses of 20 with
            // heat need 14 and gains 8 give (20 − 14) / 8 = 0.75; it is 0 when gains are at or
            // below Delta.
            return totalGains > Delta ? (totalNeed - totalUsed) / totalGains : 0;
        }

        private static XElement ShowMechCooling(MonthlyResults res, double AREA, string id)
        {
            var t = Table("Mekanisk køling, netto", id, "MWh");
            // Net cooling demand in MWh; the per-m² row appears only when the area is positive.
            t.Add(DataRowWithRowId(id + "_mwh", "MWh", res.ClDem, 2));
            if (AREA > 0)
                t.Add(DataRowWithRowId(id + "_kwh_per_m2", "kWh/m²",
                    res.ClDem.Select(v => v * 1000 / AREA).ToArray(), 1));
            return t;
        }

        private static XElement ShowSummerComfort(MonthlyResults res, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Sommerkomfort (kun boliger)"),
                new XAttribute("id", id));

            // The header row gets an empty unit label but the usual month and "Året" cells.
            t.Add(HeaderRow("", id + "_header"));

            // Solar gain is summed over the year. The other value rows put the yearly maximum,
            // mean or minimum in the sum column instead.
            t.Add(DataRowWithRowId(id + "_solar_gain", "Solindfald", res.SummerSolarGain, 1));
            t.Add(SummerRow(id + "_solar_max", "- maks.", res.SummerSolarMax, res.SummerSolarMax.Max(), 1));
            t.Add(SummerRow(id + "_temp_max", "Rumtemp. Maks.", res.SummerTopMax, res.SummerTopMax.Max(), 1));
            // A plain average of the twelve monthly means, with no weighting by month length.
            double topAvg = res.SummerTopMean.Average();
            t.Add(SummerRow(id + "_temp_mean", "Middel", res.SummerTopMean, topAvg, 1));
            t.Add(SummerRow(id + "_temp_min", "Min.", res.SummerTopMin, res.SummerTopMin.Min(), 1));
            // Hour counts above each temperature threshold are integers, and their sum column is a
            // plain yearly total.
            t.Add(IntSumRow(id + "_h25", "25 °C", res.SummerH25));
            t.Add(IntSumRow(id + "_h26", "26 °C", res.SummerH26));
            t.Add(IntSumRow(id + "_h27", "27 °C", res.SummerH27));
            t.Add(IntSumRow(id + "_h28", "28 °C", res.SummerH28));

            return t;
        }

        /// <summary>
        /// Same layout as DataRowWithIdAndCustomSum: twelve month cells plus a sum cell holding the
        /// value the caller passes in.
        /// </summary>
        private static XElement SummerRow(string rowId, string label, double[] values, double annual, int decimals)
        {
            var row = new XElement("row", new XAttribute("id", rowId), new XElement("id", label));
            var months = new[] { "jan", "feb", "mar", "apr", "maj", "jun", "jul", "aug", "sep", "okt", "nov", "dec" };
            for (int i = 0; i < 12; i++)
                row.Add(new XElement(months[i], values[i].ToString($"F{decimals}", Da)));
            row.Add(new XElement("sum", annual.ToString($"F{decimals}", Da)));
            return row;
        }

        /// <summary>
        /// Integer version of the month row. Each count is formatted without decimals, and the sum
        /// is the integer total of the array.
        /// </summary>
        private static XElement IntSumRow(string rowId, string label, int[] values)
        {
            var row = new XElement("row", new XAttribute("id", rowId), new XElement("id", label));
            var months = new[] { "jan", "feb", "mar", "apr", "maj", "jun", "jul", "aug", "sep", "okt", "nov", "dec" };
            for (int i = 0; i < 12; i++)
                row.Add(new XElement(months[i], values[i].ToString("F0", Da)));
            row.Add(new XElement("sum", values.Sum().ToString("F0", Da)));
            return row;
        }

        /// <summary>
        /// Overriding Encoding is the only change; XmlWriter reads this property for the
        /// declaration.
        /// </summary>
        private sealed class StringWriterWithEncoding(Encoding encoding) : StringWriter
        {
            public override Encoding Encoding { get; } = encoding;
        }

        private static XElement ShowTotalHeatLoss(Be05Model model, double AREA, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Samlet dimensionerende varmetab, W/m²"),
                new XAttribute("id", id));

            // With an area at or below Delta, the five rows are written with literal zeros in the
            // same comma format that F1 with Danish culture would produce.
            if (AREA <= Delta)
            {
                t.Add(new XElement("row",
                    new XAttribute("id", id + "_transmission"),
                    new XElement("id", "Varmetab"),
                    new XElement("sum", "0,0")));
                t.Add(new XElement("row",
                    new XAttribute("id", id + "_vent_no_hr"),
                    new XElement("id", "Ventilation uden vgv om vinteren"),
                    new XElement("sum", "0,0")));
                t.Add(new XElement("row",
                    new XAttribute("id", id + "_total_no_hr"),
                    new XElement("id", "I alt"),
                    new XElement("sum", "0,0")));
                t.Add(new XElement("row",
                    new XAttribute("id", id + "_vent_with_hr"),
                    new XElement("id", "Ventilation med vgv om vinteren"),
                    new XElement("sum", "0,0")));
                t.Add(new XElement("row",
                    new XAttribute("id", id + "_total_with_hr"),
                    new XElement("id", "I alt"),
                    new XElement("sum", "0,0")));
                return t;
            }

            // Transmission loss from HeatLossCalc divided by area gives the per-m² row.
            var transLoss = HeatLossCalc.TransLoss(model);
            var transVal = transLoss / AREA;

            // The design temperature difference multiplies the ventilation coefficients. For
            // example, 20 and −12 give 32.
            double deltaT = model.Building.DesignRoomTemp - model.Building.OutdoorDesignTemp;

            // Copies each ventilation with heat recovery set to 0, carrying over area, mechanical
            // flow and both infiltration values, so the model's own entries are not changed. The
            // Select runs lazily, when Hv enumerates it.
            var ventsNoHr = model.Ventilations.Select(v => new Ventilation
            {
                Area = v.Area,
                MechVentFlow = v.MechVentFlow,
                InfiltrationOccupied = v.InfiltrationOccupied,
                InfiltrationStandby = v.InfiltrationStandby,
                HeatRecoveryEff = 0
            });
            // Ventilation loss without heat recovery is Hv times deltaT per area. For example, Hv
            // 150, deltaT 32 and area 120 give 40.
            double hvNoHr = HeatLossCalc.Hv(ventsNoHr, model.Building, 1.0);
            double hvVal = deltaT * hvNoHr / AREA;

            // The same calculation with the model's actual heat-recovery efficiencies.
            double hvWithHr = HeatLossCalc.Hv(model.Ventilations, model.Building, 1.0);
            double hvWithVal = deltaT * hvWithHr / AREA;

            t.Add(new XElement("row",
                new XAttribute("id", id + "_transmission"),
                new XElement("id", "Varmetab"),
                new XElement("sum", transVal.ToString("F1", Da))));
            t.Add(new XElement("row",
                new XAttribute("id", id + "_vent_no_hr"),
                new XElement("id", "Ventilation uden vgv om vinteren"),
                new XElement("sum", hvVal.ToString("F1", Da))));
            // Each total row adds transmission to one of the two ventilation figures before
            // formatting.
            t.Add(new XElement("row",
                new XAttribute("id", id + "_total_no_hr"),
                new XElement("id", "I alt"),
                new XElement("sum", (transVal + hvVal).ToString("F1", Da))));
            t.Add(new XElement("row",
                new XAttribute("id", id + "_vent_with_hr"),
                new XElement("id", "Ventilation med vgv om vinteren"),
                new XElement("sum", hvWithVal.ToString("F1", Da))));
            t.Add(new XElement("row",
                new XAttribute("id", id + "_total_with_hr"),
                new XElement("id", "I alt"),
                new XElement("sum", (transVal + hvWithVal).ToString("F1", Da))));

            return t;
        }

        private static XElement ShowFuelUse(MonthlyResults res, Be05Model model, string id)
        {
            var t = new XElement("table",
                new XAttribute("head", "Brændsel til opvarmning, andel"),
                new XAttribute("id", id));

            // Each fuel share is weighted by boiler count times nominal efficiency.
            double oilAdjNom = 0, gasAdjNom = 0, bioAdjNom = 0;
            foreach (var boiler in model.Boilers)
            {
                var subtotal = boiler.Count * boiler.NomEff;
                // Matching is exact and case-sensitive on "oil" and "bio". Any other fuel string
                // is counted as gas.
                switch (boiler.FuelType)
                {
                    case "oil": oilAdjNom += subtotal; break;
                    case "bio": bioAdjNom += subtotal; break;
                    default: gasAdjNom += subtotal; break;
                }
            }

            double pTotal = oilAdjNom + gasAdjNom + bioAdjNom;
            // The weights are turned into shares of their total. Oil 2×0.9 = 1.8 and gas 1×0.95
            // give 1.8 / 2.75 → "0,65" and 0.95 / 2.75 → "0,35". With no boilers, or a total at or
            // below Delta, all three shares are 0.
            if (pTotal > Delta)
            {
                oilAdjNom /= pTotal;
                gasAdjNom /= pTotal;
                bioAdjNom /= pTotal;
            }
            else
            {
                oilAdjNom = gasAdjNom = bioAdjNom = 0;
            }

            // One annual value per fuel, with two decimals, written in the sum cell only.
            t.Add(new XElement("row",
                new XAttribute("id", id + "_oil"),
                new XElement("id", "Olie"),
                new XElement("sum", oilAdjNom.ToString("F2", Da))));
            t.Add(new XElement("row",
                new XAttribute("id", id + "_gas"),
                new XElement("id", "Gas"),
                new XElement("sum", gasAdjNom.ToString("F2", Da))));
            t.Add(new XElement("row",
                new XAttribute("id", id + "_bio"),
                new XElement("id", "Biobrændsel"),
                new XElement("sum", bioAdjNom.ToString("F2", Da))));

            return t;
        }

        // --- Hjælpemetoder ---

        private static XElement Table(string head, string id, string unit)
        {
            // Every monthly table starts with a header row whose row id is the table id plus
            // "_header".
            var t = new XElement("table",
                new XAttribute("head", head),
                new XAttribute("id", id));
            t.Add(HeaderRow(unit, id + "_header"));
            return t;
        }

        private static XElement HeaderRow(string unit, string rowId)
        {
            var row = new XElement("row",
                new XAttribute("id", rowId),
                new XElement("id", unit));
            // The element names are the lowercase forms of these labels, the same names the data
            // rows use, so header and data cells line up by name. The text shows the capitalized
            // label.
            var months = new[] { "Jan", "Feb", "Mar", "Apr", "Maj", "Jun", "Jul", "Aug", "Sep", "Okt", "Nov", "Dec" };
            foreach (var m in months)
                row.Add(new XElement(m.ToLower().Replace("maj", "maj").Replace("okt", "okt"), m));
            // The annual column's header text is "Året".
            row.Add(new XElement("sum", "Året"));
            return row;
        }

        private static XElement DataRowWithRowId(string rowId, string label, double[] values, int decimals = 2)
        {
            // Values must hold at least 12 entries. Each month cell and the sum are rounded
            // separately, so the month cells shown may not add up exactly to the sum shown.
            var row = new XElement("row", new XAttribute("id", rowId), new XElement("id", label));
            var months = new[] { "jan", "feb", "mar", "apr", "maj", "jun", "jul", "aug", "sep", "okt", "nov", "dec" };
            for (int i = 0; i < 12; i++)
                row.Add(new XElement(months[i], values[i].ToString($"F{decimals}", Da)));
            // The sum is taken over the whole array. For a per-m² row, that equals the annual
            // total divided by area.
            row.Add(new XElement("sum", values.Sum().ToString($"F{decimals}", Da)));
            return row;
        }

        private static XElement DataRowWithIdAndCustomSum(string rowId, string label, double[] values, double sumVal, int decimals = 2)
        {
            // Used where the annual value is a ratio or extreme that the caller computes, not the
            // sum of the months.
            var row = new XElement("row", new XAttribute("id", rowId), new XElement("id", label));
            var months = new[] { "jan", "feb", "mar", "apr", "maj", "jun", "jul", "aug", "sep", "okt", "nov", "dec" };
            for (int i = 0; i < 12; i++)
                row.Add(new XElement(months[i], values[i].ToString($"F{decimals}", Da)));
            row.Add(new XElement("sum", sumVal.ToString($"F{decimals}", Da)));
            return row;
        }

        private static double[] SumArrays(params double[][] arrays)
        {
            // The result is always a new 12-element array, so callers may change it in place.
            double[] result = new double[12];
            foreach (var arr in arrays)
            {
                // A null array is skipped and acts as zeros. A non-null array shorter than 12
                // throws when indexed.
                if (arr == null) continue;
                for (int i = 0; i < 12; i++) result[i] += arr[i];
            }
            return result;
        }

        /// <summary>
        /// Returns a fresh 12-element array on each call, so callers can change it without
        /// affecting any other row.
        /// </summary>
        private static double[] ConstArray(double val) => Enumerable.Repeat(val, 12).ToArray();
    }
}
