namespace BeComponents.Services;

/// <summary>
/// The program's version; all parts are built together and carry the same assembly version.
/// </summary>
public static class AppVersion
{
    public static Version Current { get; } = typeof(AppVersion).Assembly.GetName().Version ?? new Version(0, 0);
}
