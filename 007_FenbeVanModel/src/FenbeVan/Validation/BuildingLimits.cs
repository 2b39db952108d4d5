/*
 * Declares one FieldLimit per editable input as a public static readonly field, each built by L
 * from a label key and a lower and an upper bound. Most bounds come from the shared constants
 * Area, Power, Length, Flow, TMin and TMax; the rest are literals where a quantity has its own
 * scale. Every limit gets the same message key, VAL_RANGE, so one text serves all fields with only
 * the label and the two numbers changing. Each FieldLimit describes a single field, so nothing
 * here ties one field's value to another's.
 */
namespace FenbeVan.Validation;

/// <summary>
/// the input ranges of the edit fields, one per field, clamped on blur by
/// BuildingValidationService and found by label key through FieldLimitService (reflection over
/// these fields). The ranges are the plain physical ones of each quantity: fractions and
/// factors 0-1, areas, lengths, powers and flows from 0, temperatures -50 to 100 °C, angles
/// in degrees
/// </summary>
public static class BuildingLimits
{
    /// <summary>
    /// LabelKey is the field's localisation key (also its FieldId), MessageKey the range message
    /// formatted with Min and Max
    /// </summary>
    public readonly record struct FieldLimit(string LabelKey, string MessageKey, double Min, double Max);

    /// <summary>
    /// These are const rather than static readonly, so the field initialisers below can use them
    /// without depending on declaration order. 1e6 m² is one square kilometre, the cap for every
    /// area field.
    /// </summary>
    private const double Area = 1e6;     // m²
    /// <summary>
    /// One cap shared by quantities of different units: the same number 1e6 bounds watts, kilowatts
    /// and, further down, the air flows in m³/h. Changing it widens or narrows all of them at once.
    /// </summary>
    private const double Power = 1e6;    // W or kW
    /// <summary>
    /// 1e4 m, or ten kilometres, bounds the cold-bridge length and the solar collector's tube
    /// length.
    /// </summary>
    private const double Length = 1e4;   // m
    /// <summary>
    /// The same number caps two different quantities: flows per square metre in l/s and air change
    /// rates per hour. Raising it for one raises it for the other.
    /// </summary>
    private const double Flow = 100;     // l/s per m², h⁻¹
    /// <summary>
    /// Shared by room, outdoor, setpoint, supply-air and heat-pump temperatures. Water-side
    /// temperatures below use 0 as their lower bound instead of TMin.
    /// </summary>
    private const double TMin = -50, TMax = 100; // °C

    /// <summary>
    /// Builds every limit, fixing the message key to VAL_RANGE. For example, L("FIELD_HEATED_AREA",
    /// 0, Area) yields LabelKey FIELD_HEATED_AREA, MessageKey VAL_RANGE, Min 0 and Max 1000000.
    /// </summary>
    private static FieldLimit L(string labelKey, double min, double max) => new(labelKey, "VAL_RANGE", min, max);

    // ---- building data -------------------------------------------------------
    public static readonly FieldLimit HeatedArea = L("FIELD_HEATED_AREA", 0, Area);
    public static readonly FieldLimit HeatedBasement = L("FIELD_HEATED_BASEMENT", 0, Area);
    public static readonly FieldLimit OtherArea = L("FIELD_OTHER_AREA", 0, Area);
    public static readonly FieldLimit FootprintArea = L("FIELD_FOOTPRINT_AREA", 0, Area);
    public static readonly FieldLimit Dwellings = L("FIELD_DWELLINGS", 0, 100000);
    /// <summary>
    /// A full turn in degrees. Both 0 and 360 lie inside the range.
    /// </summary>
    public static readonly FieldLimit Rotation = L("FIELD_ROTATION", 0, 360);
    public static readonly FieldLimit HeatCapacity = L("FIELD_HEAT_CAPACITY", 0, 1000);  // Wh/K m²
    /// <summary>
    /// 168 is 7 days times 24 hours, so a building used around the clock gives exactly the maximum.
    /// </summary>
    public static readonly FieldLimit UsageHoursPerWeek = L("FIELD_USAGE_HOURS", 0, 168);
    /// <summary>
    /// Start and end hour are each bounded alone from 0 to 24. An end before the start, such as 22
    /// to 6, passes both limits.
    /// </summary>
    public static readonly FieldLimit StartHour = L("FIELD_START_HOUR", 0, 24);
    public static readonly FieldLimit EndHour = L("FIELD_END_HOUR", 0, 24);

