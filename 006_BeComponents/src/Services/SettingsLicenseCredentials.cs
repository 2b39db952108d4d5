/*
 * Exposes the license key, company and password kept in ISettingsService as ILicenseCredentials,
 * reading each value from settings on every access.
 */
namespace BeComponents.Services;

/// <summary>
/// Implements ILicenseCredentials by delegating to ISettingsService.
/// </summary>
public sealed class SettingsLicenseCredentials : ILicenseCredentials
{
    private readonly ISettingsService _settings;

    public SettingsLicenseCredentials(ISettingsService settings)
    {
        _settings = settings;
    }

    public string? Key     => _settings.LicenseKey;
    public string? Company => _settings.LicenseCompany;
    public string? Password => _settings.LicensePassword;

    // Settings are already loaded — no async init needed.
    public Task LoadAsync() => Task.CompletedTask;

    /// <summary>
    /// Awaits the three saves in order, so a save that throws stops the later ones from running.
    /// </summary>
    public async Task SaveAsync(string? key, string? company, string? password)
    {
        await _settings.SaveLicenseKeyAsync(key);
        await _settings.SaveLicenseCompanyAsync(company);
        await _settings.SaveLicensePasswordAsync(password);
    }
}
