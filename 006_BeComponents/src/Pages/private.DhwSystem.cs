/*
 * Edits five numeric properties of the `gas` heater object through input fields, and deletes a
 * pipe from a tank when its row button is clicked. Each field has one render method and two
 * handlers. The render method binds the current property value, its validation state and the
 * handlers into a `BeNumericField<double>`. The change handler logs the edit and stores the typed
 * value. The blur handler replaces the value with `Validation.Correct`'s result, logs that, then
 * calls `FlushEdit`. All of them share `gas` and `cvd.cjb`, which supplies `Loc`, `Validation`,
 * `RecordField`, `Changed` and `FlushEdit`. Every handler records before assigning, because
 * `RecordField` reads the property to get the old value.
 */
using BeComponents.Components;
using FenbeVan;
using FenbeVan.Model;
using FenbeVan.Validation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;

namespace BeComponents.Pages
{
    public partial class DhwSystem : BePageBase
    {
        private sealed partial class bq
        {
            /// <summary>
            /// Renders the input for `gas.DhwFrac`, shown with two decimals ("F2") and checked
            /// against `BuildingLimits.DhwFrac`. Typing goes to `OnDhwFracChanged` and leaving the
            /// field goes to `OnDhwFracBlur`. Value, error flag and error text are all read from
            /// `gas` at render time, so they only reflect an edit once the page renders again.
            /// </summary>
            internal void cvo(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7)
            {
                // The integer arguments are render-tree sequence numbers. Blazor matches frames
                // between renders by them, so each must stay fixed and distinct for its call site
                // rather than being computed.
                __builder7.OpenComponent<BeComponents.Components.BeNumericField<System.Double>>(887);
                __builder7.AddComponentParameter(888, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder7.AddComponentParameter(889, "ShrinkLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(890, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
                __builder7.AddComponentParameter(891, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                // The label comes from the localizer key `FIELD_WHT_SHARE`. Both handlers look up
                // the same key, so the text written by `RecordField` matches what the user sees
                // above the field.
                __builder7.AddComponentParameter(892, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_SHARE"]));
                __builder7.AddComponentParameter(893, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(gas.DhwFrac));
                // `cvd.cjb` is passed as the callback receiver, so Blazor dispatches the change
                // through that object rather than through this helper, which is not a component.
                __builder7.AddComponentParameter(894, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Double>((object)cvd.cjb, new System.Action<System.Double>(OnDhwFracChanged))));
                __builder7.AddComponentParameter(895, "Format", (object)((System.String)"F2"));
                // `IsInvalid` and `GetErrorText` get the same value and the same limit entry. If
                // one of them is changed to another limit, the red state and its message can
                // disagree.
                __builder7.AddComponentParameter(896, "Error", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(cvd.cjb.Validation.IsInvalid(gas.DhwFrac, FenbeVan.Validation.BuildingLimits.DhwFrac)));
                __builder7.AddComponentParameter(897, "ErrorText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(cvd.cjb.Validation.GetErrorText(gas.DhwFrac, FenbeVan.Validation.BuildingLimits.DhwFrac)));
                // The blur callback is what applies correction. Without it, an out-of-range value
                // typed by the user stays in `gas` and only shows as an error.
                __builder7.AddComponentParameter(898, "OnBlur", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)cvd.cjb, new System.Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(OnDhwFracBlur))));
                __builder7.AddComponentParameter(899, "Class", (object)((System.String)"mb-3"));
                __builder7.CloseComponent();
            }
            /// <summary>
            /// Stores a typed value without correcting it. The log call comes first so that
            /// `gas.DhwFrac` still holds the old value when it is formatted. Example: old 0.5,
            /// typed 0.75 records old/new as "0.50"/"0.75" for display and "0.5"/"0.75" in
            /// invariant form.
            /// </summary>
            internal void OnDhwFracChanged(System.Double v)
            {
                // The first pair of value strings uses the field's display format in the current
                // culture, so a comma-decimal culture gives "0,50". The second pair uses
                // `InvariantCulture` with full precision, so the logged raw values keep a dot and
                // do not depend on the user's locale. "HEATER_GAS" and "dhw_frac" go with the
                // object's `Uid`.
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_SHARE"], gas.DhwFrac.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "dhw_frac", gas.DhwFrac.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.DhwFrac = v;
                // `Changed` is called after the assignment so anything it triggers already sees
                // the new value.
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Runs when the field loses focus. It asks `Validation.Correct` for a replacement
            /// value based on the limits, logs old versus replacement, stores the replacement, then
            /// calls `FlushEdit` and `Changed` in that order.
            /// </summary>
            internal void OnDhwFracBlur(Microsoft.AspNetCore.Components.Web.FocusEventArgs b)
            {
                // The correction works on the value already stored by the change handler, not on
                // text in the input. So whatever the last `ValueChanged` stored is what gets
                // corrected.
                System.Double v = cvd.cjb.Validation.Correct(gas.DhwFrac, FenbeVan.Validation.BuildingLimits.DhwFrac);
                // Logged unconditionally, even when `Correct` returns the same number it was
                // given.
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_SHARE"], gas.DhwFrac.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "dhw_frac", gas.DhwFrac.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.DhwFrac = v;
                // `FlushEdit` is called only from the blur handlers. It comes after the assignment
                // so the corrected value is already on `gas` when it runs.
                cvd.cjb.FlushEdit();
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Renders the input for `gas.HeatLoss` with one decimal ("F1"), validated against
            /// `BuildingLimits.WhtHeatLoss`. It has the same structure as the `DhwFrac` field, with
            /// its own label key `FIELD_WHT_LOSS` and handlers.
            /// </summary>
            internal void cvr(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7)
            {
                __builder7.OpenComponent<BeComponents.Components.BeNumericField<System.Double>>(904);
                __builder7.AddComponentParameter(905, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder7.AddComponentParameter(906, "ShrinkLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(907, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
                __builder7.AddComponentParameter(908, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(909, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_LOSS"]));
                __builder7.AddComponentParameter(910, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(gas.HeatLoss));
                __builder7.AddComponentParameter(911, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Double>((object)cvd.cjb, new System.Action<System.Double>(OnHeatLossChanged))));
                // "F1" only affects display. For example, 12.345 shows as "12.3" while the stored
                // double keeps 12.345.
                __builder7.AddComponentParameter(912, "Format", (object)((System.String)"F1"));
                __builder7.AddComponentParameter(913, "Error", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(cvd.cjb.Validation.IsInvalid(gas.HeatLoss, FenbeVan.Validation.BuildingLimits.WhtHeatLoss)));
                __builder7.AddComponentParameter(914, "ErrorText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(cvd.cjb.Validation.GetErrorText(gas.HeatLoss, FenbeVan.Validation.BuildingLimits.WhtHeatLoss)));
                __builder7.AddComponentParameter(915, "OnBlur", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)cvd.cjb, new System.Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(OnHeatLossBlur))));
                __builder7.AddComponentParameter(916, "Class", (object)((System.String)"mb-3"));
                __builder7.CloseComponent();
            }
            /// <summary>
            /// Same record-then-assign order as the other change handlers. The display strings use
            /// "F1" to match the field, and the logged key is "heat_loss".
            /// </summary>
            internal void OnHeatLossChanged(System.Double v)
            {
                // Example: old 12.34, typed 12.36 gives display strings "12.3" and "12.4", and
                // invariant strings "12.34" and "12.36".
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_LOSS"], gas.HeatLoss.ToString((System.String)"F1"), v.ToString((System.String)"F1"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "heat_loss", gas.HeatLoss.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.HeatLoss = v;
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Blur correction for `HeatLoss` against `WhtHeatLoss`, followed by the log, the
            /// assignment, `FlushEdit` and `Changed`.
            /// </summary>
            internal void OnHeatLossBlur(Microsoft.AspNetCore.Components.Web.FocusEventArgs b)
            {
                // The limit passed here must be the same `WhtHeatLoss` entry the render method
                // uses. Otherwise blur could leave a value that still renders as an error, or
                // change one that was shown as valid.
                System.Double v = cvd.cjb.Validation.Correct(gas.HeatLoss, FenbeVan.Validation.BuildingLimits.WhtHeatLoss);
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_LOSS"], gas.HeatLoss.ToString((System.String)"F1"), v.ToString((System.String)"F1"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "heat_loss", gas.HeatLoss.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.HeatLoss = v;
                cvd.cjb.FlushEdit();
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Renders the input for `gas.Efficiency` with two decimals, validated against
            /// `BuildingLimits.WhtEfficiency`, using label key `FIELD_WHT_EFF`.
            /// </summary>
            internal void cvu(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7)
            {
                __builder7.OpenComponent<BeComponents.Components.BeNumericField<System.Double>>(921);
                __builder7.AddComponentParameter(922, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder7.AddComponentParameter(923, "ShrinkLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(924, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
                __builder7.AddComponentParameter(925, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(926, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_EFF"]));
                __builder7.AddComponentParameter(927, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(gas.Efficiency));
                __builder7.AddComponentParameter(928, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Double>((object)cvd.cjb, new System.Action<System.Double>(OnEfficiencyChanged))));
                __builder7.AddComponentParameter(929, "Format", (object)((System.String)"F2"));
                // Error state is evaluated against `WhtEfficiency`, the same limit the blur
                // handler passes to `Correct`.
                __builder7.AddComponentParameter(930, "Error", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(cvd.cjb.Validation.IsInvalid(gas.Efficiency, FenbeVan.Validation.BuildingLimits.WhtEfficiency)));
                __builder7.AddComponentParameter(931, "ErrorText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(cvd.cjb.Validation.GetErrorText(gas.Efficiency, FenbeVan.Validation.BuildingLimits.WhtEfficiency)));
                __builder7.AddComponentParameter(932, "OnBlur", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)cvd.cjb, new System.Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(OnEfficiencyBlur))));
                __builder7.AddComponentParameter(933, "Class", (object)((System.String)"mb-3"));
                __builder7.CloseComponent();
            }
            /// <summary>
            /// Logs the efficiency edit under the key "ny" and then stores the typed value. That
            /// key string is what identifies this property in the record, so it must stay the same
            /// in this handler and the blur handler.
            /// </summary>
            internal void OnEfficiencyChanged(System.Double v)
            {
                // As in the other handlers, `gas` is cast to `WrapperBase` to get `Uid`, so `gas`
                // must derive from that type.
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_EFF"], gas.Efficiency.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "ny", gas.Efficiency.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.Efficiency = v;
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Corrects `Efficiency` on focus loss and records the change under the same "ny" key
            /// used for typing.
            /// </summary>
            internal void OnEfficiencyBlur(Microsoft.AspNetCore.Components.Web.FocusEventArgs b)
            {
                // The result of `Correct` replaces `gas.Efficiency` below whether or not it
                // differs from the current value.
                System.Double v = cvd.cjb.Validation.Correct(gas.Efficiency, FenbeVan.Validation.BuildingLimits.WhtEfficiency);
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_EFF"], gas.Efficiency.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "ny", gas.Efficiency.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.Efficiency = v;
                cvd.cjb.FlushEdit();
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Renders the input for `gas.Pilot` as a whole number ("F0"), validated against
            /// `BuildingLimits.WhtPilot`, with label key `FIELD_WHT_PILOT`.
            /// </summary>
            internal void cvx(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7)
            {
                __builder7.OpenComponent<BeComponents.Components.BeNumericField<System.Double>>(938);
                __builder7.AddComponentParameter(939, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder7.AddComponentParameter(940, "ShrinkLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(941, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
                __builder7.AddComponentParameter(942, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(943, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_PILOT"]));
                __builder7.AddComponentParameter(944, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(gas.Pilot));
                __builder7.AddComponentParameter(945, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Double>((object)cvd.cjb, new System.Action<System.Double>(OnPilotChanged))));
                // With "F0", 150.6 shows as "151", but the model keeps 150.6 because only display
                // text is formatted.
                __builder7.AddComponentParameter(946, "Format", (object)((System.String)"F0"));
                __builder7.AddComponentParameter(947, "Error", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(cvd.cjb.Validation.IsInvalid(gas.Pilot, FenbeVan.Validation.BuildingLimits.WhtPilot)));
                __builder7.AddComponentParameter(948, "ErrorText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(cvd.cjb.Validation.GetErrorText(gas.Pilot, FenbeVan.Validation.BuildingLimits.WhtPilot)));
                __builder7.AddComponentParameter(949, "OnBlur", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)cvd.cjb, new System.Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(OnPilotBlur))));
                __builder7.AddComponentParameter(950, "Class", (object)((System.String)"mb-3"));
                __builder7.CloseComponent();
            }
            /// <summary>
            /// Records the pilot edit under "pilot_flame". The "F0" display strings can match while
            /// the value changed: 150.2 to 150.4 gives "150" for both. The invariant strings
            /// ("150.2", "150.4") still show the difference.
            /// </summary>
            internal void OnPilotChanged(System.Double v)
            {
                // Old value is read from `gas.Pilot` before the next line overwrites it.
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_PILOT"], gas.Pilot.ToString((System.String)"F0"), v.ToString((System.String)"F0"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "pilot_flame", gas.Pilot.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.Pilot = v;
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Blur handler for `Pilot`, using the `WhtPilot` limits, then `FlushEdit` and
            /// `Changed`.
            /// </summary>
            internal void OnPilotBlur(Microsoft.AspNetCore.Components.Web.FocusEventArgs b)
            {
                // Works on the double stored by the last change, so a fractional pilot value is
                // what `Correct` receives even though the field shows whole numbers.
                System.Double v = cvd.cjb.Validation.Correct(gas.Pilot, FenbeVan.Validation.BuildingLimits.WhtPilot);
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_PILOT"], gas.Pilot.ToString((System.String)"F0"), v.ToString((System.String)"F0"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "pilot_flame", gas.Pilot.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.Pilot = v;
                cvd.cjb.FlushEdit();
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Renders the input for `gas.B` with two decimals, validated against
            /// `BuildingLimits.WhtBFactor`, using label key `FIELD_WHT_B`. Unlike the other four
            /// fields it passes no `Class`, so it does not get the "mb-3" spacing.
            /// </summary>
            internal void cwa(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder7)
            {
                __builder7.OpenComponent<BeComponents.Components.BeNumericField<System.Double>>(955);
                __builder7.AddComponentParameter(956, "Variant", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Variant>(MudBlazor.Variant.Outlined));
                __builder7.AddComponentParameter(957, "ShrinkLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(958, "Margin", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Margin>(MudBlazor.Margin.Dense));
                __builder7.AddComponentParameter(959, "HideSpinButtons", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                __builder7.AddComponentParameter(960, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_B"]));
                __builder7.AddComponentParameter(961, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Double>(gas.B));
                // Note the handler pair is named for "BFactor" while the model property is `B`.
                // The callbacks wired here must be the ones that write `gas.B`.
                __builder7.AddComponentParameter(962, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Double>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Double>((object)cvd.cjb, new System.Action<System.Double>(OnBFactorChanged))));
                __builder7.AddComponentParameter(963, "Format", (object)((System.String)"F2"));
                __builder7.AddComponentParameter(964, "Error", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(cvd.cjb.Validation.IsInvalid(gas.B, FenbeVan.Validation.BuildingLimits.WhtBFactor)));
                __builder7.AddComponentParameter(965, "ErrorText", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(cvd.cjb.Validation.GetErrorText(gas.B, FenbeVan.Validation.BuildingLimits.WhtBFactor)));
                __builder7.AddComponentParameter(966, "OnBlur", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.FocusEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>((object)cvd.cjb, new System.Action<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(OnBFactorBlur))));
                __builder7.CloseComponent();
            }
            /// <summary>
            /// Logs the edit of `gas.B` under the key "b" with "F2" display strings, then stores
            /// the typed value and calls `Changed`.
            /// </summary>
            internal void OnBFactorChanged(System.Double v)
            {
                // Example: old 1.2, typed 1.25 records display values "1.20" and "1.25", and
                // invariant values "1.2" and "1.25".
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_B"], gas.B.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "b", gas.B.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.B = v;
                cvd.cjb.Changed();
            }
            /// <summary>
            /// Corrects `gas.B` against `WhtBFactor` when focus leaves the field. It follows the
            /// same record, assign, `FlushEdit`, `Changed` sequence as the other four blur
            /// handlers.
            /// </summary>
            internal void OnBFactorBlur(Microsoft.AspNetCore.Components.Web.FocusEventArgs b)
            {
                // `Correct` receives the stored `B` value and the same limit entry the render
                // method used for the error state.
                System.Double v = cvd.cjb.Validation.Correct(gas.B, FenbeVan.Validation.BuildingLimits.WhtBFactor);
                cvd.cjb.RecordField((System.String)((Microsoft.Extensions.Localization.IStringLocalizer)cvd.cjb.Loc)["FIELD_WHT_B"], gas.B.ToString((System.String)"F2"), v.ToString((System.String)"F2"), ((FenbeVan.Model.WrapperBase)gas).Uid, (System.String)"HEATER_GAS", "b", gas.B.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture), v.ToString((System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                gas.B = v;
                cvd.cjb.FlushEdit();
                cvd.cjb.Changed();
            }
        }
        /// <summary>
        /// Holds what one table row needs to render its delete button: the row's cell context and
        /// the `cwp` object through which the tank and `cjb` are reached.
        /// </summary>
        private sealed class bv
        {
            /// <summary>
            /// Set from outside after construction. `context.Item` is the pipe this row shows and
            /// is the pipe `DeletePipe` removes.
            /// </summary>
            public MudBlazor.CellContext<FenbeVan.Model.DhwPipeWrapper> context;
            /// <summary>
            /// Also assigned from outside. `DeletePipe` reads `cwp.tank` and `cwp.cow.cjb` through
            /// it, so it must be set before the button can be clicked.
            /// </summary>
            public DhwSystem.bm cwp;
            /// <summary>
            /// Does nothing. Both public fields start null and are filled in by the code that
            /// creates the instance.
            /// </summary>
            public bv()
            {
            }
            /// <summary>
            /// Renders a small icon button in the error colour whose click deletes this row's pipe.
            /// </summary>
            internal void cwq(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder9)
            {
                __builder9.OpenComponent<MudBlazor.MudIconButton>(518);
                // The icon is given as inline SVG markup, which `MudIconButton` draws in place of
                // a named icon.
                __builder9.AddComponentParameter(519, "Icon", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>((System.String)"<g transform=\"scale(0.09375)\"><path d=\"M216,48H176V40a24,24,0,0,0-24-24H104A24,24,0,0,0,80,40v8H40a8,8,0,0,0,0,16h8V208a16,16,0,0,0,16,16H192a16,16,0,0,0,16-16V64h8a8,8,0,0,0,0-16ZM96,40a8,8,0,0,1,8-8h48a8,8,0,0,1,8,8v8H96Zm96,168H64V64H192ZM112,104v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Zm48,0v64a8,8,0,0,1-16,0V104a8,8,0,0,1,16,0Z\"/></g>"));
                __builder9.AddComponentParameter(520, "Color", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Color>(MudBlazor.Color.Error));
                __builder9.AddComponentParameter(521, "Size", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MudBlazor.Size>(MudBlazor.Size.Small));
                // A parameterless `Action` is wrapped as a `MouseEventArgs` callback, so the click
                // details are dropped. `cwp.cow.cjb` is the receiver, so Blazor routes the event
                // through that object.
                __builder9.AddComponentParameter(522, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)cwp.cow.cjb, new System.Action(DeletePipe))));
                __builder9.CloseComponent();
            }
            /// <summary>
            /// Reads `context.Item` and `cwp.tank` at click time, not at render time, so it removes
            /// whatever item this row's context holds when clicked.
            /// </summary>
            internal void DeletePipe()
            {
                // Removal is done entirely by `DeleteTankPipe` on `cjb`. This helper neither
                // changes the pipe list nor calls `Changed` itself.
                cwp.cow.cjb.DeleteTankPipe(cwp.tank, context.Item);
            }
        }
    }
}