    // ---- assumptions ---------------------------------------------------------
    public static readonly FieldLimit EnergyFrameCorrection = L("FIELD_ENERGY_FRAME_CORRECTION", -1000, 1000); // kWh/m², either sign
    public static readonly FieldLimit DesignRoomTemp = L("FIELD_DIM_ROOM_TEMP", TMin, TMax);
    public static readonly FieldLimit OutdoorDesignTemp = L("FIELD_OUTDOOR_DESIGN_TEMP", TMin, TMax);
    public static readonly FieldLimit DesignStoreTemp = L("FIELD_DIM_STORE_TEMP", TMin, TMax);
    public static readonly FieldLimit HeatingSetpoint = L("FIELD_TH_HEAT", TMin, TMax);
    public static readonly FieldLimit OverheatSetpoint = L("FIELD_TH_SETP", TMin, TMax);
    public static readonly FieldLimit NatVentSetpoint = L("FIELD_TH_NV", TMin, TMax);
    public static readonly FieldLimit CoolingSetpoint = L("FIELD_TH_COOL", TMin, TMax);
    public static readonly FieldLimit StoreHeatingSetpoint = L("FIELD_TH_STORE", TMin, TMax);

    // ---- windows, cold bridges, shading, unheated spaces -----------------------
    public static readonly FieldLimit WinCount = L("FIELD_WIN_COUNT", 0, 10000);
    /// <summary>
    /// Window slope runs to 180 degrees, while the collector and solar-cell slopes further down
    /// stop at 90.
    /// </summary>
    public static readonly FieldLimit WinSlope = L("FIELD_WIN_SLOPE", 0, 180);
    public static readonly FieldLimit WinArea = L("FIELD_WIN_AREA", 0, Area);
    public static readonly FieldLimit WinUValue = L("FIELD_WIN_U", 0, 100);          // W/m²K
    /// <summary>
    /// The b factor, frame factor, g value and shading factor are plain fractions. A value of 0.6
    /// stays as it is, while 60 lies outside the range.
    /// </summary>
    public static readonly FieldLimit WinBFactor = L("FIELD_WIN_B", 0, 1);
    public static readonly FieldLimit FrameFactor = L("FIELD_WIN_FF", 0, 1);
    public static readonly FieldLimit GValue = L("FIELD_WIN_G", 0, 1);
    public static readonly FieldLimit ShadingFactor = L("FIELD_WIN_FC", 0, 1);
    public static readonly FieldLimit CBLength = L("FIELD_CB_LENGTH", 0, Length);
    public static readonly FieldLimit PsiValue = L("FIELD_CB_PSI", 0, 10);           // W/mK
    public static readonly FieldLimit BFactor = L("FIELD_OPAQUE_B", 0, 1);
    /// <summary>
    /// The horizon, overhang and side-fin values are angles capped at 90 degrees.
    /// </summary>
    public static readonly FieldLimit ShadingHorizon = L("FIELD_SHAD_HORIZON", 0, 90);
    public static readonly FieldLimit ShadingOverhang = L("FIELD_SHAD_OVERHANG", 0, 90);
    public static readonly FieldLimit ShadingSidefinLeft = L("FIELD_SHAD_SIDE_L", 0, 90);
    public static readonly FieldLimit ShadingSidefinRight = L("FIELD_SHAD_SIDE_R", 0, 90);
    /// <summary>
    /// Unlike the 0 to 1 fractions around it, this is a percentage, so a half-open shading reads 50
    /// rather than 0.5.
    /// </summary>
    public static readonly FieldLimit ShadingOpening = L("FIELD_SHAD_OPENING", 0, 100); // %
    /// <summary>
    /// Air change for unheated spaces uses the shared Flow cap, the same 100 that bounds the
    /// ventilation flows.
    /// </summary>
    public static readonly FieldLimit AirChange = L("FIELD_UNHT_AIR_CHANGE", 0, Flow);
    public static readonly FieldLimit UnhtFloorArea = L("FIELD_UNHT_GROSS_AREA", 0, Area);
    public static readonly FieldLimit OpaqueArea = L("FIELD_OPAQUE_AREA", 0, Area);
    public static readonly FieldLimit UValue = L("FIELD_OPAQUE_U", 0, 100);

