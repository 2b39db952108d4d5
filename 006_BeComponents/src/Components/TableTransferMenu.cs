/*
 * Renders a compact dropdown menu that moves table contents to and from the clipboard, CSV files
 * and XLSX files, plus a page-wide busy overlay. Copy and the two exports turn Rows into text or
 * bytes with GridSerializer through Columns and pass the result to the clipboard or file service.
 * Paste and both imports parse their input into string rows and all go through ApplyImportAsync.
 * That method maps the cells to columns, asks the user for an import mode, then fills rows
 * obtained from AddRows. The _busy and _busyText fields connect ApplyImportAsync to
 * BuildRenderTree, which uses them to show the overlay during the fill.
 */
using System.Text;

using BeComponents.Services;
using BeComponents.Services.TableTransfer;

using FenbeVan.Model.Table;

using BeLocalize;

using BuildHelp.Ui;

using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

namespace BeComponents.Components
{
    /// <summary>
    /// Overflow menu for a table editor: copy/paste via the system clipboard, and CSV / XLSX
    /// export and import through the file handling service. Works on any table exposing its
    /// columns, rows, a grow callback and a clear callback.
    /// </summary>
    public class TableTransferMenu<T> : ComponentBase
    {
        /// <summary>
        /// Tab is the delimiter for clipboard copy and paste, independent of culture, so copied
        /// rows keep their cell boundaries.
        /// </summary>
        private const char Tsv = '\t';

        /// <summary>
        /// SVG fragments used as MudBlazor icons; the group transform scales the path coordinates
        /// down to icon size.
        /// </summary>
        private const string IconTransfer = "<g transform=\"scale(0.09375)\"><path d=\"M117.66,170.34a8,8,0,0,1,0,11.32l-32,32a8,8,0,0,1-11.32,0l-32-32a8,8,0,0,1,11.32-11.32L72,188.69V48a8,8,0,0,1,16,0V188.69l18.34-18.35A8,8,0,0,1,117.66,170.34Zm96-96-32-32a8,8,0,0,0-11.32,0l-32,32a8,8,0,0,0,11.32,11.32L168,67.31V208a8,8,0,0,0,16,0V67.31l18.34,18.35a8,8,0,0,0,11.32-11.32Z\"/></g>";
        private const string IconCopy = "<g transform=\"scale(0.09375)\"><path d=\"M216,32H88a8,8,0,0,0-8,8V80H40a8,8,0,0,0-8,8V216a8,8,0,0,0,8,8H168a8,8,0,0,0,8-8V176h40a8,8,0,0,0,8-8V40A8,8,0,0,0,216,32ZM160,208H48V96H160Zm48-48H176V88a8,8,0,0,0-8-8H96V48H208Z\"/></g>";
        private const string IconPaste = "<g transform=\"scale(0.09375)\"><path d=\"M168,152a8,8,0,0,1-8,8H96a8,8,0,0,1,0-16h64A8,8,0,0,1,168,152Zm-8-40H96a8,8,0,0,0,0,16h64a8,8,0,0,0,0-16Zm56-64V216a16,16,0,0,1-16,16H56a16,16,0,0,1-16-16V48A16,16,0,0,1,56,32H92.26a47.92,47.92,0,0,1,71.48,0H200A16,16,0,0,1,216,48ZM96,64h64a32,32,0,0,0-64,0ZM200,48H173.25A47.93,47.93,0,0,1,176,64v8a8,8,0,0,1-8,8H88a8,8,0,0,1-8-8V64a47.93,47.93,0,0,1,2.75-16H56V216H200Z\"/></g>";
        private const string IconExportCsv = "<g transform=\"scale(0.09375)\"><path d=\"M224,144v64a8,8,0,0,1-8,8H40a8,8,0,0,1-8-8V144a8,8,0,0,1,16,0v56H208V144a8,8,0,0,1,16,0Zm-101.66,5.66a8,8,0,0,0,11.32,0l40-40a8,8,0,0,0-11.32-11.32L136,124.69V32a8,8,0,0,0-16,0v92.69L93.66,98.34a8,8,0,0,0-11.32,11.32Z\"/></g>";
        private const string IconExportXlsx = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H40A16,16,0,0,0,24,64V192a16,16,0,0,0,16,16H216a16,16,0,0,0,16-16V64A16,16,0,0,0,216,48ZM104,144V112h48v32Zm48,16v32H104V160ZM40,112H88v32H40Zm64-16V64h48V96Zm64,16h48v32H168Zm48-16H168V64h48ZM88,64V96H40V64ZM40,160H88v32H40Zm176,32H168V160h48v32Z\"/></g>";
        private const string IconImportCsv = "<g transform=\"scale(0.09375)\"><path d=\"M224,144v64a8,8,0,0,1-8,8H40a8,8,0,0,1-8-8V144a8,8,0,0,1,16,0v56H208V144a8,8,0,0,1,16,0ZM93.66,77.66,120,51.31V144a8,8,0,0,0,16,0V51.31l26.34,26.35a8,8,0,0,0,11.32-11.32l-40-40a8,8,0,0,0-11.32,0l-40,40A8,8,0,0,0,93.66,77.66Z\"/></g>";
        private const string IconImportXlsx = "<g transform=\"scale(0.09375)\"><path d=\"M213.66,82.34l-56-56A8,8,0,0,0,152,24H56A16,16,0,0,0,40,40V216a16,16,0,0,0,16,16H200a16,16,0,0,0,16-16V88A8,8,0,0,0,213.66,82.34ZM160,51.31,188.69,80H160ZM200,216H56V40h88V88a8,8,0,0,0,8,8h48V216Zm-42.34-77.66a8,8,0,0,1-11.32,11.32L136,139.31V184a8,8,0,0,1-16,0V139.31l-10.34,10.35a8,8,0,0,1-11.32-11.32l24-24a8,8,0,0,1,11.32,0Z\"/></g>";

