/*
 * Builds the ventilation page's render tree by hand with fixed sequence numbers. Undo and redo
 * buttons go into the page toolbar section, with their tooltips and enabled state read from
 * _undoStack on each render. When State.Model is null, an info alert with a link to the root
 * replaces the rest of the page. Otherwise a full-height column renders the model name, a header
 * row with the table-view switch, the transfer menu in table mode only, and an add button. Either
 * virtualized card chunks or a grid follows, and a summary of every zone comes last.
 * Settings.VentShowAsTable chooses which view renders, and all parts read the same State.Model.
 */
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Model.Table;
using BeLocalize;
using BuildHelp.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

namespace BeComponents.Pages;

/// <summary>
/// Ventilation page: the building's ventilation zones (Building.Ventilations), shown either as one card per
/// zone or as a table with import, followed by a summary of all zones.
/// </summary>
[Route("/ventilation")]
public partial class Ventilation : BePageBase {
    /// <summary>
    /// Cards rendered per <see cref="BeVirtualize{TItem}"/> chunk.
    /// </summary>
    private const int CardChunkSize = 12;

    /// <summary>
    /// Each sequence number is a literal tied to one place in the code so the renderer can match
    /// frames between renders. Numbers inside a loop stay the same on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(2, Loc["NAV_VENTILATION"]); }));
        __builder.CloseComponent();

        __builder.AddMarkupContent(3, "\n\n\n");

        __builder.OpenComponent<SectionContent>(4);
        __builder.AddComponentParameter(5, "SectionName", "page-toolbar");
        __builder.AddAttribute(6, "ChildContent", (RenderFragment)((__builder2) => { __builder2.OpenComponent<MudTooltip>(7);
            // A non-null top entry is shown with its field key and both values, for example
            // FieldKey "Qv", OldValue 10 and NewValue 12 give "Fortryd: Qv (10 → 12)". A null top
            // entry shows the fixed fallback text.
            __builder2.AddComponentParameter(8, "Text", _undoStack.UndoTop is { } undoTop ? $"Fortryd: {undoTop.FieldKey} ({undoTop.OldValue} → {undoTop.NewValue})" : "Intet at fortryde");
            __builder2.AddAttribute(9, "ChildContent", (RenderFragment)((__builder3) => { __builder3.OpenComponent<MudIconButton>(10);
                __builder3.AddComponentParameter(11, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>");
                __builder3.AddComponentParameter(12, "Color", Color.Inherit);
                __builder3.AddComponentParameter(13, "Size", Size.Small);
                // The disabled state is recomputed on every render, so the button turns off as
                // soon as the stack has nothing left to undo.
                __builder3.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
                // The callback is created with this component as receiver, so the page renders
                // again after Undo runs. That render refreshes both tooltips and both disabled
                // states.
                __builder3.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                __builder3.CloseComponent(); }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(16, "\n    ");
            __builder2.OpenComponent<MudTooltip>(17);
            // The redo tooltip shows only the value that would be applied again, not the one it
            // replaces.
            __builder2.AddComponentParameter(18, "Text", _undoStack.RedoTop is { } redoTop ? $"Gentag: {redoTop.FieldKey} ({redoTop.NewValue})" : "Intet at gentage");
            __builder2.AddAttribute(19, "ChildContent", (RenderFragment)((__builder3) => { __builder3.OpenComponent<MudIconButton>(20);
                __builder3.AddComponentParameter(21, "Icon", "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>");
                __builder3.AddComponentParameter(22, "Color", Color.Inherit);
                __builder3.AddComponentParameter(23, "Size", Size.Small);
                __builder3.AddComponentParameter(24, "Disabled", !_undoStack.CanRedo);
                __builder3.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
                __builder3.CloseComponent(); }
            ));
            __builder2.CloseComponent(); }
        ));
        __builder.CloseComponent();
        // Everything after this block dereferences State.Model, so the early return must stay
        // ahead of it. The title and toolbar above it still render without a model.
        if (State.Model == null) {
            __builder.OpenComponent<MudAlert>(26);
            __builder.AddComponentParameter(27, "Severity", Severity.Info);
            __builder.AddAttribute(28, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(29, Loc["MSG_NO_MODEL_PREFIX"]);
                __builder2.AddMarkupContent(30, "\n        ");
                __builder2.OpenComponent<MudLink>(31);
                __builder2.AddComponentParameter(32, "Href", "./");
                __builder2.AddAttribute(33, "ChildContent", (RenderFragment)((__builder3) => { __builder3.AddContent(34, Loc["MSG_NO_MODEL_LINK"]); }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(35, "\n        ");
                __builder2.AddContent(36, Loc["MSG_NO_MODEL_SUFFIX"]); }
            ));
            __builder.CloseComponent();
            return;
        }

        __builder.OpenElement(37, "div");
        __builder.AddAttribute(38, "class", "d-flex flex-column");
        // The height is the viewport minus the app bar and 32px. This gives the flex column a
        // fixed size, so the card or grid area below can scroll inside it instead of the whole
        // page growing.
        __builder.AddAttribute(39, "style", "height: calc(100vh - var(--mud-appbar-height) - 32px)");

        __builder.OpenComponent<MudText>(40);
        __builder.AddComponentParameter(41, "Typo", Typo.h5);
        __builder.AddComponentParameter(42, "Class", "mb-4");
        __builder.AddAttribute(43, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(44, State.Model.Name); }
        ));
        __builder.CloseComponent();

        // One snapshot per render, so the transfer menu, the empty check, the cards and the grid
        // all work on the same set of zones.
        List<VentilationWrapper> zones = [.. State.Model.Ventilations];

        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "d-flex align-center mb-4");

