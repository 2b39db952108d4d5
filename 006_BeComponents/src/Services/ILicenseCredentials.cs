namespace BeComponents.Services;

/// <summary>
/// Platform abstraction over where the license credentials are stored:
/// localStorage in the browser, encrypted config file on desktop.
/// All methods are async because desktop credential access may involve
/// DPAPI encrypt/decrypt and a file write.
/// </summary>
public interface ILicenseCredentials
{
    /// <summary>
    /// Values are only meaningful after LoadAsync has completed.
    /// </summary>
    string Key     { get; }
    string Company { get; }
    string Password { get; }
    Task LoadAsync();
    /// <summary>
    /// Persists all three credentials together, because the password belongs to a specific key.
    /// </summary>
    Task SaveAsync(string key, string company, string password);
}
