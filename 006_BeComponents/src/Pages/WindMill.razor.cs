/*
 * Shows the wind mills of the currently loaded model as expandable panels and lets the user add,
 * delete and rename them and edit six numeric properties each, with undo and redo buttons in a
 * shared toolbar. BuildRenderTree reads State.Model.WindMills and hands each wrapper to
 * RenderWindMillTitle and RenderWindMillContent, which call RenderNumericField for each property.
 * Every edit first calls RecordField with the old and new values, then writes the wrapper, then
 * calls Changed to re-render. Numeric edits are flushed on blur, renames at once. Adding and
 * deleting go through RecordStructural and RebuildModel instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using BeComponents.Components;
using BeComponents.Services;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using BeLocalize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Pages
{
    /// <summary>
    /// The page answers this one route; all other state comes from the inherited State, Settings
    /// and _undoStack members.
    /// </summary>
    [Route("/vindmoeller")]
    public class WindMill: Components.BePageBase
    {
        /// <summary>
        /// Declared nullable, but L dereferences it with no check, so every label lookup needs it
        /// injected.
        /// </summary>
        [Inject]
        private IStringLocalizer<SharedResources>? Loc { get; set; }

        /// <summary>
        /// Supplies the per-field invalid flag, error text and corrected value, each checked
        /// against a BuildingLimits entry.
        /// </summary>
        [Inject]
        private BuildingValidationService Validation { get; set; } = default!;

        /// <summary>
        /// Static page ownership.
        /// </summary>
        private static readonly IPageOwnership _ownershipStatic = new SimplePageOwnership(
            "WindMill",
            new[] { "WIND_MILL" },
            new (string Grp, string ItemId)[] { ("HEATING_SYSTEMS", "has_wind_mill") },
            null
        );

        /// <summary>
        /// SVG markup strings passed as the Icon parameter of MudBlazor buttons and icons; they are
        /// used as given and not built at runtime.
        /// </summary>
        private const string UndoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a96,96,0,0,1-94.71,96H128A95.38,95.38,0,0,1,62.1,197.8a8,8,0,0,1,11-11.63A80,80,0,1,0,71.43,71.39a3.07,3.07,0,0,1-.26.25L44.59,96H72a8,8,0,0,1,0,16H24a8,8,0,0,1-8-8V56a8,8,0,0,1,16,0V85.8L60.25,60A96,96,0,0,1,224,128Z\"/></g>";
        private const string RedoIcon = "<g transform=\"scale(0.09375)\"><path d=\"M240,56v48a8,8,0,0,1-8,8H184a8,8,0,0,1,0-16H211.4L184.81,71.64l-.25-.24a80,80,0,1,0-1.67,114.78,8,8,0,0,1,11,11.63A95.44,95.44,0,0,1,128,224h-1.32A96,96,0,1,1,195.75,60L224,85.8V56a8,8,0,1,1,16,0Z\"/></g>";
        private const string AddIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,128a8,8,0,0,1-8,8H136v80a8,8,0,0,1-16,0V136H40a8,8,0,0,1,0-16h80V40a8,8,0,0,1,16,0v80h80A8,8,0,0,1,224,128Z\"/></g>";
        private const string WindMillIcon = "<g transform=\"scale(0.09375)\"><path d=\"M224,224H182.94l-6.3-44.12,3.24,1.91a16,16,0,0,0,21.91-5.67l12-20.34a16,16,0,0,0-5.67-21.910l-35-20.61,40.69-69.13a16,16,0,0,0-5.67-21.91l-20.34-12a16,16,0,0,0-21.91,5.67l-20.61,35L76.12,10.22a16,16,0,0,0-21.91,5.67l-12,20.33a16,16,0,0,0,5.67,21.92l35,20.61L42.21,147.88a16,16,0,0,0,5.67,21.91l20.34,12a15.57,15.57,0,0,0,10.58,2L73.06,224H32a8,8,0,0,0,0,16H224a8,8,0,0,0,0-16Zm-24-76.34L188,168l-69.13-40.69,12-20.35ZM179.66,24,200,36l-40.69,69.14L139,93.17ZM56,44.35,68,24,137.14,64.7l-12,20.35ZM76.34,168,56,156,96.69,86.86l20.36,12Zm12.88,56L98,162.8l12.77-21.7L159,169.5l7.79,54.5Z\"/></g>";
        private const string DeleteIcon = "<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>";

        /// <summary>
        /// Makes a help anchor visible by opening the first wind mill panel; anchorId is not used,
        /// so every anchor on this page opens the same panel. Returns true only when it changed
        /// something; false for no model, no wind mills or an already open panel.
        /// </summary>
        protected override bool RevealForHelp(string anchorId)
        {
            // The null-conditional makes a missing model give null here instead of throwing.
            var wm = State.Model?.WindMills.FirstOrDefault();
            if (wm == null || wm.IsExpanded) return false;
            wm.IsExpanded = true;
            return true;
        }

        // --- Overrides ---
        protected override string PageId => "WindMill";
        /// <summary>
        /// All instances return the same static object, built once with the page id, the WIND_MILL
        /// group and the HEATING_SYSTEMS/has_wind_mill item.
        /// </summary>
        protected override IPageOwnership Ownership => _ownershipStatic;

        // --- Rendering ---
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so the renderer can match frames between
            // renders; each call site must keep its own constant number.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, L("NAV_WIND"))));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n\n");

            // Sends the undo/redo toolbar to the section named page-toolbar. It comes before the
            // model check, so the toolbar renders even when no model is loaded.
            builder.OpenComponent<SectionContent>(4);
            builder.AddComponentParameter(5, "SectionName", "page-toolbar");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderToolbar);
            builder.CloseComponent();

            // With no model, only an info alert with a link back to the root page is shown and the
            // method returns, so the code after this point can use State.Model without null
            // checks.
            if (State.Model is null)
            {
                builder.OpenComponent<MudAlert>(26);
                builder.AddComponentParameter(27, "Severity", Severity.Info);
                builder.AddAttribute(28, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(29, L("MSG_NO_MODEL_PREFIX"));
                    alert.AddMarkupContent(30, "\n        ");
                    alert.OpenComponent<MudLink>(31);
                    alert.AddComponentParameter(32, "Href", "./");
                    alert.AddAttribute(33, "ChildContent", (RenderFragment)(link => link.AddContent(34, L("MSG_NO_MODEL_LINK"))));
                    alert.CloseComponent();
                    alert.AddMarkupContent(35, "\n        ");
                    alert.AddContent(36, L("MSG_NO_MODEL_SUFFIX"));
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudText>(37);
            builder.AddComponentParameter(38, "Typo", Typo.h5);
            builder.AddComponentParameter(39, "Class", "mb-4");
            // The lambda reads State.Model.Name when the fragment renders, not when it is built.
            builder.AddAttribute(40, "ChildContent", (RenderFragment)(b => b.AddContent(41, State.Model.Name)));
            builder.CloseComponent();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "d-flex align-center mb-4");
            builder.OpenComponent<MudText>(45);
            builder.AddComponentParameter(46, "Typo", Typo.h6);
            builder.AddAttribute(47, "ChildContent", (RenderFragment)(b => b.AddContent(48, L("NAV_WIND"))));
            builder.CloseComponent();
            builder.OpenComponent<MudSpacer>(50);
            builder.CloseComponent();
            builder.OpenComponent<MudButton>(52);
            builder.AddComponentParameter(53, "Color", Color.Primary);
            builder.AddComponentParameter(54, "StartIcon", AddIcon);
            // Adding works with no wind mills present; this button is the only way to create the
            // first one.
            builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddWindMill));
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(b => b.AddContent(57, L("BTN_ADD_WIND_MILL"))));
            builder.CloseComponent();
            builder.CloseElement();

            // The warning is shown in addition to, not in place of, the panel list, which then
            // renders empty.
            if (!State.Model.WindMills.Any())
            {
                builder.OpenComponent<MudAlert>(58);
                builder.AddComponentParameter(59, "Severity", Severity.Warning);
                builder.AddAttribute(60, "ChildContent", (RenderFragment)(b => b.AddContent(61, L("MSG_NO_BUILDING_ELEMENT"))));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudExpansionPanels>(62);
            // Settings.MultiExpand decides whether several panels may be open at once.
            builder.AddComponentParameter(63, "MultiExpansion", Settings.MultiExpand);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(panels =>
            {
                // Each pass gets a fresh wm variable, so the handlers and fragments below keep the
                // wrapper of their own panel.
                foreach (var wm in State.Model.WindMills)
                {
                    panels.OpenComponent<MudExpansionPanel>(65);
                    // The open state is stored on the wrapper and written back through
                    // ExpandedChanged, so it survives re-renders and lets RevealForHelp open a
                    // panel from code.
                    panels.AddComponentParameter(66, "Expanded", wm.IsExpanded);
                    panels.AddComponentParameter(67, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => wm.IsExpanded = value));
                    panels.AddAttribute(68, "TitleContent", (RenderFragment)(title => RenderWindMillTitle(title, wm)));
                    panels.AddAttribute(93, "ChildContent", (RenderFragment)(content => RenderWindMillContent(content, wm)));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void RenderToolbar(RenderTreeBuilder builder)
        {
            // UndoTop and RedoTop are read once per toolbar render to build the tooltip texts,
            // which show the field key with its old and new values, or a fixed text when the stack
            // is empty.
            var undo = _undoStack.UndoTop;
            builder.OpenComponent<MudTooltip>(7);
            builder.AddComponentParameter(8, "Text", undo is not null ? $"Fortryd: {undo.FieldKey} ({undo.OldValue} ? {undo.NewValue})" : "Intet at fortryde");
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(10);
                b.AddComponentParameter(11, "Icon", UndoIcon);
                b.AddComponentParameter(12, "Color", Color.Inherit);
                b.AddComponentParameter(13, "Size", Size.Small);
                // The buttons are disabled rather than hidden, so the toolbar layout stays the
                // same whether or not there is anything to undo.
                b.AddComponentParameter(14, "Disabled", !_undoStack.CanUndo);
                b.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Undo));
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\n    ");

            var redo = _undoStack.RedoTop;
            builder.OpenComponent<MudTooltip>(17);
            builder.AddComponentParameter(18, "Text", redo is not null ? $"Gentag: {redo.FieldKey} ({redo.NewValue})" : "Intet at gentage");
            builder.AddAttribute(19, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<MudIconButton>(20);
                b.AddComponentParameter(21, "Icon", RedoIcon);
                b.AddComponentParameter(22, "Color", Color.Inherit);
                b.AddComponentParameter(23, "Size", Size.Small);
                b.AddComponentParameter(24, "Disabled", !_undoStack.CanRedo);
                b.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Redo));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out one panel header: icon, editable name wrapped in field help, a spacer, then the
        /// delete button pushed to the right.
        /// </summary>
        private void RenderWindMillTitle(RenderTreeBuilder builder, WindMillWrapper wm)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "d-flex align-center flex-grow-1");
            builder.OpenComponent<MudIcon>(71);
            builder.AddComponentParameter(72, "Icon", WindMillIcon);
            builder.AddComponentParameter(73, "Class", "mr-3");
            builder.CloseComponent();

            builder.OpenComponent<FieldHelp>(75);
            builder.AddComponentParameter(76, "PageId", "WindMill");
            builder.AddComponentParameter(77, "FieldId", "FIELD_NAME");
            builder.AddAttribute(78, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<EditableLabel>(79);
                b.AddComponentParameter(80, "Label", L("FIELD_NAME"));
                b.AddComponentParameter(81, "Value", wm.Name);
                b.AddComponentParameter(82, "Placeholder", L("NAV_WIND"));
                // RecordField runs before the assignment so it still sees the old name; FlushEdit
                // follows at once because a rename is one finished edit with no blur step.
                b.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
                {
                    RecordField(L("FIELD_NAME"), wm.Name, v, wm.Uid, "WIND_MILL", "id", wm.Name, v);
                    wm.Name = v;
                    FlushEdit();
                    Changed();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudSpacer>(85);
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(87);
            builder.AddComponentParameter(88, "Icon", DeleteIcon);
            builder.AddComponentParameter(89, "Color", Color.Error);
            builder.AddComponentParameter(90, "Size", Size.Small);
            // The lambda captures this panel's wrapper, so the button deletes exactly that wind
            // mill.
            builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteWindMill(wm)));
            builder.AddComponentParameter(92, "Class", "mr-4");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders two cards of three fields each. The bottomMargin argument is false on the last
        /// field of each card so no spacing is left under it. Invalid flags and error texts are
        /// computed here at render time, while the corrected value is a delegate read later on
        /// blur.
        /// </summary>
        private void RenderWindMillContent(RenderTreeBuilder builder, WindMillWrapper wm)
        {
            builder.OpenComponent<MudGrid>(94);
            builder.AddComponentParameter(95, "Spacing", 3);
            builder.AddAttribute(96, "ChildContent", (RenderFragment)(grid =>
            {
                // 97 and 158 are region sequence numbers; inside each region the helper's own
                // numbering starts again, so both cards can use the same inner numbers.
                RenderCardItem(grid, 97, card =>
                {
                    // F2 formats the nominal power with two decimals for display, so 3.456 is
                    // recorded as 3.46 in the display text but 3.456 in the raw text.
                    RenderNumericField(card, 105, "FIELD_WM_NOM_EFF", "nom_eff", "F2", wm,
                        () => wm.NominalPower, v => wm.NominalPower = v,
                        Validation.IsInvalid(wm.NominalPower, BuildingLimits.WmNominalPower),
                        Validation.GetErrorText(wm.NominalPower, BuildingLimits.WmNominalPower),
                        () => Validation.Correct(wm.NominalPower, BuildingLimits.WmNominalPower),
                        true);
                    RenderNumericField(card, 123, "FIELD_WM_NOM_SPEED", "nom_wind_speed", "F1", wm,
                        () => wm.NominalWindSpeed, v => wm.NominalWindSpeed = v,
                        Validation.IsInvalid(wm.NominalWindSpeed, BuildingLimits.WmNomWindSpeed),
                        Validation.GetErrorText(wm.NominalWindSpeed, BuildingLimits.WmNomWindSpeed),
                        () => Validation.Correct(wm.NominalWindSpeed, BuildingLimits.WmNomWindSpeed),
                        true);
                    RenderNumericField(card, 141, "FIELD_WM_START_SPEED", "start_wind_speed", "F1", wm,
                        () => wm.StartWindSpeed, v => wm.StartWindSpeed = v,
                        Validation.IsInvalid(wm.StartWindSpeed, BuildingLimits.WmStartWindSpeed),
                        Validation.GetErrorText(wm.StartWindSpeed, BuildingLimits.WmStartWindSpeed),
                        () => Validation.Correct(wm.StartWindSpeed, BuildingLimits.WmStartWindSpeed),
                        false);
                });
                RenderCardItem(grid, 158, card =>
                {
                    RenderNumericField(card, 166, "FIELD_WM_HEIGHT", "height", "F1", wm,
                        () => wm.Height, v => wm.Height = v,
                        Validation.IsInvalid(wm.Height, BuildingLimits.WmHeight),
                        Validation.GetErrorText(wm.Height, BuildingLimits.WmHeight),
                        () => Validation.Correct(wm.Height, BuildingLimits.WmHeight),
                        true);
                    RenderNumericField(card, 184, "FIELD_WM_DO", "wm_do", "F1", wm,
                        () => wm.RotorDiameter, v => wm.RotorDiameter = v,
                        Validation.IsInvalid(wm.RotorDiameter, BuildingLimits.WmRotorDiameter),
                        Validation.GetErrorText(wm.RotorDiameter, BuildingLimits.WmRotorDiameter),
                        () => Validation.Correct(wm.RotorDiameter, BuildingLimits.WmRotorDiameter),
                        true);
                    // Roughness length uses F3, one more decimal than the other fields, since its
                    // values are small.
                    RenderNumericField(card, 202, "FIELD_WM_ZO", "wm_zo", "F3", wm,
                        () => wm.RoughnessLength, v => wm.RoughnessLength = v,
                        Validation.IsInvalid(wm.RoughnessLength, BuildingLimits.WmRoughnessLength),
                        Validation.GetErrorText(wm.RoughnessLength, BuildingLimits.WmRoughnessLength),
                        () => Validation.Correct(wm.RoughnessLength, BuildingLimits.WmRoughnessLength),
                        false);
                });
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps content in a grid item and outlined card. xs 12 and md 6 give full width on small
        /// screens and half width from medium up, so the two cards sit side by side there. The
        /// region keeps the inner numbers 0 to 7 apart from the caller's.
        /// </summary>
        private static void RenderCardItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 6);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudCard>(4);
                item.AddComponentParameter(5, "Outlined", true);
                item.AddComponentParameter(6, "Class", "pa-4 h-100");
                item.AddAttribute(7, "ChildContent", content);
                item.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one labelled numeric input with field help. getValue and setValue read and write
        /// one wrapper property, and getValue is called at render for the shown value and again in
        /// each handler for the old value. isInvalid and errorText are values fixed at render,
        /// while corrected is called on blur so it sees the value typed meanwhile. itemId is the
        /// item key sent to RecordField with the WIND_MILL group.
        /// </summary>
        private void RenderNumericField(RenderTreeBuilder builder, int sequence, string fieldId, string itemId, string format,
            WindMillWrapper wm, Func<double> getValue, Action<double> setValue,
            bool isInvalid, string errorText, Func<double> corrected, bool bottomMargin)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<FieldHelp>(0);
            builder.AddComponentParameter(1, "PageId", "WindMill");
            builder.AddComponentParameter(2, "FieldId", fieldId);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<BeNumericField<double>>(4);
                b.AddComponentParameter(5, "Variant", Variant.Outlined);
                b.AddComponentParameter(6, "ShrinkLabel", true);
                b.AddComponentParameter(7, "Margin", Margin.Dense);
                b.AddComponentParameter(8, "HideSpinButtons", true);
                b.AddComponentParameter(9, "Label", L(fieldId));
                b.AddComponentParameter(10, "Value", getValue());
                b.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<double>(this, (double v) =>
                {
                    // The old value must be read before setValue, otherwise the record would hold
                    // the new value twice.
                    var old = getValue();
                    // The display texts use the field format in the current culture and the raw
                    // texts use the invariant culture; under a culture with comma decimals 12.5
                    // shows as 12,5 but is stored as 12.5.
                    RecordField(L(fieldId), old.ToString(format), v.ToString(format), wm.Uid, "WIND_MILL", itemId,
                        old.ToString(CultureInfo.InvariantCulture), v.ToString(CultureInfo.InvariantCulture));
                    setValue(v);
                    // No FlushEdit here: typing only adds to the pending edit, which is closed
                    // when the field loses focus.
                    Changed();
                }));
                b.AddComponentParameter(12, "Format", format);
                b.AddComponentParameter(13, "Error", isInvalid);
                b.AddComponentParameter(14, "ErrorText", errorText);
                b.AddComponentParameter(15, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, (FocusEventArgs _) =>
                {
                    // On leaving the field the value is replaced by the corrected one, so the
                    // model ends up inside the allowed range. RecordField merges the corrected value
                    // into this field's pending edit, so the committed entry ends at that value.
                    var old = getValue();
                    // Correct is given the wrapper's current value, so it sees whatever the last
                    // ValueChanged stored.
                    var correctedValue = corrected();
                    RecordField(L(fieldId), old.ToString(format), correctedValue.ToString(format), wm.Uid, "WIND_MILL", itemId,
                        old.ToString(CultureInfo.InvariantCulture), correctedValue.ToString(CultureInfo.InvariantCulture));
                    setValue(correctedValue);
                    FlushEdit();
                    Changed();
                }));
                // The Class parameter is added only for fields that need spacing below them; the
                // others get none.
                if (bottomMargin)
                    b.AddComponentParameter(16, "Class", "mb-3");
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The indexer returns a LocalizedString that is converted to its text; the null-forgiving
        /// operator means a missing localizer throws here.
        /// </summary>
        private string L(string key) => Loc![key];

        // --- Methods ---
        private void Changed() => StateHasChanged();

        /// <summary>
        /// The structural change is recorded before the model is changed, labelled by the button's
        /// resource key name, and RebuildModel follows the change.
        /// </summary>
        private void AddWindMill()
        {
            RecordStructural(nameof(BeLocalize.SharedResources.BTN_ADD_WIND_MILL));
            State.Model!.AddWindMill();
            RebuildModel();
        }
        /// <summary>
        /// State.Model is asserted non-null, which holds because delete buttons only render once
        /// the null-model branch has returned early.
        /// </summary>
        private void DeleteWindMill(WindMillWrapper wm)
        {
            RecordStructural(nameof(BeLocalize.SharedResources.BTN_DELETE_WIND_MILL));
            State.Model!.RemoveWindMill(wm);
            RebuildModel();
        }
    }
}
