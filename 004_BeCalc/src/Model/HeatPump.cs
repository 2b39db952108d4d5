using System;
using System.Linq;
using System.Xml.Linq;
using BeCalc.Serialization;
using BeCalc.Climate;

namespace BeCalc.Model;

public sealed class VpComp
{
    private const double Delta = 1e-6;

    public const double TWHeat = 2;
    public const double TWDhw = 0;
    public const double dTWHt = 2;
    public const double dTWDhw = 0;
    public const double TCOut = 10;
    public const double TCRet = 15;
    public const double TCTub = 5;
    public const double TWRoom = 10;
    public const double TWIn = 15;

    public const double DefaultRelCop50 = 0.8;
    public const double DefaultDimTi = 20;
    public const TypeCold DefaultTypeCold = TypeCold.VpU;
    public const TypeWarm DefaultTypeWarm = TypeWarm.VpV;

    /// <summary>Identifier / label for this component.</summary>
    public string Name { get; set; } = "";

    /// <summary>NOM_EFF — nominal efficiency.</summary>
    public double NomEff { get; set; }

    /// <summary>NOM_COP — nominal COP.</summary>
    public double NomCop { get; set; }

    public double RelCop50 { get; set; }

    /// <summary>TEMP_COLD — cold-side temperature (°C).</summary>
    public double TempCold { get; set; }

    /// <summary>TEMP_WARM — warm-side temperature (°C).</summary>
    public double TempWarm { get; set; }

    /// <summary>TDIF_COLD — cold-side temperature difference (°C), used with VpX cold type.</summary>
    public double TdifCold { get; set; }

    public double AutoStb { get; set; }

    /// <summary>EQUIP — auxiliary equipment power.</summary>
    public double Equip { get; set; }

    /// <summary>Cold source type (<c>has_type_cold</c>).</summary>
    public TypeCold TypeCold { get; set; }

    /// <summary>Warm target type (<c>has_type_warm</c>).</summary>
    public TypeWarm TypeWarm { get; set; }

    /// <summary>DIM_TI — design temperature for the VGV correction (°C).</summary>
    public double DimTi { get; set; }

    /// <summary>NY_VGV — heat-recovery efficiency of VGV component.</summary>
    public double NyVgv { get; set; }

    /// <summary>AIR_FLOW — VGV air flow rate.</summary>
    public double AirFlow { get; set; }

    /// <summary>EFFUSED = NomEff / NomCop.</summary>
    public double EffUsed()
    {
        // Guards against a zero or unset nominal COP so a component without a COP yields 0 instead
        // of infinity or NaN.
        if (NomCop > Delta)
            return NomEff / NomCop;
        return 0.0;
    }

    /// <summary>EFFUSED_EX = EFFUSED + Equip / 1000.</summary>
    public double EffUsedEx() => EffUsed() + Equip / 1000.0;

    /// <summary>COP_COR = NOM_EFF / EFFUSED_EX.</summary>
    public double CopCor()
    {
        double effUsedEx = EffUsedEx();
        // A zero corrected effort means no usable efficiency data, so 0 is returned rather than
        // dividing by it.
        if (effUsedEx > Delta)
            return NomEff / effUsedEx;
        return 0.0;
    }

    /// <summary>Returns the effective TypeCold to use for tmp_cold_cor, accounting for hw substitution.</summary>
    public TypeCold HasTypeColdCor(HeatPumpSystem? hp = null)
    {
        // In a combined system the DHW component takes its cold-source type from the room-heating
        // component, because both draw on the same source; elsewhere, and when no system is
        // passed, the component's own type is used.
        if (hp is not null && hp.VpType == VpType.VpComb && hp.RoomHeating is not null && ReferenceEquals(this, hp.Dhw))
            return hp.RoomHeating.TypeCold;
        return TypeCold;
    }

    /// <summary>Ratio of the corrected COP to the Carnot COP for month m.</summary>
    public double NyEx(int month, bool isDhw, ClimateData climate, Be05Model model, HeatPumpSystem hp)
    {
        double cop = COPc(month, isDhw, climate, model, hp);
        // A zero Carnot COP (condenser and evaporator at the same temperature) gives 0 rather than
        // a division by zero.
        if (Math.Abs(cop) > Delta)
            return CopCor() / cop;
        return 0.0;
    }

    /// <summary>Carnot COP: <c>(TW + 273.15) / (TW - TC)</c>.</summary>
    public double COPc(int month, bool isDhw, ClimateData climate, Be05Model model, HeatPumpSystem hp)
    {
        double tw = TW(month, isDhw, climate, model);
        double tc = TC(month, climate, model.Building, hp);
        double denom = tw - tc;
        // TW is in °C and is shifted to kelvin for the numerator only; the difference TW − TC is
        // the same in both scales. Example: TW 35, TC 0 gives 308.15 / 35 ≈ 8.8.
        return Math.Abs(denom) > Delta ? (tw + 273.15) / denom : 0.0;
    }

