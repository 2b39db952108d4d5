/*
 * Six calculation conditions, from Standard through the catch-all Other.
 */
namespace BeCalc.Enums;

public enum CalcCondition
{
    Standard,
    Label,
    Actual,
    Reference,
    Savings,
    Other,
}
