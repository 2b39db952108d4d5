using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeComponents.Services;

/// <summary>Request body for a license key check.</summary>
public record LicenseCheckRequest(string Key);

/// <summary>Response from a license key check.</summary>
public record LicenseCheckResponse(
    bool   Success,
    string Company,
    string ExpireDateRaw,   // "dd.MM.yyyy" or ""
    string Error,
    string? Token);         // RS256 JWT
