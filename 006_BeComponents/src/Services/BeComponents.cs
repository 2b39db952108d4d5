using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;

#nullable enable

namespace BeComponents.Services
{
    using FenbeVan.Validation;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using static FenbeVan.Validation.BuildingLimits;


    /// <summary>
    /// Registers the BeLocalize localization infrastructure. Call once from
    /// Program.cs.
    /// <code>
    /// builder.Services.AddBeLocalization();
    /// </code>
    /// </summary>
    public static class BeLocalizationServiceExtensions
    {
        /// <summary>
        /// Adds localization and registers <see cref="BeStringLocalizer"/> as the
        /// <see cref="IStringLocalizer{T}"/> for <see cref="BeLocalize.SharedResources"/>.
        /// </summary>
        public static IServiceCollection AddBeLocalization(this IServiceCollection services)
        {
            services.AddLocalization();
            // Registered as a singleton because it holds no per-user state; each lookup reads the
            // current culture at call time.
            services.AddSingleton<IStringLocalizer<BeLocalize.SharedResources>, BeStringLocalizer>();
            return services;
        }
    }

    /// <summary>
    /// A string localizer over the <c>BeLocalize.SharedResources</c> resources that
    /// resolves every lookup against the current <c>BeCulture.UiCulture</c> and formats
    /// arguments with <c>BeCulture.Culture</c>.
    /// </summary>
    internal sealed class BeStringLocalizer() : Microsoft.Extensions.Localization.IStringLocalizer<BeLocalize.SharedResources>
    {
        private static readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager("BeLocalize.SharedResources", typeof(BeLocalize.SharedResources).Assembly);
        public LocalizedString this[string name]
        {
            get
            {
                // A missing key yields null here; the key itself is then shown and the result is
                // flagged as not found.
                var value = Resources.GetString(name, BeCulture.UiCulture);
                return new LocalizedString(name, value ?? name, value is null);
            }
        }
        public LocalizedString this[string name, params object[] arguments]
        {
            get
            {
                var value = Resources.GetString(name, BeCulture.UiCulture);
                // A missing key falls back to the key text as the format string, so arguments are
                // dropped unless the key contains placeholders, and a key with stray braces throws
                // FormatException.
                return new LocalizedString(name, string.Format(BeCulture.Culture, value ?? name, arguments),
                    value is null);
            }
        }

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
        {
            // Passing true lets the resource manager load the set for this culture if it is not
            // cached yet; a null set ends the enumeration with no strings.
            var serializedResourceSet = Resources.GetResourceSet(BeCulture.UiCulture, true, includeParentCultures);
            if (serializedResourceSet is null) yield break;
            foreach (DictionaryEntry entry in serializedResourceSet)
                if (entry.Key.ToString() is { } key)
                    yield return new LocalizedString(key, entry.Value?.ToString() ?? key, resourceNotFound: false);
        }
    }

    public static class BeRoutes
    {
        // First route segment -> page name.
        public static readonly IReadOnlyDictionary<string, string> RouteToPage =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
            [""] = "Home",
            ["results"] = "Results",
            ["buildingdata"] = "BuildingData",
            ["forudsaetninger"] = "Assumptions",
            ["konstruktioner"] = "OpaqueConstructions",
            ["vinduer"] = "WindowsDoors",
            ["skygge"] = "Shadows",
            ["kuldebroer"] = "ColdBridges",
            ["uopvarmederum"] = "UnheatedSpaces",
            ["sommerkomfort"] = "SummerComfort",
            ["ventilation"] = "Ventilation",
            ["varmefordeling"] = "HeatDistribution",
            ["brugsvand"] = "DhwSystem",
            ["vandvarmere"] = "WaterHeaters",
            ["koeling"] = "MechanicalCooling",
            ["varmetilskud"] = "HeatGains",
            ["belysning"] = "Lighting",
            ["andet-elforbrug"] = "OtherElectricity",
            ["kedel"] = "Boiler",
            ["fjernvarmeveksler"] = "DistrictExchanger",
            ["anden-opvarmning"] = "OtherRoomHeating",
            ["varmepumpe"] = "HeatPump",
            ["solvarme"] = "SolarCollector",
            ["solceller"] = "PvPanel",
            ["vindmoeller"] = "WindMill",
            ["batteri"] = "Battery",
            ["settings"] = "Settings",
            ["about"] = "About"
            };

        // Context name (page name in lower case) -> route segment.
        static readonly Dictionary<string, string> ContextToRoute = RouteToPage.ToDictionary(
            kv => kv.Value.ToLowerInvariant(), kv => kv.Key, StringComparer.OrdinalIgnoreCase);

        public static string ContextForRoute(string route)
        {
            // Only the first path segment selects the page, so "vinduer/3" maps like "vinduer",
            // and a null or empty route maps to the Home entry under the "" key.
            var first = (route ?? "").Split('/')[0];
            return RouteToPage.TryGetValue(first, out var pageContext)
                ? pageContext.ToLowerInvariant()
                : "shared";
        }

