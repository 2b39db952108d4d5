/*
 * Gathers every input a project calculation needs into one object: a climate file name, building
 * data, optional single components and lists of repeatable elements.
 */
namespace BeCalc.Model;

/// <summary>
/// Full project input model.
/// </summary>
public sealed class Be05Model
{
    public string? ClimateFileName { get; set; }
    /// <summary>
    /// Building is created with the model and starts non-null, while the single components below
    /// stay null until assigned.
    /// </summary>
    public Building Building { get; set; } = new();
    public HeatedRoom? HeatedRoom { get; set; }
    public Usage? Usage { get; set; }
    public Lighting? Lighting { get; set; }
    public DhwSystem? DhwSystem { get; set; }
    public Cooling? Cooling { get; set; }
    public Battery? Battery { get; set; }
    public HeaterEl? HeaterEl { get; set; }
    public HeaterGas? HeaterGas { get; set; }
    public DistrictExchanger? DistrictExchanger { get; set; }
    public OtherHeating? OtherHeating { get; set; }

    /// <summary>
    /// Lists start empty, not null, but have public setters, so a caller can still replace one.
    /// </summary>
    public List<OpaqueConstruction> OpaqueConstructions { get; set; } = new();
    /// <summary>
    /// Cold bridges reuse the OpaqueConstruction type.
    /// </summary>
    public List<OpaqueConstruction> ColdBridges { get; set; } = new();
    public List<Window> Windows { get; set; } = new();
    public List<Shading> Shadings { get; set; } = new();
    public List<UnheatedSpace> UnheatedSpaces { get; set; } = new();
    public List<Ventilation> Ventilations { get; set; } = new();
    public List<Boiler> Boilers { get; set; } = new();
    public List<HeatDistribution> HeatDistributions { get; set; } = new();
    public List<HeatPumpSystem> HeatPumps { get; set; } = new();
    public List<SolarCollector> SolarCollectors { get; set; } = new();
    public List<PvPanel> PvPanels { get; set; } = new();
    public List<WindMill> WindMills { get; set; } = new();
}
