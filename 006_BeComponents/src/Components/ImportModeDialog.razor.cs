/*
 * Asks the user how imported rows should be applied to a table and reports the choice back through
 * the MudBlazor dialog instance. The title, prompt and button captions all come from the shared
 * string localizer. A second line with the row count appears only when RowCount is positive.
 * Cancel ends the dialog as cancelled. Append and Replace close it with an Ok result carrying the
 * matching ImportMode, so the caller reads the mode from the result data.
 */
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace BeComponents.Components
{
    public class ImportModeDialog : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
            __builder.AddAttribute(1, "TitleContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudText>(2);
                __builder2.AddComponentParameter(3, "Typo", RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.h6));
                __builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudIcon>(5);
                    // MudIcon takes the icon as a string of SVG markup, and the mr-2 class spaces
                    // it from the heading text that follows.
                    __builder3.AddComponentParameter(6, "Icon", RuntimeHelpers.TypeCheck<System.String>("<g transform=\"scale(0.09375)\"><path d=\"M213.66,82.34l-56-56A8,8,0,0,0,152,24H56A16,16,0,0,0,40,40V216a16,16,0,0,0,16,16H200a16,16,0,0,0,16-16V88A8,8,0,0,0,213.66,82.34ZM160,51.31,188.69,80H160ZM200,216H56V40h88V88a8,8,0,0,0,8,8h48V216Zm-42.34-77.66a8,8,0,0,1-11.32,11.32L136,139.31V184a8,8,0,0,1-16,0V139.31l-10.34,10.35a8,8,0,0,1-11.32-11.32l24-24a8,8,0,0,1,11.32,0Z\"/></g>"));
                    __builder3.AddComponentParameter(7, "Class", "mr-2");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(8, "\n            ");
                    __builder3.AddContent(9, Loc["DLG_IMPORT_TITLE"]);
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.AddAttribute(10, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudText>(11);
                __builder2.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(13, Loc["DLG_IMPORT_PROMPT"]);
                }
                ));
                __builder2.CloseComponent();
                // The count line is left out for zero and negative values: RowCount 0 shows only
                // the prompt, while RowCount 25 adds the formatted count below it.
                if (RowCount > 0)
                {
                    __builder2.OpenComponent<global::MudBlazor.MudText>(14);
                    __builder2.AddComponentParameter(15, "Class", "mt-2");
                    __builder2.AddComponentParameter(16, "Typo", RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.body2));
                    __builder2.AddComponentParameter(17, "Color", RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Secondary));
                    __builder2.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                    {
                        // The localized DLG_IMPORT_COUNT text is used as a composite format string
                        // with RowCount as argument {0}, so with RowCount 25 each {0} in that text
                        // becomes 25.
                        __builder3.AddContent(19, string.Format(Loc["DLG_IMPORT_COUNT"], RowCount));
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.AddAttribute(20, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudButton>(21);
                // Cancel uses the dialog's cancel path, so the caller gets a cancelled result with
                // no ImportMode at all and has to handle that apart from Append and Replace.
                __builder2.AddComponentParameter(22, "OnClick", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel)));
                __builder2.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(24, Loc["BTN_CANCEL"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(25, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(26);
                // Each lambda fixes the mode for its button, and both choice buttons go through
                // Choose, so a non-cancelled result carries exactly one ImportMode.
                __builder2.AddComponentParameter(27, "OnClick", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Choose(BeComponents.Services.TableTransfer.ImportMode.Append))));
                __builder2.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(29, Loc["DLG_IMPORT_APPEND"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(30, "\n        ");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(31);
                // Replace is the only button drawn filled in the warning color, which sets it
                // apart from the plain Cancel and Append buttons.
                __builder2.AddComponentParameter(32, "Color", RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Warning));
                __builder2.AddComponentParameter(33, "Variant", RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                __builder2.AddComponentParameter(34, "OnClick", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Choose(BeComponents.Services.TableTransfer.ImportMode.Replace))));
                __builder2.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(36, Loc["DLG_IMPORT_REPLACE"]);
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        [Microsoft.AspNetCore.Components.CascadingParameter]
        MudBlazor.IMudDialogInstance MudDialog { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Parameter]
        public int RowCount { get; set; }
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = default!;
        void Cancel() => MudDialog.Cancel();
        /// <summary>
        /// DialogResult.Ok wraps the mode as the result data, so the caller has to read it back as
        /// an ImportMode.
        /// </summary>
        void Choose(BeComponents.Services.TableTransfer.ImportMode mode) => MudDialog.Close(MudBlazor.DialogResult.Ok(mode));
    }
}
