using System.Net.Http;

namespace BeComponents.Services;

/// <summary>Claim fields extracted from JWT payload: Company, ExpireDate, iat, exp.</summary>
record LicenseJwtClaims(string Company, string ExpireDateRaw, long Iat, long Exp);