    // ---- ventilation and summer comfort ----------------------------------------
    public static readonly FieldLimit VentArea = L("FIELD_VENT_AREA", 0, Area);
    public static readonly FieldLimit OccupancyFactor = L("FIELD_VENT_OCC_FACTOR", 0, 1);
    public static readonly FieldLimit MechVentFlow = L("FIELD_VENT_MECH_FLOW", 0, Flow);
    public static readonly FieldLimit HeatRecoveryEff = L("FIELD_VENT_HR_EFF", 0, 1);
    public static readonly FieldLimit SupplyAirTemp = L("FIELD_VENT_SUPPLY_TEMP", TMin, TMax);
    public static readonly FieldLimit Infiltration = L("FIELD_VENT_INF_OCC", 0, Flow);
    public static readonly FieldLimit InfiltrationStandby = L("FIELD_VENT_INF_STB", 0, Flow);
    /// <summary>
    /// The specific electricity for fans has its own literal cap of 100 rather than the shared
    /// Power constant.
    /// </summary>
    public static readonly FieldLimit SpecificElectricity = L("FIELD_VENT_SEL", 0, 100); // kJ/m³
    public static readonly FieldLimit MechVentFlowDay = L("FIELD_VENT_DAY_FLOW", 0, Flow);
    public static readonly FieldLimit InfiltrationDay = L("FIELD_VENT_DAY_INF", 0, Flow);
    public static readonly FieldLimit MechVentFlowNight = L("FIELD_VENT_NIGHT_FLOW", 0, Flow);
    public static readonly FieldLimit InfiltrationNight = L("FIELD_VENT_NIGHT_INF", 0, Flow);
    public static readonly FieldLimit HrArea = L("FIELD_HR_AREA", 0, Area);
    public static readonly FieldLimit HrHeatCapacity = L("FIELD_HR_HEAT_CAP", 0, 1000);
    public static readonly FieldLimit HrVentFlow = L("FIELD_HR_VENT_BASIC", 0, Flow);
    public static readonly FieldLimit HrVentFlowDay = L("FIELD_HR_VENT_DAY", 0, Flow);
    public static readonly FieldLimit HrVentFlowNight = L("FIELD_HR_VENT_NIGHT", 0, Flow);

    // ---- lighting ----------------------------------------------------------------
    public static readonly FieldLimit LightArea = L("FIELD_LIGHT_AREA", 0, Area);
    public static readonly FieldLimit Illuminance = L("FIELD_LIGHT_ILLUM_SET", 0, 100000);      // lux
    public static readonly FieldLimit IlluminanceRange = L("FIELD_LIGHT_ILLUM_MIN", 0, 100000); // lux
    public static readonly FieldLimit DaylightFactor = L("FIELD_LIGHT_DF", 0, 100);             // %
    public static readonly FieldLimit LightOccFactor = L("FIELD_LIGHT_FO", 0, 1);
    public static readonly FieldLimit LightPower = L("FIELD_LIGHT_WORK", 0, 1000);              // W/m²

    // ---- boiler (nom_eff, fan_eff and auto_stb are powers: "effekt") -----------
    public static readonly FieldLimit BoilNum = L("FIELD_BOIL_NUM", 0, 1000);
    public static readonly FieldLimit BoilNomEff = L("FIELD_BOIL_NOM_EFF", 0, Power);
    public static readonly FieldLimit BoilPartDhw = L("FIELD_BOIL_PART_DHW", 0, 1);
    /// <summary>
    /// The upper bound of 2 rather than 1 leaves room for the efficiencies above 1 described in the
    /// trailing comment, such as 1.05.
    /// </summary>
    public static readonly FieldLimit BoilNgn = L("FIELD_BOIL_EFF", 0, 2);           // on net calorific value, above 1 when condensing
    public static readonly FieldLimit BoilFcor = L("FIELD_BOIL_FCOR", 0, 1);         // per K
    public static readonly FieldLimit BoilStbFrac = L("FIELD_BOIL_STB_FRAC", 0, 1);
    public static readonly FieldLimit BoilStbRgn = L("FIELD_BOIL_STB_RGN", 0, 1);
    public static readonly FieldLimit BoilMinTemp = L("FIELD_BOIL_MIN_TEMP", 0, TMax);
    public static readonly FieldLimit BoilBFactor = L("FIELD_BOIL_BFACTOR", 0, 1);
    public static readonly FieldLimit BoilFanEff = L("FIELD_BOIL_FAN_EFF", 0, Power);
    public static readonly FieldLimit BoilAutoStb = L("FIELD_BOIL_AUTO_STB", 0, Power);

