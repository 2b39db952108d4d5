/*
 * Wraps its child content in a HelpAnchor keyed by FieldId. Depending on two settings flags read
 * at render time, it also prefixes the content with spans for the page and field IDs and for the
 * limit's message and label keys. It subscribes to the settings service's Changed event on init
 * and unsubscribes on Dispose, so it re-renders whenever the settings change.
 */
using BeComponents.Services;
using static FenbeVan.Validation.BuildingLimits;
using BeLocalize;
using BuildHelp.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace BeComponents.Components;

// Context-sensitive help bound to the settings visibility switches. Wraps the
// input in a help anchor; when the switches are on it also shows the field ID
// and, for limited fields, the limit keys. Pass Limit to override the limit
// looked up for the field.
public class FieldHelp : ComponentBase, IDisposable
{
    /// <summary>
    /// Resolved in OnParametersSet; it stays empty when neither Limit nor the service supplies a
    /// limit for the field.
    /// </summary>
    private FieldLimit? _limit;

    [Inject]
    private FieldLimitService FieldLimitSvc { get; set; }

    [Inject]
    private IStringLocalizer<SharedResources> Loc { get; set; }

    [Inject]
    private ISettingsService SettingsSvc { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter, EditorRequired]
    public string PageId { get; set; } = "";

    [Parameter, EditorRequired]
    public string FieldId { get; set; } = "";

    [Parameter]
    public FieldLimit? Limit { get; set; }

    protected override void OnInitialized()
    {
        SettingsSvc.Changed += OnSettingsChanged;
    }

    public void Dispose()
    {
        SettingsSvc.Changed -= OnSettingsChanged;
    }

    /// <summary>
    /// The event may fire outside the renderer's context, so the re-render is queued through
    /// InvokeAsync.
    /// </summary>
    private void OnSettingsChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter update so a changed FieldId or Limit takes effect; an
        // explicit Limit wins over the lookup.
        _limit = Limit ?? FieldLimitSvc.GetLimit(FieldId);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HelpAnchor>(0);
        builder.AddComponentParameter(1, "Id", FieldId);
        // The field ID doubles as the localization key for the anchor title.
        builder.AddComponentParameter(2, "Title", Loc[FieldId].Value);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            if (SettingsSvc.ShowFieldIds)
            {
                content.OpenElement(4, "span");
                content.AddAttribute(5, "class", "be-field-id");
                // With PageId "P1" and FieldId "F2" this shows P1 · F2.
                content.AddContent(6, PageId);
                content.AddMarkupContent(7, " · ");
                content.AddContent(8, FieldId);
                content.CloseElement();
            }

            if (SettingsSvc.ShowLimitIds)
            {
                content.OpenElement(9, "span");
                content.AddAttribute(10, "class", "be-field-id-doc");
                content.AddContent(11, "doc: ");
                content.AddContent(12, FieldId);
                content.CloseElement();

                // The limit line appears only when limit IDs are switched on and a limit was
                // found.
                if (_limit.HasValue)
                {
                    content.OpenElement(13, "span");
                    content.AddAttribute(14, "class", "be-field-id-limit");
                    content.AddContent(15, "lim: ");
                    content.AddContent(16, _limit.Value.MessageKey);
                    content.AddMarkupContent(17, " · ");
                    content.AddContent(18, _limit.Value.LabelKey);
                    content.CloseElement();
                }
            }

            // Child content always renders last, after any ID spans.
            content.AddContent(19, ChildContent);
        }));
        builder.CloseComponent();
    }
}
