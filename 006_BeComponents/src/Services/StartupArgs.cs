/*
 * Carries one optional file path, which stays null until set.
 */
namespace BeComponents.Services;

public sealed class StartupArgs
{
    public string? FilePath { get; set; }
}
