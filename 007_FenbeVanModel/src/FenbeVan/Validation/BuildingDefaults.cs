namespace FenbeVan.Validation;

/// <summary>
/// default setup temperatures of a building, shared so the editor panel
/// and the validation report can't drift apart
/// </summary>
public static class BuildingDefaults
{
    /// <summary>
    /// temperatures in degrees Celsius, with store values kept at 15 and comfort setpoints ordered
    /// heating 20 below overheat 23 below natural vent 24 below cooling 25
    /// </summary>
    public const double DesignRoomTemp = 20;
    public const double OutdoorDesignTemp = -12;
    public const double DesignStoreTemp = 15;
    public const double HeatingSetpoint = 20;
    public const double OverheatSetpoint = 23;
    public const double NatVentSetpoint = 24;
    public const double CoolingSetpoint = 25;
    public const double StoreHeatingSetpoint = 15;
}
