/*
 * Supplies fixed values in place of stored settings. Every getter returns a constant, and no Save
 * method stores anything, so a read after a save still returns the same constant. IsEditable is
 * false, and most flags read false and text values empty, while CheckForUpdatesOnStartup and
 * PrettyFormatXml read true.
 */
namespace BeComponents.Services;

public sealed class NullSettingsService : ISettingsService
{
	public bool IsEditable => false;
	public bool ForceFileFallback => false;
	public Task SaveForceFileFallbackAsync(bool value) => Task.CompletedTask;
	public string LicenseKey => string.Empty;
	public Task SaveLicenseKeyAsync(string key) => Task.CompletedTask;
	public string LicenseCompany => string.Empty;
	public Task SaveLicenseCompanyAsync(string value) => Task.CompletedTask;
	public string LicensePassword => string.Empty;
	public Task SaveLicensePasswordAsync(string value) => Task.CompletedTask;
	public string LicenseExpiry => string.Empty;
	public Task SaveLicenseExpiryAsync(string value) => Task.CompletedTask;
	public bool LoadMostRecentOnStartup => false;
	public Task SaveLoadMostRecentOnStartupAsync(bool value) => Task.CompletedTask;
	public bool ShowFieldIds => false;
	/// <summary>
	/// Raises Changed even though ShowFieldIds stays false, so Changed subscribers still run after
	/// this save while the value they read is unchanged.
	/// </summary>
	public Task SaveShowFieldIdsAsync(bool value) { Changed?.Invoke(); return Task.CompletedTask; }
	public bool ShowLimitIds => false;
	/// <summary>
	/// Same as SaveShowFieldIdsAsync: Changed fires and ShowLimitIds remains false.
	/// </summary>
	public Task SaveShowLimitIdsAsync(bool value) { Changed?.Invoke(); return Task.CompletedTask; }
	public event Action? Changed;
	public bool CheckForUpdatesOnStartup => true;
	public Task SaveCheckForUpdatesOnStartupAsync(bool value) => Task.CompletedTask;
	public string LastNotifiedUpdateVersion => string.Empty;
	public Task SaveLastNotifiedUpdateVersionAsync(string value) => Task.CompletedTask;
	public bool ShowCurrentPage => false;
	public Task SaveShowCurrentPageAsync(bool value) => Task.CompletedTask;
	public bool ShowCompareNav => false;
	public Task SaveShowCompareNavAsync(bool value) => Task.CompletedTask;
	public bool MultiExpand => false;
	public Task SaveMultiExpandAsync(bool value) => Task.CompletedTask;
	public bool WinShowAsTable => false;
	public Task SaveWinShowAsTableAsync(bool value) => Task.CompletedTask;
	public bool VentShowAsTable => false;
	public Task SaveVentShowAsTableAsync(bool value) => Task.CompletedTask;
	public bool OpaqueShowAsTable => false;
	public Task SaveOpaqueShowAsTableAsync(bool value) => Task.CompletedTask;
	public bool HeatGainsShowAsTable => false;
	public Task SaveHeatGainsShowAsTableAsync(bool value) => Task.CompletedTask;
	public bool LightingShowAsTable => false;
	public Task SaveLightingShowAsTableAsync(bool value) => Task.CompletedTask;
	public bool PrettyFormatXml => true;
	public Task SavePrettyFormatXmlAsync(bool value) => Task.CompletedTask;
	public string CompareExcelPath => "";
	public Task SaveCompareExcelPathAsync(string path) => Task.CompletedTask;
	/// <summary>
	/// Always yields null, as if no file had been picked.
	/// </summary>
	public Task<string?> PickExcelFileAsync() => Task.FromResult<string?>(null);
}
