/*
 * Implements the settings interface on top of MAUI Preferences. Each property reads the stored
 * value on every access and falls back to a default when the key was never saved. Each save method
 * writes at once and returns a completed task. Only the field-id, limit-id, compare-navigation and
 * update-check savers raise Changed. The license fields are plain preference entries that the
 * license service reads during each validation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BeComponents.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace AltaVex.Maui.Services;

public sealed class MauiSettingsService : ISettingsService
{
    /// <summary>
    /// These strings are the stored preference names. Renaming one makes earlier saved values
    /// unreachable, and reads then return the default.
    /// </summary>
    private const string LicenseKeyKey = "LicenseKey";
    private const string LicenseCompanyKey = "LicenseCompany";
    private const string LicensePasswordKey = "LicensePassword";
    private const string LicenseExpiryKey = "LicenseExpiry";
    private const string LoadMostRecentKey = "UI_LoadMostRecentOnStartup";
    private const string ShowFieldIdsKey = "UI_ShowFieldIds";
    private const string ShowLimitIdsKey = "UI_ShowLimitIds";
    private const string ShowCurrentPageKey = "UI_ShowCurrentPage";
    private const string ShowCompareNavKey = "UI_ShowCompareNav";
    private const string CompareExcelPathKey = "Compare_ExcelPath";
    private const string MultiExpandKey = "UI_MultiExpand";
    private const string WinShowAsTableKey = "UI_WinShowAsTable";
    private const string VentShowAsTableKey = "UI_VentShowAsTable";
    private const string OpaqueShowAsTableKey = "UI_OpaqueShowAsTable";
    private const string HeatGainsShowAsTableKey = "UI_HeatGainsShowAsTable";
    private const string LightingShowAsTableKey = "UI_LightingShowAsTable";
    private const string PrettyFormatXmlKey = "UI_PrettyFormatXml";
    private const string CheckUpdatesKey = "UI_CheckForUpdatesOnStartup";
    private const string NotifiedUpdateKey = "UI_LastNotifiedUpdateVersion";

    /// <summary>
    /// Editing is always allowed here, and file fallback is fixed at false, so the matching save
    /// method does nothing.
    /// </summary>
    public bool IsEditable => true;
    public bool ForceFileFallback => false;
    /// <summary>
    /// Loading the most recent project, pretty XML formatting and the startup update check default
    /// to true; every other flag defaults to false.
    /// </summary>
    public bool LoadMostRecentOnStartup => Preferences.Default.Get(LoadMostRecentKey, true);
    public bool ShowFieldIds => Preferences.Default.Get(ShowFieldIdsKey, false);
    public bool ShowLimitIds => Preferences.Default.Get(ShowLimitIdsKey, false);
    /// <summary>
    /// Only four savers raise this event. Listeners are not told when the other settings change and
    /// must read them again themselves.
    /// </summary>
    public event Action? Changed;
    public bool ShowCurrentPage => Preferences.Default.Get(ShowCurrentPageKey, false);
    public bool ShowCompareNav => Preferences.Default.Get(ShowCompareNavKey, false);
    public bool MultiExpand => Preferences.Default.Get(MultiExpandKey, false);
    public bool WinShowAsTable => Preferences.Default.Get(WinShowAsTableKey, false);
    public bool VentShowAsTable => Preferences.Default.Get(VentShowAsTableKey, false);
    public bool OpaqueShowAsTable => Preferences.Default.Get(OpaqueShowAsTableKey, false);
    public bool HeatGainsShowAsTable => Preferences.Default.Get(HeatGainsShowAsTableKey, false);
    public bool LightingShowAsTable => Preferences.Default.Get(LightingShowAsTableKey, false);
    public bool PrettyFormatXml => Preferences.Default.Get(PrettyFormatXmlKey, true);
    public bool CheckForUpdatesOnStartup => Preferences.Default.Get(CheckUpdatesKey, true);
    /// <summary>
    /// Returns an empty string until a version has been saved.
    /// </summary>
    public string LastNotifiedUpdateVersion => Preferences.Default.Get(NotifiedUpdateKey, "");

    public Task SaveForceFileFallbackAsync(bool value) => Task.CompletedTask;

    public Task SaveLoadMostRecentOnStartupAsync(bool value)
    {
        // Saved without raising Changed.
        Preferences.Default.Set(LoadMostRecentKey, value);
        return Task.CompletedTask;
    }

    public Task SaveShowFieldIdsAsync(bool value)
    {
        Preferences.Default.Set(ShowFieldIdsKey, value);
        // Raised after the write, so handlers already read the new value.
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public Task SaveShowLimitIdsAsync(bool value)
    {
        Preferences.Default.Set(ShowLimitIdsKey, value);
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public Task SaveShowCurrentPageAsync(bool value)
    {
        Preferences.Default.Set(ShowCurrentPageKey, value);
        return Task.CompletedTask;
    }

    public Task SaveShowCompareNavAsync(bool value)
    {
        Preferences.Default.Set(ShowCompareNavKey, value);
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns an empty string when nothing is stored. The license service treats a blank key as no
    /// key.
    /// </summary>
    public string? LicenseKey => Preferences.Default.Get(LicenseKeyKey, "");

    public Task SaveLicenseKeyAsync(string? key)
    {
        Preferences.Default.Set(LicenseKeyKey, key);
        return Task.CompletedTask;
    }

    public string LicenseCompany => Preferences.Default.Get(LicenseCompanyKey, "");
    public string LicensePassword => Preferences.Default.Get(LicensePasswordKey, "");
    public string LicenseExpiry => Preferences.Default.Get(LicenseExpiryKey, "");

    /// <summary>
    /// Company, password and expiry are saved without raising Changed, so the license state is only
    /// updated when the license service runs its next check.
    /// </summary>
    public Task SaveLicenseCompanyAsync(string value) { Preferences.Default.Set(LicenseCompanyKey, value); return Task.CompletedTask; }
    public Task SaveLicensePasswordAsync(string value) { Preferences.Default.Set(LicensePasswordKey, value); return Task.CompletedTask; }
    public Task SaveLicenseExpiryAsync(string value) { Preferences.Default.Set(LicenseExpiryKey, value); return Task.CompletedTask; }

    public Task SaveMultiExpandAsync(bool value)
    {
        Preferences.Default.Set(MultiExpandKey, value);
        return Task.CompletedTask;
    }

    public Task SaveWinShowAsTableAsync(bool value)
    {
        Preferences.Default.Set(WinShowAsTableKey, value);
        return Task.CompletedTask;
    }

    public Task SaveVentShowAsTableAsync(bool value)
    {
        Preferences.Default.Set(VentShowAsTableKey, value);
        return Task.CompletedTask;
    }

    public Task SaveOpaqueShowAsTableAsync(bool value)
    {
        Preferences.Default.Set(OpaqueShowAsTableKey, value);
        return Task.CompletedTask;
    }

    public Task SaveHeatGainsShowAsTableAsync(bool value)
    {
        Preferences.Default.Set(HeatGainsShowAsTableKey, value);
        return Task.CompletedTask;
    }

    public Task SaveLightingShowAsTableAsync(bool value)
    {
        Preferences.Default.Set(LightingShowAsTableKey, value);
        return Task.CompletedTask;
    }

    public Task SavePrettyFormatXmlAsync(bool value)
    {
        Preferences.Default.Set(PrettyFormatXmlKey, value);
        return Task.CompletedTask;
    }

    public Task SaveCheckForUpdatesOnStartupAsync(bool value)
    {
        Preferences.Default.Set(CheckUpdatesKey, value);
        Changed?.Invoke();
        return Task.CompletedTask;
    }

    public Task SaveLastNotifiedUpdateVersionAsync(string value)
    {
        // A null value is stored as an empty string, matching the getter's default.
        Preferences.Default.Set(NotifiedUpdateKey, value ?? "");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Empty when no reference file has been chosen.
    /// </summary>
    public string CompareExcelPath => Preferences.Default.Get(CompareExcelPathKey, "");

    public Task SaveCompareExcelPathAsync(string path)
    {
        Preferences.Default.Set(CompareExcelPathKey, path);
        return Task.CompletedTask;
    }

    // ---------------------------------------------- interactive Excel file (native UI — MAUI only)
    public async Task<string?> PickExcelFileAsync()
    {
        // Windows filters need extensions with a leading dot, while macOS and Mac Catalyst take
        // them without one. No other platform is listed.
        var opts = new PickOptions
        {
            PickerTitle = "Select Excel reference file",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.WinUI, new[] { ".xlsx", ".xls" } },
                { DevicePlatform.macOS, new[] { "xlsx", "xls" } },
                { DevicePlatform.MacCatalyst, new[] { "xlsx", "xls" } }
            })
        };
        var result = await FilePicker.Default.PickAsync(opts);
        // A cancelled pick gives a null result, so the method returns null; the chosen path is not
        // saved here.
        return result?.FullPath;
    }
}