        /// <summary>
        /// Returns null for an unknown context, including "shared", which has no route.
        /// </summary>
        public static string? RouteForContext(string context) =>
            ContextToRoute.TryGetValue(context, out var route) ? route : null;
    }

    public class EngineOptions
    {
        public const string SectionName = "EngineOptions";

        // Sample model loaded when the app has no model and no recent file.
        // Empty = off.
        public string SampleModelPath { get; set; } = "";

        // Use the file-fallback reader even when the native engine is available.
        // Default false.
        public bool ForceFileFallback { get; set; }
        // On startup, load the most recent model. Default true.
        public bool LoadMostRecentOnStartup { get; set; } = true;
        // Compare result workbook (Excel xlsx) for the compare bar. Empty when not
        // set.
        public string CompareExcelPath { get; set; } = "";
        // Compare bar in the toolbar. Off by default.
        public bool ShowCompareNav { get; set; }

        // On startup, check the published version history for a newer build.
        // Default true.
        public bool CheckForUpdatesOnStartup { get; set; } = true;

        // Build we last notified about, so the update notice shows once per build
        // instead of every launch.
        public string LastNotifiedUpdateVersion { get; set; } = "";

        // Pretty-format (indented) the model XML written on save. Default on.
        public bool PrettyFormatXml { get; set; } = true;

        // Debug overlays. Default false.
        public bool ShowFieldIds { get; set; }
        public bool ShowLimitIds { get; set; }

        // Debug overlay showing the page currently displayed. Default false.
        public bool ShowCurrentPage { get; set; }

        // Per-feature "show as table" switches, default false. When on, the feature
        // shows as a table instead of the default expansion panels view.
        public bool WinShowAsTable { get; set; }
        public bool VentShowAsTable { get; set; }
        public bool OpaqueShowAsTable { get; set; }
        public bool HeatGainsShowAsTable { get; set; }
        public bool LightingShowAsTable { get; set; }

        // Expansion panels: false = at most one panel open (default), true = many.
        public bool MultiExpand { get; set; } = false;
    }

    /// <summary>
    /// Looks up the field limits declared in <see cref="BuildingLimits"/> by their label key.
    /// </summary>
    public class FieldLimitService
    {
        private readonly IReadOnlyDictionary<string, FieldLimit> _limits;

        public FieldLimitService()
        {
            var dict = new Dictionary<string, FieldLimit>(StringComparer.OrdinalIgnoreCase);
            // Only public static fields typed exactly FieldLimit are picked up; properties and
            // fields of other types are ignored.
            foreach (var f in typeof(BuildingLimits).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.FieldType == typeof(FieldLimit)))
            {
                var limit = (FieldLimit)f.GetValue(null)!;
                // Keys compare case-insensitively, and a later field with the same label key
                // silently replaces an earlier one.
                dict[limit.LabelKey] = limit;
            }

            _limits = dict;
        }

        /// <summary>
        /// Returns null when no limit is declared for the key, so callers must handle an unlimited
        /// field.
        /// </summary>
        public FieldLimit? GetLimit(string fieldId) => _limits.TryGetValue(fieldId, out var l) ? l : null;
    }

    /// <summary>
    /// Central service that validates building data fields against the
    /// ranges in <see cref="BuildingLimits"/>. Shows a snackbar
    /// with a correction message when a value has to be adjusted.
    /// </summary>
    public sealed class BuildingValidationService(ISnackbar snackbar, IStringLocalizer<BeLocalize.SharedResources> loc)
    {
        private readonly ISnackbar _snackbar = snackbar;
        private readonly IStringLocalizer<BeLocalize.SharedResources> _loc = loc;

        /// <summary>
        /// Clamps a double value to <see cref="FieldLimit"/> and shows
        /// a snackbar if the value had to be corrected.
        /// </summary>
        public double Correct(double value, FieldLimit limit)
        {
            // Clamp leaves NaN as NaN, and NaN != NaN is true, so a NaN input shows the correction
            // notice while still returning NaN.
            var corrected = double.Clamp(value, limit.Min, limit.Max);
            // Exact comparison is intended: only a value the clamp actually moved triggers the
            // notice, so in-range values stay silent.
            if (corrected != value)
            {
                _snackbar.Add(
                    _loc["VAL_CORRECTED", _loc[limit.LabelKey].Value, corrected],
                    Severity.Info,
                    o => { o.DuplicatesBehavior = SnackbarDuplicatesBehavior.Allow; });
            }
            return corrected;
        }

        /// <summary>
        /// Clamps an int value to <see cref="FieldLimit"/> and shows
        /// a snackbar if the value had to be corrected.
        /// </summary>
        public int Correct(int value, FieldLimit limit) => (int)Correct((double)value, limit);

        /// <summary>
        /// Clamps a long value to <see cref="FieldLimit"/> and shows
        /// a snackbar if the value had to be corrected.
        /// </summary>
        public long Correct(long value, FieldLimit limit) => (long)Correct((double)value, limit);

        /// <summary>
        /// Returns a <see cref="MudForm"/> validation function that
        /// checks whether a double value lies within the <see cref="FieldLimit"/>
        /// range.
        /// </summary>
        public Func<double, string> Validator(FieldLimit limit) =>
            v => IsValid(v, limit) ? null :
                 _loc[limit.MessageKey, limit.Min, limit.Max].Value;

        /// <summary>
        /// Returns a <see cref="MudForm"/> validation function that
        /// checks whether an int value lies within the <see cref="FieldLimit"/>
        /// range.
        /// </summary>
        public Func<int, string> IntValidator(FieldLimit limit) =>
            v => IsValid(v, limit) ? null :
                 _loc[limit.MessageKey, (int)limit.Min, (int)limit.Max].Value;

        /// <summary>
        /// Checks whether a double value lies outside the
        /// <see cref="FieldLimit"/> range.
        /// </summary>
        public bool IsInvalid(double value, FieldLimit limit) => !IsValid(value, limit);

        /// <summary>
        /// Checks whether an int value lies outside the
        /// <see cref="FieldLimit"/> range.
        /// </summary>
        public bool IsInvalid(int value, FieldLimit limit) => !IsValid(value, limit);

        /// <summary>
        /// Checks whether a long value lies outside the
        /// <see cref="FieldLimit"/> range.
        /// </summary>
        public bool IsInvalid(long value, FieldLimit limit) => !IsValid(value, limit);

        /// <summary>
        /// Returns the localized error message for a value that
        /// violates the <see cref="FieldLimit"/> range, or empty
        /// string when the value is valid.
        /// </summary>
        public string GetErrorText(double value, FieldLimit limit) =>
            !IsValid(value, limit) 
            ? _loc[limit.MessageKey, limit.Min, limit.Max].Value : string.Empty;

        /// <summary>
        /// Returns the localized error message for an int value that
        /// violates the <see cref="FieldLimit"/> range, or empty
        /// string when the value is valid.
        /// </summary>
        public string GetErrorText(int value, FieldLimit limit) =>
            !IsValid(value, limit)
            ? _loc[limit.MessageKey, (int)limit.Min, (int)limit.Max].Value : string.Empty;

        /// <summary>
        /// Returns the localized error message for a long value that
        /// violates the <see cref="FieldLimit"/> range, or empty
        /// string when the value is valid.
        /// </summary>
        public string GetErrorText(long value, FieldLimit limit) =>
            !IsValid(value, limit)
            ? _loc[limit.MessageKey, (int)limit.Min, (int)limit.Max].Value : string.Empty;

        private static bool IsValid(double value, FieldLimit limit) =>
            value >= limit.Min && value <= limit.Max;
    }

    /// <summary>
    /// A MudBlazor converter for numeric text fields that always uses the active
    /// <c>BeCulture.Culture</c> and normalizes the entered text with
    /// <c>FenbeVan.NumberText.Normalize</c> before delegating to MudBlazor's
    /// <see cref="DefaultConverter{T}"/>.
    /// </summary>
    public sealed class BeNumberConverter<T> : IConverter<T, string>, IReversibleConverter<T, string>, ICultureAwareConverter
    {
        private static CultureInfo Current() => BeCulture.Culture;
        // The element binds as a string; parsing uses the active culture's separator.
        public Func<CultureInfo> Culture
        {
            get => Current;
            // The setter is a no-op so a culture assigned by a text field cannot override the
            // active culture; the getter always returns the current one.
            set { } // ignored; the active culture is always used.
        }
        public Func<string>? Format
        {
            get => _inner.Format;
            set => _inner.Format = value;
        }
        public string Convert(T value) => _inner.Convert(value);
        /// <summary>
        /// The text is normalized with the active culture before parsing, so the inner converter
        /// sees separators it can read under that same culture.
        /// </summary>
        public T ConvertBack(string value) => _inner.ConvertBack(FenbeVan.NumberText.Normalize(value, Current()));
        /// <summary>
        /// The inner converter gets the method group, not a captured culture, so each conversion
        /// reads BeCulture.Culture at call time and follows culture switches without rebuilding the
        /// converter.
        /// </summary>
        readonly DefaultConverter<T> _inner = new() { Culture = Current };
    }

    public class BuildVersionOptions
    {
        public const string SectionName = "BuildVersionOptions";

        // Primary and fallback locations of the published version files.
        public string BaseUrl { get; set; } = "https://versions.example/be/be26/";
        public string FallbackBaseUrl { get; set; } = "https://mirror.example/versions/be/be26/";
        public string LatestVersionFile { get; set; } = "latest-version.txt";
        public string VersionHistoryFile { get; set; } = "versionhistory.md";

        /// <summary>
        /// Built from the primary location only; the fallback is not used for this link.
        /// </summary>
        public string VersionHistoryUrl => BaseUrl + VersionHistoryFile;
        public IEnumerable<string> BaseUrls
        {
            get
            {
                yield return BaseUrl;
                // The fallback is skipped when blank or identical to the primary, so no location
                // is tried twice.
                if (!string.IsNullOrWhiteSpace(FallbackBaseUrl) && FallbackBaseUrl != BaseUrl)
                    yield return FallbackBaseUrl;
            }
        }
        public int TimeoutSeconds { get; set; } = 8;
        public bool Enabled { get; set; } = true;
        public int CacheHours { get; set; } = 6;
    }
}