    /// <summary>Condenser temperature for month m.</summary>
    public double TW(int month, bool isDhw, ClimateData climate, Be05Model model)
    {
        return TempWarm + DTW(isDhw);
    }

    /// <summary>Evaporator temperature for month m.</summary>
    public double TC(int month, ClimateData climate, Building bld, HeatPumpSystem? hp)
    {
        // The month, climate and building are not used here; TC depends only on TempCold and the
        // cold-source offset, so it is the same in every month.
        return TempCold - DTC(HasTypeColdCor(hp));
    }

    /// <summary>Temperature-difference arm of the evaporator level for the typed cold source.</summary>
    private double DTC(TypeCold typeCor) => typeCor switch
    {
        TypeCold.VpJ => 5.0,
        TypeCold.VpA => 15.0,
        TypeCold.VpX => TdifCold,
        _ => 10.0, // VpU
    };

    /// <summary>DHW feed temperature correction.</summary>
    public double TDhwCor(Be05Model model)
    {
        double maxOutlet = 0.0;
        if (model.DhwSystem != null)
            foreach (var tank in model.DhwSystem.Tanks)
                if (tank.OutletTemp > maxOutlet)
                    maxOutlet = tank.OutletTemp;
        double tDw = model.Building.DhwTemperature;
        return Math.Max(maxOutlet, tDw);
    }

    /// <summary>Condenser-return temperature correction (effective heating temperature + 10).</summary>
    public double TRCondCor(int m, Building bld)
    {
        return bld.EffectiveHeatingTemp + 10.0;
    }

    /// <summary>Supply-air temperature correction (TVGVoffsetI = TIcond + 15).</summary>
    public double TICondCor(int m, ClimateData climate, Building bld)
    {
        return TICond(m, climate, bld) + 15.0;
    }

    /// <summary>Evaluate the modulated-VGV output (TIcond).</summary>
    public double TICond(int m, ClimateData climate, Building bld)
    {
        double tiSet = bld.HeatingSetpoint;
        double tiMax = Math.Max(DimTi, tiSet);
        double tInlet = InletVgv(m, climate, bld);
        // 1.2 is the air heat capacity per unit flow; with no air flow the inlet temperature
        // passes through unheated rather than dividing by zero.
        double tHeated = AirFlow < Delta ? tInlet : tInlet + NomEff / (1.2 * AirFlow);
        // Supply air is capped at the larger of DimTi and the heating setpoint.
        return tiMax < tHeated ? tiMax : tHeated;
    }

    /// <summary>VGV inlet temperature: outdoor temperature raised by heat recovery towards the setpoint.</summary>
    public double InletVgv(int m, ClimateData climate, Building bld)
    {
        double tiSet = bld.HeatingSetpoint;
        double tOut = climate.OutdoorTempAt(m);
        // NyVgv moves the outdoor temperature towards the setpoint: 0 keeps the outdoor value, 1
        // reaches the setpoint. Example: setpoint 20, outdoor 0, NyVgv 0.7 gives 14.
        return tOut + NyVgv * (tiSet - tOut);
    }

    /// <summary>Source temperature correction for ground subsystem (GshpSys flows).</summary>
    public double TGTubCor(int m, ClimateData climate, HeatPumpSystem hp)
    {
        // Values of −99 or lower in TSource mark an unset month, and the climate ground
        // temperature is used instead; m must be 0–11 for the 12-entry array.
        double tbrine = hp.TSource[m] > -99.0 ? hp.TSource[m] : climate.GroundTempAt(m);
        return tbrine - 5.0; // TTUBoffset = Tbrine − 5
    }

    /// <summary>Exhaust-air temperature after heat recovery, less 15 K.</summary>
    public double TCRetCor(int m, ClimateData climate, Building bld)
    {
        double tiSet = bld.HeatingSetpoint;
        double tOut = climate.OutdoorTempAt(m);
        return tiSet - NyVgv * (tiSet - tOut) - 15.0;
    }

    /// <summary>Outdoor temperature less 10 K.</summary>
    public double TuCor(int m, ClimateData climate)
    {
        return climate.OutdoorTempAt(m) - 10.0;
    }

    /// <summary>Forward-line temperature correction: T_FW + 2 K.</summary>
    public double TFHtTubCor(int m, ClimateData climate, Be05Model model, double? tFwOverride = null)
    {
        double tFw = tFwOverride ?? BuildingForwardTemp(m, climate, model);
        return tFw + 2.0; // TFHt TUB offset
    }

