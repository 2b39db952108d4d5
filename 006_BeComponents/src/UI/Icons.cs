namespace BeComponents.UI;

/// <summary>
/// Icons the window page names; MudBlazor's own Material icons.
/// </summary>
public static class Icons
{
    public const string ArrowCounterClockwise = MudBlazor.Icons.Material.Filled.Undo;
    public const string ArrowClockwise = MudBlazor.Icons.Material.Filled.Redo;
    public const string Plus = MudBlazor.Icons.Material.Filled.Add;
    public const string Trash = MudBlazor.Icons.Material.Filled.Delete;
    public const string Windows = MudBlazor.Icons.Material.Filled.Window;
}
