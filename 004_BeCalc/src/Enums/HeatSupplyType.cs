/*
 * Four heat supply kinds: boiler, district, block and electric.
 */
namespace BeCalc.Enums;

public enum HeatSupplyType
{
    Boiler,
    DistrictHeat,
    BlockHeat,
    Electric,
}