        /// <summary>
        /// CSV list separator: ';' where the culture writes decimals with ',', otherwise ','.
        /// </summary>
        private static char Csv =>
            BeCulture.Culture.NumberFormat.NumberDecimalSeparator == "," ? ';' : ',';

        /// <summary>Columns to export/import.</summary>
        [Parameter, EditorRequired] public IReadOnlyList<TableColumn<T>> Columns { get; set; } = default!;

        /// <summary>Current content, for exports.</summary>
        [Parameter, EditorRequired] public IEnumerable<T> Rows { get; set; } = default!;

        /// <summary>Adds the given number of rows and returns the rows to fill.</summary>
        [Parameter, EditorRequired] public Func<int, IReadOnlyList<T>> AddRows { get; set; } = default!;

        /// <summary>Removes all rows.</summary>
        [Parameter, EditorRequired] public Action ClearRows { get; set; } = default!;

        /// <summary>Export basename (without extension).</summary>
        [Parameter] public string FileBaseName { get; set; } = "export";

        /// <summary>Optional hook before an import writes into the table.</summary>
        [Parameter] public Action? OnBeforeImport { get; set; }

        /// <summary>Optional hook after an import completes.</summary>
        [Parameter] public Action? OnAfterImport { get; set; }

        /// <summary>
        /// Injected by the framework before rendering, so they are available in every handler
        /// below.
        /// </summary>
        [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IDialogService Dialogs { get; set; } = default!;
        [Inject] private IFileHandlingService FileSvc { get; set; } = default!;
        [Inject] private IClipboardService Clipboard { get; set; } = default!;

        /// <summary>
        /// Drives the overlay's Visible parameter; only ApplyImportAsync sets it, and a finally
        /// block clears it.
        /// </summary>
        private bool _busy;
        private string _busyText = "";

        /// <summary>
        /// Renders the menu and the overlay as siblings, using fixed sequence numbers so that
        /// re-renders diff the same tree shape.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The menu opens below the activator and aligns to its right edge.
            builder.OpenComponent<MudMenu>(0);
            builder.AddComponentParameter(1, "AnchorOrigin", (Origin?)Origin.BottomRight);
            builder.AddComponentParameter(2, "TransformOrigin", Origin.TopRight);
            builder.AddComponentParameter(3, "Dense", true);
            // The activator fragment receives the MenuContext, whose ToggleAsync is bound to the
            // icon button so clicking opens and closes the menu.
            builder.AddAttribute(4, "ActivatorContent", (RenderFragment<MenuContext>)(menu => activator =>
            {
                activator.OpenComponent<HelpAnchor>(5);
                activator.AddComponentParameter(6, "Id", "tabeloverfoersel");
                activator.AddComponentParameter(7, "Title", (string)Loc["MENU_TABLE_TRANSFER"]);
                activator.AddAttribute(8, "ChildContent", (RenderFragment)(anchor =>
                {
                    anchor.OpenComponent<MudTooltip>(9);
                    anchor.AddComponentParameter(10, "Text", (string)Loc["MENU_TABLE_TRANSFER"]);
                    anchor.AddAttribute(11, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(12);
                        tooltip.AddComponentParameter(13, "Icon", IconTransfer);
                        tooltip.AddComponentParameter(14, "Color", Color.Inherit);
                        tooltip.AddComponentParameter(15, "Size", Size.Small);
                        tooltip.AddComponentParameter(16, "OnClick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(menu.ToggleAsync)));
                        tooltip.CloseComponent();
                    }));
                    anchor.CloseComponent();
                }));
                activator.CloseComponent();
            }));
            // Items come in three groups split by dividers: clipboard, export, import; each item
            // gets its own outer sequence because AddMenuItem opens a region.
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(items =>
            {
                AddMenuItem(items, 18, IconCopy, CopyAsync, Loc["BTN_COPY_TABLE"]);
                AddMenuItem(items, 19, IconPaste, PasteAsync, Loc["BTN_PASTE_TABLE"]);
                items.OpenComponent<MudDivider>(20);
                items.CloseComponent();
                AddMenuItem(items, 21, IconExportCsv, ExportCsvAsync, Loc["BTN_EXPORT_CSV"]);
                AddMenuItem(items, 22, IconExportXlsx, ExportXlsxAsync, Loc["BTN_EXPORT_XLSX"]);
                items.OpenComponent<MudDivider>(23);
                items.CloseComponent();
                AddMenuItem(items, 24, IconImportCsv, ImportCsvAsync, Loc["BTN_IMPORT_CSV"]);
                AddMenuItem(items, 25, IconImportXlsx, ImportXlsxAsync, Loc["BTN_IMPORT_XLSX"]);
            }));
            builder.CloseComponent();

