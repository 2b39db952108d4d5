/*
 * Contract that asynchronously runs a calculation over a Be05Model and yields a BeCalcResult.
 */
using FenbeVan.Model;

namespace BeComponents.Services;

public interface ICalculationService
{
    Task<BeCalcResult> RunAsync(Be05Model webModel);
}
