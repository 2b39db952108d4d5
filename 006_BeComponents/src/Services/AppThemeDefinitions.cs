using MudBlazor;

namespace BeComponents.Services;

/// <summary>
/// The themes the theme menu offers, by the name stored in the UI preferences.
/// </summary>
public static class AppThemeDefinitions
{
    public static readonly IReadOnlyList<(string Name, MudTheme Theme)> All =
    [
        ("Standard", new MudTheme()),
        ("Moderne", new MudTheme
        {
            PaletteLight = new PaletteLight { Primary = "#00796b", Secondary = "#ff7043", AppbarBackground = "#00796b" },
            PaletteDark = new PaletteDark { Primary = "#4db6ac", Secondary = "#ff8a65" },
            LayoutProperties = new LayoutProperties { DefaultBorderRadius = "8px" },
        }),
    ];

    public static (string Name, MudTheme Theme) Default => All[0];

    /// <summary>Null for an unknown or missing name, so the caller falls back to <see cref="Default"/>.</summary>
    public static (string Name, MudTheme Theme)? Find(string? name)
    {
        foreach (var t in All)
            if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                return t;
        return null;
    }
}
