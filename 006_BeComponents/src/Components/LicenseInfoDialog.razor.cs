/*
 * Lets the user edit a license key, company and password in a MudBlazor dialog and returns them
 * trimmed when saved. OnParametersSet copies the three incoming parameters into private fields.
 * The text fields bind to those copies and write back on every keystroke, which re-renders the
 * dialog so CanSave and the Save button's disabled state follow the input. Save checks CanSave
 * again and closes with a LicenseInfoDialogResult, while Cancel closes as cancelled and drops the
 * edits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace BeComponents.Components
{
    public class LicenseInfoDialog : Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::MudBlazor.MudDialog>(0);
            __builder.AddAttribute(1, "DialogContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudText>(2);
                // DialogTitle appears as subtitle text at the top of the content, because the
                // dialog sets no separate title slot.
                __builder2.AddComponentParameter(3, "Typo", RuntimeHelpers.TypeCheck<global::MudBlazor.Typo>(global::MudBlazor.Typo.subtitle1));
                __builder2.AddComponentParameter(4, "Class", "mb-4");
                __builder2.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(6, DialogTitle);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(7, "\r\n\r\n\t\t");
                // Each helper call gets its own fixed outer sequence number. Its lambda writes the
                // new text into the matching private copy, never into the public parameter.
                TextField(__builder2, 8, Loc["FIELD_LICENSE_KEY"], Loc["FIELD_LICENSE_KEY_HINT"], "mb-2", _licenseKey, __value => _licenseKey = __value);
                __builder2.AddMarkupContent(18, "\r\n\r\n\t\t");
                // Passing null as helper text means no HelperText parameter is added, so this
                // field keeps MudTextField's default.
                TextField(__builder2, 19, Loc["FIELD_LICENSE_COMPANY"], null, "mb-2", _company, __value => _company = __value);
                __builder2.AddMarkupContent(28, "\r\n\r\n\t\t");
                // The password field gets neither helper text nor a margin class, being the last
                // field before the actions.
                TextField(__builder2, 29, Loc["FIELD_LICENSE_PASSWORD"], null, null, _password, __value => _password = __value);
            }
            ));
            __builder.AddAttribute(37, "DialogActions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<global::MudBlazor.MudButton>(38);
                __builder2.AddComponentParameter(39, "Variant", RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Text));
                __builder2.AddComponentParameter(40, "OnClick", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Cancel)));
                __builder2.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(42, Loc["BTN_CANCEL"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n\t\t");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(44);
                __builder2.AddComponentParameter(45, "Variant", RuntimeHelpers.TypeCheck<global::MudBlazor.Variant>(global::MudBlazor.Variant.Filled));
                __builder2.AddComponentParameter(46, "Color", RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Primary));
                __builder2.AddComponentParameter(47, "StartIcon", RuntimeHelpers.TypeCheck<System.String>("<g transform=\"scale(0.09375)\"><path d=\"M219.31,72,184,36.69A15.86,15.86,0,0,0,172.69,32H48A16,16,0,0,0,32,48V208a16,16,0,0,0,16,16H208a16,16,0,0,0,16-16V83.31A15.86,15.86,0,0,0,219.31,72ZM168,208H88V152h80Zm40,0H184V152a16,16,0,0,0-16-16H88a16,16,0,0,0-16,16v56H48V48H172.69L208,83.31ZM160,72a8,8,0,0,1-8,8H96a8,8,0,0,1,0-16h56A8,8,0,0,1,160,72Z\"/></g>"));
                // This is recomputed from CanSave on every render. For example, key ABC, company X
                // and a password of three spaces keep Save disabled until the password holds a
                // non-space character.
                __builder2.AddComponentParameter(48, "Disabled", RuntimeHelpers.TypeCheck<System.Boolean>(!CanSave));
                __builder2.AddComponentParameter(49, "OnClick", RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Save)));
                __builder2.AddAttribute(50, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(51, Loc["BTN_SAVE"]);
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        /// <summary>
        /// One text field of the dialog, in a region of its own so the three share inner sequence
        /// numbers.
        /// </summary>
        private void TextField(RenderTreeBuilder b, int seq, string label, string? helperText, string? cssClass, string value, Action<string> setValue)
        {
            // Inside a region, sequence numbers start again from zero, so each field can use 0 to
            // 9. Without the region the three calls would repeat the same numbers within one
            // fragment, and the renderer could match the wrong frames when it compares renders.
            b.OpenRegion(seq);
            b.OpenComponent<global::MudBlazor.MudTextField<string>>(0);
            b.AddComponentParameter(1, "Label", label);
            // Immediate makes MudTextField report each input right away rather than on blur, which
            // keeps CanSave current while the user types.
            b.AddComponentParameter(2, "Immediate", true);
            b.AddComponentParameter(3, "Variant", global::MudBlazor.Variant.Filled);
            b.AddComponentParameter(4, "FullWidth", true);
            b.AddComponentParameter(5, "Margin", global::MudBlazor.Margin.Dense);
            // Optional parameters are added only when a value is given, so MudTextField keeps its
            // own defaults otherwise. Skipping numbers 6 and 7 is fine because only their fixed
            // order inside the region matters.
            if (helperText is not null) b.AddComponentParameter(6, "HelperText", helperText);
            if (cssClass is not null) b.AddComponentParameter(7, "Class", cssClass);
            b.AddComponentParameter(8, "Value", value);
            // With this dialog as the receiver, Blazor re-renders the dialog after setValue runs,
            // and that is what refreshes the Save button.
            b.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            b.CloseComponent();
            b.CloseRegion();
        }
        [Microsoft.AspNetCore.Components.CascadingParameter]
        MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<BeLocalize.SharedResources> Loc { get; set; } = null!;
        private string _licenseKey = string.Empty;
        private string _company = string.Empty;
        private string _password = string.Empty;
        /// <summary>
        /// True only when all three copies hold a non-whitespace character. Null counts as empty,
        /// so a null parameter value keeps Save disabled.
        /// </summary>
        private bool CanSave => !string.IsNullOrWhiteSpace(_licenseKey) && !string.IsNullOrWhiteSpace(_company) && !string.IsNullOrWhiteSpace(_password);
        [Microsoft.AspNetCore.Components.Parameter]
        public string LicenseKey { get; set; } = string.Empty;
        [Microsoft.AspNetCore.Components.Parameter]
        public string Company { get; set; } = string.Empty;
        [Microsoft.AspNetCore.Components.Parameter]
        public string Password { get; set; } = string.Empty;
        [Microsoft.AspNetCore.Components.Parameter]
        public string DialogTitle { get; set; } = string.Empty;
        /// <summary>
        /// This runs before the first render and again whenever the parent supplies parameters.
        /// Each time, the edit copies are reset to the parameter values and any unsaved typing is
        /// replaced.
        /// </summary>
        protected override void OnParametersSet()
        {
            _licenseKey = LicenseKey;
            _company = Company;
            _password = Password;
        }
        void Cancel() => MudDialog.Cancel();
        void Save()
        {
            // Repeats the disabled-button check, so Save returns without closing unless all three
            // values are filled.
            if (!CanSave)
            {
                return;
            }
            // Values are trimmed only here, on the way out, so a key typed as "  ab " stays that
            // way while editing and is returned as "ab". The record travels as the Ok result data.
            MudDialog.Close(MudBlazor.DialogResult.Ok(new LicenseInfoDialogResult(_licenseKey.Trim(), _company.Trim(), _password.Trim())));
        }
    }
}