        __builder.OpenComponent<MudText>(47);
        __builder.AddComponentParameter(48, "Typo", Typo.h6);
        __builder.AddAttribute(49, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(50, Loc["NAV_VENTILATION"]); }
        ));
        __builder.CloseComponent();

        __builder.AddMarkupContent(51, "\n    ");

        __builder.OpenComponent<MudSpacer>(52);
        __builder.CloseComponent();

        __builder.AddMarkupContent(53, "\n    ");

        __builder.OpenComponent<HelpAnchor>(54);
        __builder.AddComponentParameter(55, "Id", "tabelvisning");
        __builder.AddComponentParameter(56, "Title", (string)(Loc["TOGGLE_TABLE_VIEW"]));
        __builder.AddAttribute(57, "ChildContent", (RenderFragment)((__builder2) => { __builder2.OpenComponent<MudSwitch<bool>>(58);
            // The value is passed one way. The switch moves only when OnToggleTableView changes
            // the setting and the page renders again.
            __builder2.AddComponentParameter(59, "Value", Settings.VentShowAsTable);
            __builder2.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnToggleTableView));
            __builder2.AddComponentParameter(61, "Color", Color.Primary);
            __builder2.AddComponentParameter(62, "Label", (string)(Loc["TOGGLE_TABLE_VIEW"]));
            __builder2.AddComponentParameter(63, "Class", "mr-2");
            __builder2.CloseComponent(); }
        ));
        __builder.CloseComponent();

        if (Settings.VentShowAsTable) {
            __builder.OpenComponent<TableTransferMenu<VentilationWrapper>>(64);
            __builder.AddComponentParameter(65, "Columns", (IReadOnlyList<TableColumn<VentilationWrapper>>)(TransferColumns));
            __builder.AddComponentParameter(66, "Rows", (IEnumerable<VentilationWrapper>)(zones));
            __builder.AddComponentParameter(67, "FileBaseName", State.Model.Name + "_ventilation");
            // The menu asks for n new rows and gets the zones returned by AddVentilations, which
            // it then fills.
            __builder.AddComponentParameter(68, "AddRows", (Func<int, IReadOnlyList<VentilationWrapper>>)((n) => State.Model.AddVentilations(n, false, true)));
            // The predicate matches every zone, so clearing removes them all.
            __builder.AddComponentParameter(69, "ClearRows", (Action)(() => State.Model.ClearVentilations(_ => true)));
            // RecordStructural is called before the import changes any rows, and RebuildModel
            // after, so whatever RecordStructural captures reflects the state before the import.
            __builder.AddComponentParameter(70, "OnBeforeImport", (Action)(() => RecordStructural("DLG_IMPORT_TITLE")));
            __builder.AddComponentParameter(71, "OnAfterImport", (Action)(() => RebuildModel()));
            __builder.CloseComponent();
        }

        __builder.OpenComponent<MudButton>(72);
        __builder.AddComponentParameter(73, "Color", Color.Primary);
        __builder.AddComponentParameter(74, "StartIcon", "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>");
        __builder.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddVentilated));
        __builder.AddAttribute(76, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(77, Loc["BTN_ADD_VENT_ZONE"]); }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();

        // The warning shows in both views, above an empty card area or an empty grid.
        if (!zones.Any()) {
            __builder.OpenComponent<MudAlert>(78);
            __builder.AddComponentParameter(79, "Severity", Severity.Warning);
            __builder.AddAttribute(80, "ChildContent", (RenderFragment)((__builder2) => { __builder2.AddContent(81, Loc["MSG_NO_BUILDING_ELEMENT"]); }
            ));
            __builder.CloseComponent();
        }
        if (!Settings.VentShowAsTable) {
            __builder.OpenElement(82, "div");
            // flex: 1 with min-height: 0 lets this region shrink to the space left in the column.
            // Without min-height: 0 it would grow to fit every card, and overflow-y would never
            // scroll.
            __builder.AddAttribute(83, "style", "flex: 1; min-height: 0; overflow-y: auto");
            __builder.OpenComponent<BeVirtualize<List<VentilationWrapper>>>(84);
            // The virtualizer's items are lists of zones, not single zones. ItemSize 320 is
            // therefore the height estimate for one whole chunk.
            __builder.AddComponentParameter(85, "Items", ChunkZones(zones));
            __builder.AddComponentParameter(87, "ItemSize", 320f);
            __builder.AddComponentParameter(88, "ChildContent", (RenderFragment<List<VentilationWrapper>>)((chunk) => (__builder2) => {
                __builder2.OpenElement(89, "div");
                // auto-fit with a 360px minimum decides how many cards share a row. At 1200px
                // wide, three columns fit (1080px plus 32px of gaps) but four do not (1440px), so
                // a 12-card chunk lays out as four rows.
                __builder2.AddAttribute(90, "style", "display: grid; grid-template-columns: repeat(auto-fit, minmax(360px, 1fr)); gap: 16px; margin-bottom: 16px;");
                foreach (var zone in chunk) {
                    // Every card in the chunk uses sequence 91, because each pass of the loop is
                    // the same place in the code.
                    __builder2.AddContent(91, ZoneCard(zone));
                }
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        } else {
            __builder.OpenElement(92, "div");
            __builder.AddAttribute(93, "style", "flex: 1; min-height: 0");
            // The grid gets the same snapshot list that the transfer menu and the empty check
            // used.
            __builder.AddContent(94, VentGrid(zones));
            __builder.CloseElement();
        }

        // The summary gets its own new list built from State.Model.Ventilations. It renders after
        // either view, still inside the full-height column.
        __builder.AddContent(95, VentSummary([.. State.Model.Ventilations]));
        __builder.CloseElement();
    }
}
