/*
 * Renders a Blazor page, built by hand with RenderTreeBuilder, that edits the PV panel list of the
 * currently loaded model. BuildRenderTree emits the title and the undo/redo toolbar, then either a
 * no-model alert or a heading, an add button and one expansion panel per PvPanelWrapper.
 * BuildPanel fills each expansion panel with two cards through AddSectionCard, whose fields come
 * from AddNumericItem and AddOrientationItem. Every field edit first passes the old and new values
 * to RecordField, then writes the wrapper and re-renders. Adding and deleting go through
 * RecordStructural and RebuildModel, and the toolbar reads the shared _undoStack on each render.
 */
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using System;
using System.Globalization;
using System.Linq;

namespace BeComponents.Pages
{
    /// <summary>PV panel editor page. Edits the model's PV panels, each in its
    /// own expansion panel with add/delete. Reports 'has_pv_cell' to the heating
    /// systems toggle.</summary>
    [Route("/solceller")]
    public class PvPanel : BePageBase
    {
        /// <summary>
        /// The same "PvPanel" literal is repeated in the ownership record and in every FieldHelp
        /// PageId below, so a rename has to touch all of them.
        /// </summary>
        protected override string PageId => "PvPanel";

        /// <summary>
        /// Static and shared by all instances. It ties this page to the "PV_CELL" records and
        /// reports "has_pv_cell" to the heating systems toggle.
        /// </summary>
        private static readonly IPageOwnership _ownershipStatic =
            new SimplePageOwnership(
                pageId: "PvPanel",
                elementTypes: new[] { "PV_CELL" },
                parentRefs: new[] { ("HEATING_SYSTEMS", "has_pv_cell") },
                getReferencedUids: null);

        /// <summary>
        /// Returns the one static instance, so every instance of this page reports identical
        /// ownership.
        /// </summary>
        protected override IPageOwnership Ownership => _ownershipStatic;

        /// <summary>
        /// These are markup fragments handed to MudBlazor's Icon and StartIcon parameters as inline
        /// icon content. They are never parsed here.
        /// </summary>
        private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
        private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
        private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
        private const string SolarIcon = "<g transform=\"scale(0.09375)\"><path d=\"M32,104a8,8,0,0,1,8-8H56a8,8,0,0,1,0,16H40A8,8,0,0,1,32,104ZM71.43,58.75A8,8,0,0,0,82.75,47.43L71.43,36.12A8,8,0,0,0,60.12,47.43ZM128,40a8,8,0,0,0,8-8V16a8,8,0,0,0-16,0V32A8,8,0,0,0,128,40Zm50.91,21.09a8,8,0,0,0,5.66-2.34l11.31-11.32a8,8,0,0,0-11.31-11.31L173.25,47.43a8,8,0,0,0,5.66,13.66ZM192,104a8,8,0,0,0,8,8h16a8,8,0,0,0,0-16H200A8,8,0,0,0,192,104ZM88,112a8,8,0,0,0,8-8,32,32,0,0,1,64,0,8,8,0,0,0,16,0,48,48,0,0,0-96,0A8,8,0,0,0,88,112ZM238.91,220a8,8,0,0,1-6.91,4H24a8,8,0,0,1-7-11.94l40.69-72a8,8,0,0,1,7-4.06H191.3a8,8,0,0,1,7,4.06l40.69,72A8,8,0,0,1,238.91,220Zm-52.27-68H162.27l3.48,16h29.93Zm-37.26,16-3.48-16H110.1l-3.480,16Zm-46.24,16-5.21,24h60.14l-5.21-24ZM60.32,168H90.25l3.48-16H69.36ZM37.71,208H81.55l5.22-24H51.28Zm180.58,0-13.57-24H169.23l5.22,24Z\"/></g>";
        private const string TrashIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        // Aggregate validation + correction.
        [Inject] private BuildingValidationService Validation { get; set; } = null!;
        [Inject] private IStringLocalizer<SharedResources> Loc { get; set; } = null!;

        /// <summary>
        /// MudBlazor treats a null result from a Validation function as valid and a string as the
        /// error message. Valid orientations therefore yield null, and invalid ones yield the
        /// localized VAL_WIN_ORIENT text.
        /// </summary>
        private System.Func<string, string?> OrientValidator =>
            v => FenbeVan.Model.TranspConstructWrapper.IsValidOrientation(v)
                ? null
                : Loc["VAL_WIN_ORIENT"];

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diff can match frames between
        /// renders. Each nested RenderFragment lambda gets its own builder, so numbering simply
        /// continues within this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser document title to the localized NAV_PV text.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, (string)Loc["NAV_PV"])));
            builder.CloseComponent();

