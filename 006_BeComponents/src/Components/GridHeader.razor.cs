/*
 * Renders a labelled grid header cell: a div with the rot-lbl class that wraps a FieldHelp
 * component, passes PageId, FieldId and Limit on to it, and gives it the header Text in a span as
 * its child content. The component keeps no state of its own, so everything it shows comes from
 * its four parameters.
 */
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
namespace BeComponents.Components
{
    public class GridHeader : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "rot-lbl");
            __builder.OpenComponent<global::BeComponents.Components.FieldHelp>(2);
            __builder.AddComponentParameter(3, "PageId", RuntimeHelpers.TypeCheck<System.String>(PageId));
            __builder.AddComponentParameter(4, "FieldId", RuntimeHelpers.TypeCheck<System.String>(FieldId));
            __builder.AddComponentParameter(5, "Limit", RuntimeHelpers.TypeCheck<System.Nullable<global::FenbeVan.Validation.BuildingLimits.FieldLimit>>(Limit));
            // Text goes inside FieldHelp's child content rather than beside it, so FieldHelp
            // decides whether and where the label appears.
            __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(7, "span");
                __builder2.AddContent(8, Text);
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        [Microsoft.AspNetCore.Components.Parameter]
        public System.Nullable<FenbeVan.Validation.BuildingLimits.FieldLimit> Limit { get; set; } = null;
        [Microsoft.AspNetCore.Components.Parameter]
        [Microsoft.AspNetCore.Components.EditorRequired]
        public System.String PageId { get; set; } = "";
        [Microsoft.AspNetCore.Components.Parameter]
        [Microsoft.AspNetCore.Components.EditorRequired]
        public System.String FieldId { get; set; } = "";
        [Microsoft.AspNetCore.Components.Parameter]
        [Microsoft.AspNetCore.Components.EditorRequired]
        public System.String Text { get; set; } = "";
    }
}
