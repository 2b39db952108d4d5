namespace BeComponents.Services;

/// <summary>
/// Element names of the model file format that the pages read directly from the document.
/// </summary>
public static class BeXml
{
    /// <summary>The climate data element.</summary>
    public const string ClimDatFile = "BE06_CLIM";

    /// <summary>Its child naming the climate file.</summary>
    public const string DryClim = "dry";
}

/// <summary>
/// Fixed texts of the model file format.
/// </summary>
public static class BeResources
{
    /// <summary>The format writes "$" for a value that is not set.</summary>
    public const string EmptyStr = "$";
}
