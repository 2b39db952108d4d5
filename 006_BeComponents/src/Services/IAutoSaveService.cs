using System.Text.Json.Serialization;

namespace BeComponents.Services;

public interface IAutoSaveService
{
    Task SaveNowAsync();
    Task<AutoSaveEntry?> TryReadAsync();
    Task ClearAsync();

    /// <summary>True hvis tjenesten kan genskabe appens arbejdstilstand fra gemt
    /// indhold. Standardimplementeringen returnerer <c>false</c>.</summary>
    bool RestoresUnsavedChanges => false;

    /// <summary>Kaldes efter et vellykket gem af modellen. Interfaceets
    /// standardimplementering er no-op.</summary>
    Task OnModelSavedAsync() => Task.CompletedTask;
}

/// <summary>
/// The JSON names are fixed by these attributes, so renaming the properties does not change stored
/// entries. Timestamp is kept as a string.
/// </summary>
public sealed record AutoSaveEntry(
    [property: JsonPropertyName("base64")]   string Base64,
    [property: JsonPropertyName("filePath")] string FilePath,
    [property: JsonPropertyName("time")]     string Timestamp);