            // The overlay sits outside the menu, is not absolutely positioned and uses a very high
            // z-index, so it covers the page independently of the menu's state.
            builder.OpenComponent<MudOverlay>(26);
            builder.AddComponentParameter(27, "Visible", _busy);
            builder.AddComponentParameter(28, "DarkBackground", true);
            builder.AddComponentParameter(29, "Absolute", false);
            builder.AddComponentParameter(30, "ZIndex", 9999);
            builder.AddAttribute(31, "ChildContent", (RenderFragment)(overlay =>
            {
                overlay.OpenElement(32, "div");
                overlay.AddAttribute(33, "class", "d-flex flex-column align-center");
                overlay.OpenComponent<MudProgressCircular>(34);
                overlay.AddComponentParameter(35, "Color", Color.Primary);
                overlay.AddComponentParameter(36, "Indeterminate", true);
                overlay.AddComponentParameter(37, "Size", Size.Large);
                overlay.CloseComponent();
                overlay.OpenComponent<MudText>(38);
                overlay.AddComponentParameter(39, "Class", "mt-3");
                overlay.AddComponentParameter(40, "Typo", Typo.body1);
                overlay.AddComponentParameter(41, "Style", "color: white");
                // Reads _busyText at render time, so it shows the row-count message set just
                // before StateHasChanged in ApplyImportAsync.
                overlay.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, _busyText)));
                overlay.CloseComponent();
                overlay.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wrapping the item in a region lets every call reuse inner sequence numbers 0 to 4
        /// without colliding; only the outer sequence has to differ per item.
        /// </summary>
        private void AddMenuItem(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudMenuItem>(0);
            builder.AddComponentParameter(1, "Icon", icon);
            builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private async Task CopyAsync()
        {
            // Copies every row in Rows as tab-separated text formatted with the current culture,
            // then confirms with a success message.
            await Clipboard.SetTextAsync(GridSerializer.ToDelimited(Rows, Columns, Tsv, BeCulture.Culture));
            Snackbar.Add(Loc["MSG_COPIED_TABLE"], Severity.Success);
        }

        private async Task ExportCsvAsync()
        {
            // The separator follows the culture, so with a ',' decimal separator cells are split
            // by ';' and a value like 1,5 stays in one cell.
            string csv = GridSerializer.ToDelimited(Rows, Columns, Csv, BeCulture.Culture);

            // Prepends the UTF-8 byte order mark so programs that look for it read the file as
            // UTF-8 rather than a legacy code page.
            byte[] bytes = [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(csv)];
            await FileSvc.SaveBytesAsAsync(bytes, FileBaseName + ".csv", "text/csv");
        }

        private async Task ExportXlsxAsync()
        {
            // The base name goes to the serializer as well as forming the download file name.
            byte[] xlsx = GridSerializer.ToXlsx(Rows, Columns, BeCulture.Culture, FileBaseName);
            await FileSvc.SaveBytesAsAsync(xlsx, FileBaseName + ".xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        private async Task PasteAsync()
        {
            string? text = await Clipboard.GetTextAsync();
            // Empty or whitespace-only clipboard text ends here with a warning, before any parsing
            // or dialog.
            if (string.IsNullOrWhiteSpace(text))
            {
                Snackbar.Add(Loc["MSG_CLIPBOARD_EMPTY"], Severity.Warning);
                return;
            }
            await ApplyImportAsync(GridSerializer.ParseDelimited(text, Tsv));
        }

        private async Task ImportCsvAsync()
        {
            // A null result ends the import silently, without a message.
            FileBytes? file = await FileSvc.OpenBytesAsync([".csv", ".txt"]);
            if (file is null) return;

            // UTF8.GetString keeps a leading BOM as a character, so it is stripped first to keep
            // it out of the first cell; the delimiter is detected from the text because imported
            // files may use either separator.
            string text = Encoding.UTF8.GetString(StripBom(file.Data));
            await ApplyImportAsync(GridSerializer.ParseDelimited(text, GridSerializer.DetectDelimiter(text)));
        }

        private async Task ImportXlsxAsync()
        {
            FileBytes? file = await FileSvc.OpenBytesAsync([".xlsx"]);
            if (file is null) return;

            await ApplyImportAsync(GridSerializer.ParseXlsx(file.Data));
        }

        /// <summary>
        /// Asks for the import mode, then writes the parsed cells into the table through each
        /// column's string setter; read-only and unmapped columns are skipped and cells whose
        /// setter fails are counted.
        /// </summary>
        private async Task ApplyImportAsync(List<string[]> parsed)
        {
            (List<string[]> dataRows, TableColumn<T>?[] map) = GridSerializer.ResolveImport(parsed, Columns);
            // Nothing usable after column resolution gives a warning and leaves the table
            // untouched, without showing the dialog.
            if (dataRows.Count == 0)
            {
                Snackbar.Add(Loc["MSG_IMPORT_EMPTY"], Severity.Warning);
                return;
            }

            // The outer await opens the dialog; the inner Result completes when it closes. The
            // dialog is told how many rows will be imported.
            DialogResult? result = await (await Dialogs.ShowAsync<ImportModeDialog>(Loc["DLG_IMPORT_TITLE"],
                new DialogParameters<ImportModeDialog> { { d => d.RowCount, dataRows.Count } })).Result;
            // Cancelling or dismissing the dialog leaves the table unchanged.
            if (result is null || result.Canceled) return;

            // The dialog's data is expected to be an ImportMode; any other value makes this cast
            // throw before the busy state is set.
            ImportMode mode = (ImportMode)result.Data!;
            _busyText = string.Format(Loc["MSG_IMPORTING"], dataRows.Count);
            _busy = true;
            StateHasChanged();
            await Task.Delay(1); // let the busy overlay paint before the synchronous fill

            int applied = 0, failed = 0;
            try
            {
                OnBeforeImport?.Invoke();
                // Replace empties the table first; in any other mode the existing rows stay and
                // the new rows come from AddRows alone.
                if (mode == ImportMode.Replace) ClearRows();

                // AddRows can return fewer rows than requested; the loop stops at the shorter
                // count, so with 10 parsed rows and 8 returned, 8 are filled and 2 are dropped.
                IReadOnlyList<T> rows = AddRows(dataRows.Count);
                for (int r = 0; r < dataRows.Count && r < rows.Count; r++)
                {
                    string[] cells = dataRows[r];
                    T row = rows[r];
                    // Cells beyond the mapped columns are ignored, and a short row leaves its
                    // remaining columns as AddRows created them.
                    for (int c = 0; c < cells.Length && c < map.Length; c++)
                    {
                        TableColumn<T>? column = map[c];
                        if (column is null || column.IsReadOnly) continue;

                        try
                        {
                            column.Set(row, cells[c]);
                        }
                        catch
                        {
                            // Counts failing cells, not rows; the rest of the row is still
                            // written.
                            failed++;
                        }
                    }
                    // A row counts as applied even when some of its cells failed.
                    applied++;
                }
                // Runs only if nothing above threw; an exception from a hook, ClearRows or AddRows
                // skips this and the summary, and propagates after the finally block.
                OnAfterImport?.Invoke();
            }
            finally
            {
                // Cleared even when an exception is thrown; no StateHasChanged follows, so the
                // overlay hides on the re-render that follows the menu item's event callback.
                _busy = false;
            }

            // Reports rows applied and cells failed, for example 8 rows and 2 failures shown as a
            // warning; with zero failures it is a success.
            Snackbar.Add(string.Format(Loc["MSG_IMPORT_SUMMARY"], applied, failed),
                failed > 0 ? Severity.Warning : Severity.Success);
        }

        /// <summary>
        /// Removes only the exact three-byte UTF-8 BOM; shorter or unmarked input is returned as
        /// is, and the range yields a new array.
        /// </summary>
        private static byte[] StripBom(byte[] data) =>
            data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? data[3..] : data;
    }
}
