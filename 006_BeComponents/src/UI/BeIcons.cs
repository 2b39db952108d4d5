namespace BeComponents;

/// <summary>
/// Icons the lighting page names; MudBlazor's own Material icons. In the root namespace so the
/// pages see it without a using (a using of BeComponents.UI would clash with MudBlazor's Icons).
/// </summary>
public static class BeIcons
{
    public const string Undo = MudBlazor.Icons.Material.Filled.Undo;
    public const string Redo = MudBlazor.Icons.Material.Filled.Redo;
    public const string AddSmall = MudBlazor.Icons.Material.Filled.Add;
    public const string Delete = MudBlazor.Icons.Material.Filled.Delete;
    public const string Lamp = MudBlazor.Icons.Material.Filled.Lightbulb;
}