            // SectionContent sends the toolbar fragment to whatever SectionOutlet is named
            // "page-toolbar". It is emitted before the null-model check, so the toolbar shows even
            // when no model is loaded.
            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionName", "page-toolbar");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildToolbar);
            builder.CloseComponent();

            var model = State.Model;
            // With no model, only the alert is rendered and the method returns early. The add
            // button and panels never appear, which is what lets AddPanel and DeletePanel use
            // State.Model! safely.
            if (model == null)
            {
                builder.OpenComponent<MudAlert>(6);
                builder.AddComponentParameter(7, "Severity", Severity.Info);
                builder.AddAttribute(8, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(9, (string)Loc["MSG_NO_MODEL_PREFIX"]);
                    alert.AddMarkupContent(10, " ");
                    alert.OpenComponent<MudLink>(11);
                    // The link points to "./", relative to the app base, between the localized
                    // prefix and suffix texts.
                    alert.AddComponentParameter(12, "Href", "./");
                    alert.AddAttribute(13, "ChildContent", (RenderFragment)(link => link.AddContent(14, (string)Loc["MSG_NO_MODEL_LINK"])));
                    alert.CloseComponent();
                    alert.AddMarkupContent(15, " ");
                    alert.AddContent(16, (string)Loc["MSG_NO_MODEL_SUFFIX"]);
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudText>(17);
            builder.AddComponentParameter(18, "Typo", Typo.h5);
            builder.AddComponentParameter(19, "Class", "mb-4");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, model.Name)));
            builder.CloseComponent();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "d-flex align-center mb-4");
            builder.OpenComponent<MudText>(24);
            builder.AddComponentParameter(25, "Typo", Typo.h6);
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, (string)Loc["NAV_PV"])));
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(28);
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(29);
            builder.AddComponentParameter(30, "Color", Color.Primary);
            builder.AddComponentParameter(31, "StartIcon", AddIcon);
            // AddPanel is only reachable from here, after the null-model return.
            builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddPanel));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddContent(34, (string)Loc["BTN_ADD_PV_PANEL"])));
            builder.CloseComponent();
            builder.CloseElement();

            // An empty list shows a warning, but the empty MudExpansionPanels below is still
            // rendered.
            if (!model.PvPanels.Any())
            {
                builder.OpenComponent<MudAlert>(35);
                builder.AddComponentParameter(36, "Severity", Severity.Warning);
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(alert => alert.AddContent(38, (string)Loc["MSG_NO_BUILDING_ELEMENT"])));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudExpansionPanels>(39);
            // Settings.MultiExpand is passed straight through and decides whether several panels
            // may be open at once.
            builder.AddComponentParameter(40, "MultiExpansion", Settings.MultiExpand);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(panels =>
            {
                // One expansion panel is built per wrapper, in the order model.PvPanels enumerates
                // them.
                foreach (var pv in model.PvPanels)
                    BuildPanel(panels, pv);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Both tooltips are recomputed from _undoStack on every render. Their texts are hard-coded
        /// literals rather than Loc lookups.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            var undo = _undoStack.UndoTop;
            builder.OpenComponent<MudTooltip>(0);
            builder.AddComponentParameter(1, "Text",
                undo != null ? $"Fortryd: {undo.FieldKey} ({undo.OldValue} ? {undo.NewValue})" : "Intet at fortryde");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenComponent<MudIconButton>(3);
                tip.AddComponentParameter(4, "Icon", UndoIcon);
                tip.AddComponentParameter(5, "Color", Color.Inherit);
                tip.AddComponentParameter(6, "Size", Size.Small);
                // The buttons are disabled from CanUndo and CanRedo, not from whether UndoTop or
                // RedoTop is null.
                tip.AddComponentParameter(7, "Disabled", !_undoStack.CanUndo);
                tip.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                tip.CloseComponent();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(9, " ");

            var redo = _undoStack.RedoTop;
            builder.OpenComponent<MudTooltip>(10);
            builder.AddComponentParameter(11, "Text",
                redo != null ? $"Gentag: {redo.FieldKey} ({redo.NewValue})" : "Intet at gentage");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(tip =>
            {
                tip.OpenComponent<MudIconButton>(13);
                tip.AddComponentParameter(14, "Icon", RedoIcon);
                tip.AddComponentParameter(15, "Color", Color.Inherit);
                tip.AddComponentParameter(16, "Size", Size.Small);
                tip.AddComponentParameter(17, "Disabled", !_undoStack.CanRedo);
                tip.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
                tip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds one MudExpansionPanel for a wrapper. Its title holds an icon, an editable name
        /// and a delete button, and its body holds the panel and shadow cards.
        /// </summary>
        private void BuildPanel(RenderTreeBuilder builder, PvPanelWrapper pv)
        {
            builder.OpenComponent<MudExpansionPanel>(0);
            builder.AddComponentParameter(1, "Expanded", pv.IsExpanded);
            // The expanded flag is stored on the wrapper rather than in the component, so it
            // survives re-renders. RevealForHelp writes the same flag.
            builder.AddComponentParameter(2, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, value => pv.IsExpanded = value));
            builder.AddAttribute(3, "TitleContent", (RenderFragment)(title =>
            {
                title.OpenElement(4, "div");
                title.AddAttribute(5, "class", "d-flex align-center flex-grow-1");
                title.OpenComponent<MudIcon>(6);
                title.AddComponentParameter(7, "Icon", SolarIcon);
                title.AddComponentParameter(8, "Class", "mr-3");
                title.CloseComponent();
                title.OpenComponent<FieldHelp>(9);
                title.AddComponentParameter(10, "PageId", "PvPanel");
                title.AddComponentParameter(11, "FieldId", "FIELD_NAME");
                title.AddAttribute(12, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<EditableLabel>(13);
                    help.AddComponentParameter(14, "Label", (string)Loc["FIELD_NAME"]);
                    help.AddComponentParameter(15, "Value", pv.Name);
                    help.AddComponentParameter(16, "Placeholder", (string)Loc["NAV_PV"]);
                    help.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        // RecordField is called before the assignment, so pv.Name still holds the
                        // old name when it is recorded. Afterwards the edit is flushed and the
                        // page re-rendered. The name serves as both the display values and the raw
                        // values for the "id" key.
                        RecordField(Loc["FIELD_NAME"], pv.Name, v, pv.Uid, "PV_CELL", "id", pv.Name, v);
                        pv.Name = v;
                        FlushEdit();
                        Changed();
                    }));
                    help.CloseComponent();
                }));
                title.CloseComponent();
                title.OpenComponent<MudSpacer>(18);
                title.CloseComponent();
                title.OpenComponent<MudIconButton>(19);
                title.AddComponentParameter(20, "Icon", TrashIcon);
                title.AddComponentParameter(21, "Color", Color.Error);
                title.AddComponentParameter(22, "Size", Size.Small);
                // The lambda captures this panel's wrapper, so each trash button deletes its own
                // panel.
                title.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeletePanel(pv)));
                title.AddComponentParameter(24, "Class", "mr-4");
                title.CloseComponent();
                title.CloseElement();
            }));
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudGrid>(26);
                content.AddComponentParameter(27, "Spacing", 3);
                content.AddAttribute(28, "ChildContent", (RenderFragment)(grid =>
                {
                    // The first card holds area, peak power and efficiency. Each has its own
                    // display format (F1, F3, F2) and its own BuildingLimits entry for validation
                    // and correction.
                    AddSectionCard(grid, "SECTION_PV_PANEL", fields =>
                    {
                        AddNumericItem(fields, pv, "FIELD_PV_AREA", "area", "F1",
                            () => pv.Area, v => pv.Area = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvArea),
                            v => Validation.GetErrorText(v, BuildingLimits.PvArea),
                            v => Validation.Correct(v, BuildingLimits.PvArea));
                        AddNumericItem(fields, pv, "FIELD_PV_PEAK", "peak_power", "F3",
                            () => pv.PeakPower, v => pv.PeakPower = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvPeakPower),
                            v => Validation.GetErrorText(v, BuildingLimits.PvPeakPower),
                            v => Validation.Correct(v, BuildingLimits.PvPeakPower));
                        AddNumericItem(fields, pv, "FIELD_PV_EFF", "efficiency", "F2",
                            () => pv.SystemEfficiency, v => pv.SystemEfficiency = v,
                            v => Validation.IsInvalid(v, BuildingLimits.SystemEfficiency),
                            v => Validation.GetErrorText(v, BuildingLimits.SystemEfficiency),
                            v => Validation.Correct(v, BuildingLimits.SystemEfficiency));
                    });
                    // The second card holds orientation first, then slope, horizon and the two
                    // side fins, all formatted with F0.
                    AddSectionCard(grid, "SECTION_PV_SHADOWS", fields =>
                    {
                        AddOrientationItem(fields, pv);
                        AddNumericItem(fields, pv, "FIELD_PV_SLOPE", "slope", "F0",
                            () => pv.Slope, v => pv.Slope = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvSlope),
                            v => Validation.GetErrorText(v, BuildingLimits.PvSlope),
                            v => Validation.Correct(v, BuildingLimits.PvSlope));
                        AddNumericItem(fields, pv, "FIELD_PV_HORIZON", "horizon", "F0",
                            () => pv.Horizon, v => pv.Horizon = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvHorizon),
                            v => Validation.GetErrorText(v, BuildingLimits.PvHorizon),
                            v => Validation.Correct(v, BuildingLimits.PvHorizon));
                        AddNumericItem(fields, pv, "FIELD_PV_SIDEFIN_LEFT", "sidefin_left", "F0",
                            () => pv.SidefinLeft, v => pv.SidefinLeft = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvSidefinLeft),
                            v => Validation.GetErrorText(v, BuildingLimits.PvSidefinLeft),
                            v => Validation.Correct(v, BuildingLimits.PvSidefinLeft));
                        AddNumericItem(fields, pv, "FIELD_PV_SIDEFIN_RIGHT", "sidefin_right", "F0",
                            () => pv.SidefinRight, v => pv.SidefinRight = v,
                            v => Validation.IsInvalid(v, BuildingLimits.PvSidefinRight),
                            v => Validation.GetErrorText(v, BuildingLimits.PvSidefinRight),
                            v => Validation.Correct(v, BuildingLimits.PvSidefinRight));
                    });
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a fields fragment in a MudItem card with a localized subtitle. With xs 12 and md 6
        /// on MudBlazor's 12-column grid, the two cards stack on small screens and sit side by side
        /// from md upward.
        /// </summary>
        private void AddSectionCard(RenderTreeBuilder builder, string titleKey, RenderFragment fields)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 6);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(4);
                item.AddComponentParameter(5, "Outlined", true);
                item.AddComponentParameter(6, "Class", "pa-4 h-100");
                item.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<MudText>(8);
                    card.AddComponentParameter(9, "Typo", Typo.subtitle2);
                    card.AddComponentParameter(10, "Class", "mb-2");
                    card.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, (string)Loc[titleKey])));
                    card.CloseComponent();
                    card.OpenComponent<MudGrid>(13);
                    card.AddComponentParameter(14, "Spacing", 1);
                    // The caller's fragment becomes the inner grid's content directly, so the
                    // fields it adds must be MudItem entries.
                    card.AddAttribute(15, "ChildContent", fields);
                    card.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds one numeric field to a wrapper property through get and set delegates. The same
        /// delegates drive display, error state, change recording and blur correction. The key is
        /// the raw field name recorded with each edit.
        /// </summary>
        private void AddNumericItem(RenderTreeBuilder builder, PvPanelWrapper pv, string fieldId, string key, string format,
            Func<double> get, Action<double> set, Func<double, bool> isInvalid,
            Func<double, string> errorText, Func<double, double> correct)
        {
            builder.OpenComponent<MudItem>(0);
            // With xs 6, two fields fit on each row of a card's inner grid.
            builder.AddComponentParameter(1, "xs", 6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(3);
                item.AddComponentParameter(4, "PageId", "PvPanel");
                item.AddComponentParameter(5, "FieldId", fieldId);
                item.AddAttribute(6, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<BeNumericField<double>>(7);
                    help.AddComponentParameter(8, "Variant", Variant.Outlined);
                    help.AddComponentParameter(9, "ShrinkLabel", true);
                    help.AddComponentParameter(10, "Margin", Margin.Dense);
                    help.AddComponentParameter(11, "HideSpinButtons", true);
                    help.AddComponentParameter(12, "Label", (string)Loc[fieldId]);
                    // The value is read through get() on every render, so the field always shows
                    // the wrapper's current value.
                    help.AddComponentParameter(13, "Value", get());
                    help.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
                    {
                        // get() is evaluated before set(v), so it still returns the old value. The
                        // formatted pair is for display, and the invariant pair keeps full
                        // precision with a dot separator. Example: Area 10 changed to 12.34 with
                        // F1 records "10.0" → "12.3" and "10" → "12.34". Under a culture with
                        // comma decimals, the formatted pair would read "10,0" and "12,3".
                        RecordField(Loc[fieldId], get().ToString(format), v.ToString(format), pv.Uid, "PV_CELL", key,
                            get().ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                        set(v);
                        // A plain change sets the value and re-renders without FlushEdit. Flushing
                        // happens in OnBlur after correction.
                        Changed();
                    }));
                    help.AddComponentParameter(15, "Format", format);
                    // Error and ErrorText are evaluated from the current value on each render.
                    // Once the blur handler has stored a corrected value, the next render
                    // re-evaluates both from it.
                    help.AddComponentParameter(16, "Error", isInvalid(get()));
                    help.AddComponentParameter(17, "ErrorText", errorText(get()));
                    help.AddComponentParameter(18, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, _ =>
                    {
                        // On blur, the stored value is passed through correct and written back.
                        // The record is made unconditionally, even when correct returns the same
                        // value.
                        var corrected = correct(get());
                        RecordField(Loc[fieldId], get().ToString(format), corrected.ToString(format), pv.Uid, "PV_CELL", key,
                            get().ToString(CultureInfo.InvariantCulture), corrected.ToString(CultureInfo.InvariantCulture));
                        set(corrected);
                        FlushEdit();
                        Changed();
                    }));
                    help.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Orientation is kept in model form on the wrapper and shown in display form.
        /// DisplayOrientation converts for the text field, and ToModelOrientation converts typed
        /// input back.
        /// </summary>
        private void AddOrientationItem(RenderTreeBuilder builder, PvPanelWrapper pv)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<FieldHelp>(3);
                item.AddComponentParameter(4, "PageId", "PvPanel");
                item.AddComponentParameter(5, "FieldId", "FIELD_PV_ORIENT");
                item.AddAttribute(6, "ChildContent", (RenderFragment)(help =>
                {
                    help.OpenComponent<MudTextField<string>>(7);
                    help.AddComponentParameter(8, "Variant", Variant.Outlined);
                    help.AddComponentParameter(9, "ShrinkLabel", true);
                    help.AddComponentParameter(10, "Margin", Margin.Dense);
                    help.AddComponentParameter(11, "Label", (string)Loc["FIELD_PV_ORIENT"]);
                    help.AddComponentParameter(12, "Value", TranspConstructWrapper.DisplayOrientation(pv.Orient));
                    help.AddComponentParameter(13, "Validation", OrientValidator);
                    help.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                    {
                        // The raw typed text is converted before recording, so both recorded pairs
                        // use the model form of the orientation.
                        var orientation = TranspConstructWrapper.ToModelOrientation(v);
                        // pv.Orient is read before assignment, which preserves the old value for
                        // the record.
                        RecordField(Loc["FIELD_PV_ORIENT"], pv.Orient, orientation, pv.Uid, "PV_CELL", "orient", pv.Orient, orientation);
                        pv.Orient = orientation;
                        FlushEdit();
                        Changed();
                    }));
                    help.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Every edit handler ends here to request a re-render of this page.
        /// </summary>
        private void Changed() => StateHasChanged();

        private void AddPanel()
        {
            // The structural change is recorded before the model is mutated. RebuildModel then
            // runs after the list has changed.
            RecordStructural("BTN_ADD_PV_PANEL");
            State.Model!.AddPvPanel();
            RebuildModel();
        }

        private void DeletePanel(PvPanelWrapper pv)
        {
            RecordStructural("BTN_DELETE_PV_PANEL");
            // The wrapper instance captured by the trash button is passed as is to RemovePvPanel.
            State.Model!.RemovePvPanel(pv);
            RebuildModel();
        }

        /// <summary>
        /// Only the first panel is considered. The method returns false when there are no panels or
        /// the first one is already open. Otherwise it opens that panel and returns true.
        /// </summary>
        protected override bool RevealForHelp(string anchorId)
        {
            var pv = State.Model?.PvPanels.FirstOrDefault();
            if (pv == null || pv.IsExpanded) return false;
            pv.IsExpanded = true;
            return true;
        }
    }
}