    // ---- heat distribution, heat pump ------------------------------------------
    public static readonly FieldLimit HdInletTemp = L("FIELD_HD_INLET_TEMP", 0, TMax);
    public static readonly FieldLimit HdReturnTemp = L("FIELD_HD_RETURN_TEMP", 0, TMax);
    public static readonly FieldLimit HpFraction = L("FIELD_HP_FRACTION", 0, 1);
    public static readonly FieldLimit HpTdifCold = L("FIELD_HP_TDIF_COLD", 0, 100);  // K
    /// <summary>
    /// The source temperature of a heat pump uses the full TMin to TMax span, so a source of -20 °C
    /// is within range.
    /// </summary>
    public static readonly FieldLimit TSource = L("FIELD_HP_TSOURCE", TMin, TMax);
    public static readonly FieldLimit HpNomEff = L("FIELD_HP_NOM_EFF", 0, Power);
    public static readonly FieldLimit HpNomCop = L("FIELD_HP_NOM_COP", 0, 20);
    public static readonly FieldLimit HpRelCop50 = L("FIELD_HP_REL_COP50", 0, 10);   // ratio
    public static readonly FieldLimit HpTempCold = L("FIELD_HP_TEMP_COLD", TMin, TMax);
    public static readonly FieldLimit HpTempWarm = L("FIELD_HP_TEMP_WARM", TMin, TMax);
    public static readonly FieldLimit HpEquip = L("FIELD_HP_EQUIP", 0, Power);
    public static readonly FieldLimit HpAutoStb = L("FIELD_HP_AUTO_STB", 0, Power);
    public static readonly FieldLimit HpNyVgv = L("FIELD_HP_NY_VGV", 0, 1);
    public static readonly FieldLimit HpDimTi = L("FIELD_HP_DIM_TI", TMin, TMax);
    /// <summary>
    /// Power is used here only for its number. The field holds an air flow in m³/h, so its cap is
    /// 1000000 m³/h.
    /// </summary>
    public static readonly FieldLimit HpAirFlow = L("FIELD_HP_AIR_FLOW", 0, Power);  // m³/h

    // ---- cooling -------------------------------------------------------------------
    public static readonly FieldLimit CoolDemFactor = L("FIELD_COOL_EL_DEM", 0, 10);
    public static readonly FieldLimit CoolHeatDem = L("FIELD_COOL_HEAT_DEM", 0, 1000); // kWh/m²
    public static readonly FieldLimit CoolLoadFactor = L("FIELD_COOL_LOAD_FAC", 0, 1);
    public static readonly FieldLimit CoolHeatCapPc = L("FIELD_COOL_CP", 0, 1000);
    public static readonly FieldLimit CoolAdditional = L("FIELD_COOL_ADDITIONAL", 0, 1000);

    // ---- water heaters -------------------------------------------------------------
    public static readonly FieldLimit DhwFrac = L("FIELD_WHT_SHARE", 0, 1);
    public static readonly FieldLimit WhtHeatLoss = L("FIELD_WHT_LOSS", 0, Power);
    public static readonly FieldLimit WhtBFactor = L("FIELD_WHT_B", 0, 1);
    public static readonly FieldLimit WhtEfficiency = L("FIELD_WHT_EFF", 0, 1);
    public static readonly FieldLimit WhtPilot = L("FIELD_WHT_PILOT", 0, Power);

