/*
 * Nine building categories, from Detached through Other, as named values.
 */
namespace BeCalc.Enums;

public enum BuildingType
{
    Detached,
    Terraced,
    Apartment,
    Warehouse,
    Residential,
    Hotel,
    Institution,
    Garage,
    Other,
}
