namespace BeComponents.Services;

/// <summary>
/// Navn + binært indhold fra system-filvælger eller drag and drop (FileHelpers / FilePick.razor).
/// </summary>
public record FileBytes(string Name, byte[] Data);