    internal static double BuildingForwardTemp(int m, ClimateData climate, Be05Model model)
    {
        var bld = model.Building;
        double tiSet = bld.HeatingSetpoint;
        var distribution = model.HeatDistributions.Count > 0 ? model.HeatDistributions[0] : null;
        // With no heat distribution the forward temperature is just the heating setpoint, and the
        // +5 margin below is not applied.
        if (distribution == null) return tiSet;
        double tFwMax = distribution.InletTemp;
        double frac = FracHDout(m, climate, bld);
        double tFw = tiSet + frac * (tFwMax - tiSet);
        // The forward temperature is kept at least 5 K above the setpoint even when the outdoor
        // fraction would put it below.
        double tFwPlus = tFw > tiSet ? tFw + 5.0 : tiSet + 5.0;
        if (bld.HeatSupply == BeCalc.Enums.HeatSupplyType.DistrictHeat)
        {
            var dxr = model.DistrictExchanger;
            // For district heating the exchanger's minimum temperature sets a floor under the
            // forward temperature.
            if (dxr != null && dxr.MinTemp > tFwPlus) tFwPlus = dxr.MinTemp;
        }
        return tFwPlus;
    }

    /// <summary>HDout fraction: (tiset − t_out)/(tiset − T out design).</summary>
    private static double FracHDout(int m, ClimateData climate, Building bld)
    {
        var heatingSetpoint = bld.HeatingSetpoint;
        var outDesign = bld.OutdoorDesignTemp;
        var aux = heatingSetpoint - outDesign;
        // When the setpoint equals the outdoor design temperature the fraction is fixed at 1 to
        // avoid division by zero. Example: setpoint 20, design −12, outdoor 4 gives 16/32 = 0.5.
        if (Math.Abs(aux) < Delta) return 1.0;
        return (heatingSetpoint - climate.OutdoorTempAt(m)) / aux;
    }

    public double AirFlowEff(int m, ClimateData climate, Building bld)
    {
        double flow = 1.2 * AirFlow;
        double tout = InletVgv(m, climate, bld);
        double tISupC = TICond(m, climate, bld);
        return flow * (tISupC - tout);
    }

    /// <summary>Evaporator temperature difference correction (DTC) from the cold source.</summary>
    public double DTC(int month, HeatPumpSystem? hp = null)
    {
        return HasTypeColdCor(hp) switch
        {
            TypeCold.VpJ => 5.0,
            TypeCold.VpA => 15.0,
            TypeCold.VpX => TdifCold,
            _ => 10.0, // VpU
        };
    }

    /// <summary>Condenser temperature difference correction (DTW) from the warm target.</summary>
    public double DTW(bool isDhw)
    {
        // DHW uses no condenser offset whatever the warm-side type.
        if (isDhw) return 0.0; // DHW: DTW = 0.0
        return TypeWarm switch
        {
            TypeWarm.VpR => 10.0,
            TypeWarm.VpI => 15.0,
            _ => 2.0, // VpV
        };
    }

    /// <summary>Parses a &lt;hp_comp&gt; element into a new instance.</summary>
    public static VpComp FromXElement(XElement el) => new()
    {
        Name = el.Str("id"),
        NomEff = el.Dbl("nom_eff"),
        NomCop = el.Dbl("nom_cop"),
        RelCop50 = el.Dbl("rel_cop50", DefaultRelCop50),
        TempCold = el.Dbl("temp_cold"),
        TempWarm = el.Dbl("temp_warm"),
        TdifCold = el.Dbl("tdif_cold"),
        AutoStb = el.Dbl("auto_stb"),
        Equip = el.Dbl("equip"),
        TypeCold = el.Enum("has_type_cold", TypeCold.VpU),
        TypeWarm = el.Enum("has_type_warm", TypeWarm.VpV),
        DimTi = el.Dbl("dim_ti", DefaultDimTi),
        NyVgv = el.Dbl("ny_vgv"),
        AirFlow = el.Dbl("air_flow"),
    };
}

public sealed class HeatPumpSystem
{
    public const double MaxDhw = 0.5;

    public string Name { get; set; } = "";
    public VpType VpType { get; set; }
    public double AFrac { get; set; }
    /// <summary>
    /// Holds one source temperature per month, indexed 0–11.
    /// </summary>
    public double[] TSource { get; set; } = new double[12];

    public VpComp? RoomHeating { get; set; }
    public VpComp? Dhw { get; set; }

    /// <summary>0.78 when the room-heating component uses the VpU cold source, otherwise 0.82.</summary>
    public double AdjustOutFac() => RoomHeating?.TypeCold == TypeCold.VpU ? 0.78 : 0.82;
}
