using System.Globalization;

namespace FenbeVan.Model.Table;

public enum TableCellKind { Text, Number, Auto, Code, Choice }

/// <summary>
/// one column of an editable table, getter and setter. Auto
/// formats through NumberText, text that is not a number
/// just stays as typed
/// </summary>
public sealed class TableColumn<T>
{
    public required string Header { get; init; }
    public TableCellKind Kind { get; init; } = TableCellKind.Text;
    public Func<T, string>? Text { get; init; }
    public Func<T, double?>? Number { get; init; }
    public Action<T, string>? Set { get; init; }
    public bool IsReadOnly => Set is null;
    public string NumberFormat { get; init; } = "0.############";

    /// <summary>
    /// Number mode shows an empty cell when the getter is missing or returns null, other modes fall
    /// back to empty text
    /// </summary>
    public string ToText(T row, CultureInfo culture) => Kind switch
    {
        TableCellKind.Number => Number?.Invoke(row) is double d ? d.ToString(NumberFormat, culture) : "",
        TableCellKind.Auto => FormatAuto(Text?.Invoke(row) ?? "", culture),
        _ => Text?.Invoke(row) ?? "",
    };

    /// <summary>
    /// a parse failure returns the typed text unchanged, so a value like 1,5abc stays visible
    /// instead of turning into zero
    /// </summary>
    private static string FormatAuto(string s, CultureInfo culture) =>
        NumberText.TryParse(s, culture, out double d) ? d.ToString("0.############", culture) : s;
}
