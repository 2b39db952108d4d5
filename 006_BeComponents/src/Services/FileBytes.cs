namespace BeComponents.Services;

/// <summary>
/// Navn + binært indhold fra system-filvælger eller drag and drop (<see cref="IFileHandlingService.OpenBytesAsync"/>).
/// </summary>
public record FileBytes(string Name, byte[] Data);