    // ---- district heating exchanger, other room heating --------------------------
    public static readonly FieldLimit SupNomEff = L("FIELD_SUP_NOM_EFF", 0, Power);
    public static readonly FieldLimit SupHeatLoss = L("FIELD_SUP_HEAT_LOSS", 0, Power);
    public static readonly FieldLimit SupMinTemp = L("FIELD_SUP_MIN_TEMP", 0, TMax);
    public static readonly FieldLimit SupBFactor = L("FIELD_SUP_B", 0, 1);
    public static readonly FieldLimit SupAutoStb = L("FIELD_SUP_AUTO_STB", 0, Power);
    public static readonly FieldLimit SupAFrac = L("FIELD_SUP_A_FRAC", 0, 1);
    public static readonly FieldLimit SupEfficiency = L("FIELD_SUP_EFF", 0, 10);     // a room heat pump's COP exceeds 1
    public static readonly FieldLimit SupAirFlow = L("FIELD_SUP_AIR_FLOW", 0, Power); // m³/h

    // ---- solar collector, solar cells, wind mill ---------------------------------
    public static readonly FieldLimit ScArea = L("FIELD_SC_AREA", 0, Area);
    public static readonly FieldLimit Eta0 = L("FIELD_SC_ETA0", 0, 1);
    public static readonly FieldLimit HeatLossCoef = L("FIELD_SC_HL1", 0, 100);      // W/m²K
    public static readonly FieldLimit HeatLossCoef2 = L("FIELD_SC_HL2", 0, 10);      // W/m²K²
    public static readonly FieldLimit AngleFactor = L("FIELD_SC_ANGFAC", 0, 1);
    public static readonly FieldLimit ScTubeLength = L("FIELD_SC_TUBE_LEN", 0, Length);
    public static readonly FieldLimit ScTubeHeatLoss = L("FIELD_SC_TUBE_HL", 0, 100); // W/mK
    public static readonly FieldLimit LoopEfficiency = L("FIELD_SC_NY_LOOP", 0, 1);
    public static readonly FieldLimit ScPumpPower = L("FIELD_SC_PUMP", 0, Power);
    public static readonly FieldLimit ScStandbyPower = L("FIELD_SC_STANDBY", 0, Power);
    /// <summary>
    /// The collector slope and horizon are angles from 0 to 90 degrees.
    /// </summary>
    public static readonly FieldLimit ScSlope = L("FIELD_SC_SLOPE", 0, 90);
    public static readonly FieldLimit ScHorizon = L("FIELD_SC_HORIZON", 0, 90);
    public static readonly FieldLimit ScSidefinLeft = L("FIELD_PV_SIDEFIN_LEFT", 0, 90);
    public static readonly FieldLimit ScSidefinRight = L("FIELD_PV_SIDEFIN_RIGHT", 0, 90);
    public static readonly FieldLimit PvArea = L("FIELD_PV_AREA", 0, Area);
    public static readonly FieldLimit PvPeakPower = L("FIELD_PV_PEAK", 0, Power);
    public static readonly FieldLimit SystemEfficiency = L("FIELD_PV_EFF", 0, 1);
    public static readonly FieldLimit PvSlope = L("FIELD_PV_SLOPE", 0, 90);
    public static readonly FieldLimit PvHorizon = L("FIELD_PV_HORIZON", 0, 90);
    public static readonly FieldLimit PvSidefinLeft = L("FIELD_PV_SIDEFIN_LEFT", 0, 90);
    public static readonly FieldLimit PvSidefinRight = L("FIELD_PV_SIDEFIN_RIGHT", 0, 90);
    public static readonly FieldLimit WmNominalPower = L("FIELD_WM_NOM_EFF", 0, Power);
    /// <summary>
    /// Both the nominal and the start wind speeds are capped at 100 m/s. Nothing here ties the
    /// start speed to stay below the nominal one.
    /// </summary>
    public static readonly FieldLimit WmNomWindSpeed = L("FIELD_WM_NOM_SPEED", 0, 100);   // m/s
    public static readonly FieldLimit WmStartWindSpeed = L("FIELD_WM_START_SPEED", 0, 100);
    /// <summary>
    /// The hub height and the rotor diameter share the same 1000 m cap.
    /// </summary>
    public static readonly FieldLimit WmHeight = L("FIELD_WM_HEIGHT", 0, 1000);           // m
    public static readonly FieldLimit WmRotorDiameter = L("FIELD_WM_DO", 0, 1000);        // m
    /// <summary>
    /// The roughness length goes up to 10 m, a far smaller cap than the other lengths above.
    /// </summary>
    public static readonly FieldLimit WmRoughnessLength = L("FIELD_WM_ZO", 0, 10);        // m
}
