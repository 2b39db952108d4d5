/*
 * Finds the dry climate file named in the loaded model's XML and records building-level field
 * edits for undo/redo.
 */
using System.Xml.Linq;
using Microsoft.Extensions.Localization;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using BeComponents.Services;
using MudBlazor;

namespace BeComponents.Pages;

public partial class Assumptions
{
    private string? ClimateFileBaseName()
    {
        // Takes the first climate data element's dry climate child, and any missing link gives
        // null.
        var raw = State.Model?.Document.Descendants(BeXml.ClimDatFile).FirstOrDefault()?.Element(BeXml.DryClim)?.Value?.Trim();
        // Blank text or the resource's empty marker both mean no climate file.
        if (string.IsNullOrEmpty(raw) || raw == BeResources.EmptyStr) return null;
        // Drops the folder and extension, so "data/site.dat" becomes "site".
        return Path.GetFileNameWithoutExtension(raw);
    }

    // ── Undo/redo recording wrappers ──

    private void RecBldDbl(string fieldKey, string xTag, string fmt, double newV, double oldV)
        => RecordField(fieldKey,
            oldV.ToString(fmt), newV.ToString(fmt),
            State.Model!.Building.Uid, "BUILDING", xTag,
            oldV.ToString(System.Globalization.CultureInfo.InvariantCulture),
            newV.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// Strings need no formatting, so the same values serve as both display and stored text.
    /// </summary>
    private void RecBldStr(string fieldKey, string xTag, string newV, string oldV)
        => RecordField(fieldKey, oldV, newV, State.Model!.Building.Uid, "BUILDING", xTag, oldV, newV);
}
