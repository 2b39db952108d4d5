/*
 * Holds the input model for a building energy calculation, with one class per record type and one
 * property per XML element. Each class except HeatDistribution has a static FromXElement that
 * reads a LINQ to XML element by element name, mostly through the Str, Dbl and Int helpers called
 * on the element. Building also carries XmlElement attributes and pairs each enum or flag with a
 * string property that converts to and from dotted codes such as ".T.". The hot-water classes are
 * built bottom-up: pipes and an optional circulation pump are parsed first and passed into the
 * tank factory, and tanks are passed into the system factory.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BeCalc.Enums;
using BeCalc.Serialization;
namespace BeCalc.Model
{
    public sealed class Building
    {
        const double Delta = 1e-6;
        [XmlElement("id")]
        public string Name { get; set; } = "";
        public BuildingType BuildingType { get; set; }
        /// <summary>
        /// The getter writes ".ATYPE." for Other and for any unlisted enum value. The setter
        /// upper-cases first, so ".ftype." also gives Detached. Null, unknown codes and ".ATYPE."
        /// itself all give Other, so Other survives a write and read-back.
        /// </summary>
        [XmlElement("has_btype")]
        public string BuildingTypeAsText
        {
            get => BuildingType switch
            {
                BuildingType.Detached => ".FTYPE.",
                BuildingType.Terraced => ".STYPE.",
                BuildingType.Apartment => ".ETYPE.",
                BuildingType.Warehouse => ".LTYPE.",
                BuildingType.Residential => ".MTYPE.",
                BuildingType.Hotel => ".HTYPE.",
                BuildingType.Institution => ".ITYPE.",
                BuildingType.Garage => ".GTYPE.",
                _ => ".ATYPE."
            };
            set => BuildingType = value?.ToUpperInvariant() switch
            {
                ".FTYPE." => BuildingType.Detached,
                ".STYPE." => BuildingType.Terraced,
                ".ETYPE." => BuildingType.Apartment,
                ".LTYPE." => BuildingType.Warehouse,
                ".MTYPE." => BuildingType.Residential,
                ".HTYPE." => BuildingType.Hotel,
                ".ITYPE." => BuildingType.Institution,
                ".GTYPE." => BuildingType.Garage,
                _ => BuildingType.Other
            };
        }

        [XmlElement("ae")]
        public double HeatedArea { get; set; }
        [XmlElement("ae3")]
        public double HeatedBasement { get; set; }
        [XmlElement("ae2")]
        public double OtherArea { get; set; }
        [XmlElement("ae4")]
        public double FootprintArea { get; set; }
        /// <summary>
        /// Computed and read-only, so it is excluded from XML. FootprintArea is not part of the
        /// sum: heated 100, basement 20, other 5 gives 125.
        /// </summary>
        [XmlIgnore]
        public double GrossArea => HeatedArea + HeatedBasement + OtherArea;
        [XmlElement("dwellings")]
        public int Dwellings { get; set; }
        [XmlElement("rotation")]
        public double Rotation { get; set; }
        [XmlElement("heat_cap")]
        public double HeatCapacity { get; set; }

        // Building usage
        [XmlElement("tb")]
        public double UsageHoursPerWeek { get; set; }
        [XmlElement("start_time")]
        public int StartHour { get; set; }
        [XmlElement("end_time")]
        public int EndHour { get; set; }
        /// <summary>
        /// Equal hours mean use around the clock. Otherwise the span may wrap past midnight: start
        /// 8 and end 17 give 9, while start 22 and end 6 give 24 - 22 + 6 = 8.
        /// </summary>
        [XmlIgnore]
        public double UsedHours => StartHour == EndHour ? 24.0
            : StartHour < EndHour ? (EndHour - StartHour)
            : (24.0 - StartHour + EndHour);
        /// <summary>
        /// An hour counts when it is after StartHour and at or before EndHour. With 8 to 17, hours
        /// 9 through 17 are in use and hour 8 is not. With 22 to 6, hour 23 and hours 0 through 6
        /// are in use. When StartHour equals EndHour, the second branch is true for every hour,
        /// which matches the 24 hours UsedHours gives.
        /// </summary>
        public bool InUse(int hour1) =>
            StartHour < EndHour ? (hour1 > StartHour && hour1 <= EndHour)
            : (hour1 > StartHour || hour1 <= EndHour);

        // Heating and cooling systems
        public HeatSupplyType HeatSupply { get; set; }
        /// <summary>
        /// The two directions use different fallbacks. The getter writes ".SUP_EL." for Electric
        /// and any unlisted value. The setter maps null and unknown codes, and also ".SUP_BOILER.",
        /// to Boiler through its default arm. ".SUP_DISTRICT." is accepted as a second spelling for
        /// district heat, but it is always written back as ".SUP_DH.".
        /// </summary>
        [XmlElement("basic_heat_supply")]
        public string HeatSupplyAsText
        {
            get => HeatSupply switch
            {
                HeatSupplyType.Boiler => ".SUP_BOILER.",
                HeatSupplyType.DistrictHeat => ".SUP_DH.",
                HeatSupplyType.BlockHeat => ".SUP_BLOCK.",
                _ => ".SUP_EL.",
            };
            set => HeatSupply = value?.ToUpperInvariant() switch
            {
                ".SUP_DH." or ".SUP_DISTRICT." => HeatSupplyType.DistrictHeat,
                ".SUP_BLOCK." => HeatSupplyType.BlockHeat,
                ".SUP_EL." => HeatSupplyType.Electric,
                _ => HeatSupplyType.Boiler,
            };
        }
        public bool HeatDistribution { get; set; }
        /// <summary>
        /// Flag setters compare exactly with ".T." and do not upper-case or trim. So ".t.", " .T.",
        /// null and every other string give false. All the boolean text properties below follow
        /// this same pattern.
        /// </summary>
        [XmlElement("heat_dist")]
        public string HeatDistributionAsText
        {
            get => HeatDistribution ? ".T." : ".F.";
            set => HeatDistribution = value == ".T.";
        }
        public bool SupplementaryHeating { get; set; }
        [XmlElement("sup_heating")]
        public string SupplementaryHeatingAsText
        {
            get => SupplementaryHeating ? ".T." : ".F.";
            set => SupplementaryHeating = value == ".T.";
        }
        public bool SupplementaryOven { get; set; }
        [XmlElement("sup_oven")]
        public string SupplementaryOvenAsText
        {
            get => SupplementaryOven ? ".T." : ".F.";
            set => SupplementaryOven = value == ".T.";
        }
        public bool SolarCollector { get; set; }
        [XmlElement("solarpanel")]
        public string SolarCollectorAsText
        {
            get => SolarCollector ? ".T." : ".F.";
            set => SolarCollector = value == ".T.";
        }
        public bool HeatPump { get; set; }
        [XmlElement("heatpump")]
        public string HeatPumpAsText
        {
            get => HeatPump ? ".T." : ".F.";
            set => HeatPump = value == ".T.";
        }
        public bool PvPanel { get; set; }
        [XmlElement("pv_panel")]
        public string PvPanelAsText
        {
            get => PvPanel ? ".T." : ".F.";
            set => PvPanel = value == ".T.";
        }
        public bool Windmill { get; set; }
        [XmlElement("windmill")]
        public string WindmillAsText
        {
            get => Windmill ? ".T." : ".F.";
            set => Windmill = value == ".T.";
        }
        public bool Battery { get; set; }
        [XmlElement("battery")]
        public string BatteryAsText
        {
            get => Battery ? ".T." : ".F.";
            set => Battery = value == ".T.";
        }
        [XmlElement("cooling_frac")]
        public double CoolingFraction { get; set; }
        public CalcCondition CalcCondition { get; set; }
        /// <summary>
        /// Label is written as ".STDREF.". Standard is the setter's fallback, so ".STANDARD.", null
        /// and any unknown code all read as Standard. Other is produced only by an explicit
        /// ".OTHER.".
        /// </summary>
        [XmlElement("calc_condition")]
        public string CalcConditionAsText
        {
            get => CalcCondition switch
            {
                CalcCondition.Standard => ".STANDARD.",
                CalcCondition.Label => ".STDREF.",
                CalcCondition.Actual => ".ACTUAL.",
                CalcCondition.Reference => ".REF.",
                CalcCondition.Savings => ".SAVINGS.",
                _ => ".OTHER.",
            };
            set => CalcCondition = value?.ToUpperInvariant() switch
            {
                ".STDREF." => CalcCondition.Label,
                ".ACTUAL." => CalcCondition.Actual,
                ".REF." => CalcCondition.Reference,
                ".SAVINGS." => CalcCondition.Savings,
                ".OTHER." => CalcCondition.Other,
                _ => CalcCondition.Standard,
            };
        }
        // Energy frame
        [XmlElement("add_eframe")]
        public double EnergyFrameCorrection { get; set; }

        // Temperatures
        [XmlElement("dim_room_temp")]
        public double DesignRoomTemp { get; set; } = 20.0;
        [XmlElement("th_heat")]
        public double HeatingSetpoint { get; set; } = 20.0;
        [XmlElement("th_setp")]
        public double OverheatSetpoint { get; set; } = 23.0;
        [XmlElement("th_nv")]
        public double NatVentSetpoint { get; set; } = 24.0;
        [XmlElement("th_cool")]
        public double CoolingSetpoint { get; set; } = 25.0;
        [XmlElement("tu")]
        public double OutdoorDesignTemp { get; set; } = -12.0;
        [XmlElement("th_store")]
        public double StoreTemp { get; set; } = 15.0;
        [XmlElement("dim_store_temp")]
        public double DesignStoreTemp { get; set; } = 15.0;
        /// <summary>
        /// Warehouses use the storage temperature in place of the heating setpoint. With the
        /// defaults, that means 15 instead of 20.
        /// </summary>
        [XmlIgnore]
        public double EffectiveHeatingTemp =>
            BuildingType == BuildingType.Warehouse ? StoreTemp : HeatingSetpoint;

        [XmlElement("tw_water")]
        public double DhwTemperature { get; set; } = 55.0;
        
        public bool MechanicalCooling { get; set; }
        [XmlElement("mech_cooling")]
        public string MechanicalCoolingAsText
        {
            get => MechanicalCooling ? ".T." : ".F.";
            set => MechanicalCooling = value == ".T.";
        }

        /// <summary>
        /// This builds a Building without XmlSerializer, reading the same element names that the
        /// attributes declare. The fallbacks passed to Dbl repeat the property initializers: 20,
        /// 23, 24, 25, -12, 15 and 55. Enums and flags are set through the text properties, so they
        /// get the same case and default rules as above.
        /// </summary>
        public static Building FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Str("id"),
            HeatedArea = el.Dbl("ae"),
            HeatedBasement = el.Dbl("ae3"),
            OtherArea = el.Dbl("ae2"),
            FootprintArea = el.Dbl("ae4"),
            Dwellings = el.Int("dwellings"),
            Rotation = el.Dbl("rotation"),
            HeatCapacity = el.Dbl("heat_cap"),
            UsageHoursPerWeek = el.Dbl("tb"),
            StartHour = el.Int("start_time"),
            EndHour = el.Int("end_time"),
            CoolingFraction = el.Dbl("cooling_frac"),
            EnergyFrameCorrection = el.Dbl("add_eframe"),
            DesignRoomTemp = el.Dbl("dim_room_temp", 20.0),
            HeatingSetpoint = el.Dbl("th_heat", 20.0),
            OverheatSetpoint = el.Dbl("th_setp", 23.0),
            NatVentSetpoint = el.Dbl("th_nv", 24.0),
            CoolingSetpoint = el.Dbl("th_cool", 25.0),
            OutdoorDesignTemp = el.Dbl("tu", -12.0),
            StoreTemp = el.Dbl("th_store", 15.0),
            DesignStoreTemp = el.Dbl("dim_store_temp", 15.0),
            DhwTemperature = el.Dbl("tw_water", 55.0),
            BuildingTypeAsText = el.Str("has_btype"),
            HeatSupplyAsText = el.Str("basic_heat_supply"),
            CalcConditionAsText = el.Str("calc_condition"),
            HeatDistributionAsText = el.Str("heat_dist"),
            SupplementaryHeatingAsText = el.Str("sup_heating"),
            SupplementaryOvenAsText = el.Str("sup_oven"),
            SolarCollectorAsText = el.Str("solarpanel"),
            HeatPumpAsText = el.Str("heatpump"),
            PvPanelAsText = el.Str("pv_panel"),
            WindmillAsText = el.Str("windmill"),
            BatteryAsText = el.Str("battery"),
            MechanicalCoolingAsText = el.Str("mech_cooling"),
        };
    }
    /// <summary>
    /// Holds cooling settings. Its factory reads Name straight from the id element's Value and uses
    /// an empty string when that element is absent.
    /// </summary>
    public sealed class Cooling
    {
        public string Name { get; set; } = "";
        public double Efficiency { get; set; } = 2.0;
        public double AdditionalCooling { get; set; } = 0.1;
        public double ElDem { get; set; }
        public double HeatDem { get; set; }
        public double LoadFac { get; set; } = 1.0;
        public double HeatCapPc { get; set; }

        /// <summary>
        /// The second arguments repeat the property initializers, so Efficiency falls back to 2.0,
        /// AdditionalCooling to 0.1 and LoadFac to 1.0.
        /// </summary>
        public static Cooling FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Element("id")?.Value ?? "",
            Efficiency = el.Dbl("efficiency", 2.0),
            AdditionalCooling = el.Dbl("additional_cooling", 0.1),
            ElDem = el.Dbl("el_dem"),
            HeatDem = el.Dbl("heat_dem"),
            LoadFac = el.Dbl("load_fac", 1.0),
            HeatCapPc = el.Dbl("heat_cap_pc"),
        };
    }

    public sealed class DhwSystem
    {
        public string Name { get; set; } = "";
        public double Consumption { get; set; }
        public double Temperature { get; set; }
        public List<DhwTank> Tanks { get; set; } = [];

        /// <summary>
        /// The tanks sequence is enumerated once here and copied into a new list. Adding to or
        /// changing the caller's collection afterwards does not change Tanks.
        /// </summary>
        public static DhwSystem FromXElement(System.Xml.Linq.XElement el, IEnumerable<DhwTank> tanks) => new()
        {
            Name = el.Str("id"),
            Consumption = el.Dbl("consumption"),
            Temperature = el.Dbl("temp"),
            Tanks = [.. tanks]
        };
    }

    public sealed class DhwTank
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// Count is a double defaulting to 1, and the factory uses the same fallback for the "no"
        /// element.
        /// </summary>
        public double Count { get; set; } = 1.0;
        public double Volume { get; set; }
        public double OutletTemp { get; set; }
        public double HeatLoss { get; set; }
        public double BFactor { get; set; }
        public bool SolarHeat { get; set; }
        public double DhwPart { get; set; } = 1.0;
        public double PumpPower { get; set; }
        public double LoadEff { get; set; }
        public bool Regulated { get; set; }
        public ElHeatMode ElHeat { get; set; }
        public List<DhwPipe> Pipes { get; set; } = [];
        public DhwPumpCirc? Pump { get; set; }

        /// <summary>
        /// LoadEff prefers "eff" and passes the "load_eff" reading as that call's fallback; both
        /// are evaluated before the call. Regulated is true if either "reg" or "has_reg" is exactly
        /// ".T.". ElHeat accepts each code with or without the underscore, compared
        /// case-sensitively, and anything else gives DhwN. pump may be null and is stored as given.
        /// </summary>
        public static DhwTank FromXElement(System.Xml.Linq.XElement el,
            IEnumerable<DhwPipe> pipes, DhwPumpCirc? pump) => new()
        {
            Name = el.Str("id"),
            Count = el.Dbl("no", 1.0),
            Volume = el.Dbl("vol"),
            OutletTemp = el.Dbl("outlet_temp"),
            HeatLoss = el.Dbl("heat_loss"),
            BFactor = el.Dbl("b"),
            SolarHeat = el.Str("solar_heat") == ".T.",
            DhwPart = el.Dbl("dhw_part", 1.0),
            PumpPower = el.Dbl("p"),
            LoadEff = el.Dbl("eff", el.Dbl("load_eff")),
            Regulated = el.Str("reg") == ".T." || el.Str("has_reg") == ".T.",
            ElHeat = el.Str("has_el_heat") switch
            {
                ".DHWA." or ".DHW_A." => ElHeatMode.DhwA,
                ".DHWS." or ".DHW_S." => ElHeatMode.DhwS,
                _ => ElHeatMode.DhwN,
            },
            Pipes = [.. pipes],
            Pump = pump,
        };
    }

    public sealed class DhwPipe
    {
        public string Name { get; set; } = "";
        public double Length { get; set; }
        public double Psi { get; set; }
        public double BFactor { get; set; }

        /// <summary>
        /// Each value prefers the tube_-prefixed element when it reads greater than zero, otherwise
        /// the plain name. With tube_len 0 and len 12, Length is 12. A negative tube_len also falls
        /// back.
        /// </summary>
        public static DhwPipe FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Str("id"),
            Length = el.Dbl("tube_len") > 0 ? el.Dbl("tube_len") : el.Dbl("len"),
            Psi = el.Dbl("tube_psi") > 0 ? el.Dbl("tube_psi") : el.Dbl("psi"),
            BFactor = el.Dbl("tube_b") > 0 ? el.Dbl("tube_b") : el.Dbl("b"),
        };
    }

    public sealed class DhwPumpCirc
    {
        public string Name { get; set; } = "";
        public double Power { get; set; }
        public double Fp { get; set; } = 1.0;
        public bool ElTracing { get; set; }
        public List<DhwPipe> Pipes { get; set; } = [];

        /// <summary>
        /// Fp nests its fallbacks: "r_fac" first, then "fp", then 1.0. Both lookups are evaluated
        /// eagerly. Power comes from "p_eff", and the pipe sequence is copied into a new list.
        /// </summary>
        public static DhwPumpCirc FromXElement(System.Xml.Linq.XElement el,
            IEnumerable<DhwPipe> pipes) => new()
        {
            Name = el.Str("id"),
            Power = el.Dbl("p_eff"),
            Fp = el.Dbl("r_fac", el.Dbl("fp", 1.0)),
            ElTracing = el.Str("el_tracing") == ".T.",
            Pipes = [.. pipes],
        };
    }

    /// <summary>
    /// Has no factory, so callers fill its lists directly. The default inlet and return
    /// temperatures give a 20 degree difference: 65 - 45. Pumps are kept in four separate lists, so
    /// the same DistPump must be added to each list it belongs to.
    /// </summary>
    public sealed class HeatDistribution
    {
        public string Name { get; set; } = "";
        public double InletTemp { get; set; } = 65.0;
        public double ReturnTemp { get; set; } = 45.0;
        public int TubeType { get; set; }
        public List<HeatTube> Tubes { get; set; } = [];
        public List<DistPump> PumpConstYear { get; set; } = [];
        public List<DistPump> PumpConstHs { get; set; } = [];
        public List<DistPump> PumpTimeregHs { get; set; } = [];
        public List<DistPump> PumpCombi { get; set; } = [];
    }

    public sealed class HeatTube
    {
        public string Name { get; set; } = "";
        public double Len { get; set; }
        public double Psi { get; set; }
        public double BFactor { get; set; }
        public bool ClosedSummer { get; set; }
        public bool OutdoorComp { get; set; }

        /// <summary>
        /// The order of preference is the reverse of DhwPipe: the plain names "len", "psi" and "b"
        /// win when positive, and the tube_ names are the fallback. ClosedSummer and OutdoorComp
        /// are true for "J", case-insensitive, or for ".T.", after trimming whitespace. A missing
        /// element gives false.
        /// </summary>
        public static HeatTube FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Element("id")?.Value ?? "",
            Len = el.Dbl("len") > 0 ? el.Dbl("len") : el.Dbl("tube_len"),
            Psi = el.Dbl("psi") > 0 ? el.Dbl("psi") : el.Dbl("tube_psi"),
            BFactor = el.Dbl("b") > 0 ? el.Dbl("b") : el.Dbl("tube_b"),
            ClosedSummer = el.Element("closed_summer")?.Value?.Trim().ToUpperInvariant() == "J" ||
                           el.Element("closed_summer")?.Value?.Trim() == ".T.",
            OutdoorComp = el.Element("outdoor_comp")?.Value?.Trim() == ".T." ||
                          el.Element("outdoor_comp")?.Value?.Trim().ToUpperInvariant() == "J",
        };
    }

    public sealed class DistPump
    {
        public string Name { get; set; } = "";
        public double Pnom { get; set; }
        public double Fp { get; set; }
        public double Count { get; set; } = 1.0;
        /// <summary>
        /// This is the mean power over all units. For example, 2 pumps at a nominal 50 with a
        /// factor of 0.6 give 2 × 50 × 0.6 = 60.
        /// </summary>
        public double Pmean => Count * Pnom * Fp;

        /// <summary>
        /// The factory falls back to an Fp of 1.0. A DistPump created with new and no Fp has 0, so
        /// its Pmean is 0 until Fp is set.
        /// </summary>
        public static DistPump FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Element("id")?.Value ?? "",
            Pnom = el.Dbl("pnom"),
            Fp = el.Dbl("fp", 1.0),
            Count = el.Dbl("no", 1.0),
        };
    }

    public sealed class HeatedRoom
    {
        public string Name { get; set; } = "";
        public double Area { get; set; }
        public double VentDay { get; set; }
        public double VentEvening { get; set; }
        public double VentNight { get; set; }
        public double VentBasic { get; set; }
        public double HeatCapacity { get; set; }

        /// <summary>
        /// Each property maps one-to-one to an element read with Str or Dbl, with no fallback
        /// values. The three period ventilation figures and the basic figure are stored separately
        /// and are not combined here.
        /// </summary>
        public static HeatedRoom FromXElement(System.Xml.Linq.XElement el) => new()
        {
            Name = el.Str("id"),
            Area = el.Dbl("area"),
            VentDay = el.Dbl("vent_day"),
            VentEvening = el.Dbl("vent_evening"),
            VentNight = el.Dbl("vent_night"),
            VentBasic = el.Dbl("vent_basic"),
            HeatCapacity = el.Dbl("heat_cap"),
        };
    }
}
