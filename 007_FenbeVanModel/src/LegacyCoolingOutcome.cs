namespace FenbeVan.Model;

/// <summary>
/// what a one time cooling upgrade decided
/// </summary>
public enum LegacyCoolingOutcome { AlreadyZoned, NoCooling, AllZones, Ambiguous, Inherited, CappedAtOne }
