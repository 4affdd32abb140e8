using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client;

/// <summary>
/// A segment the account belongs to.
/// </summary>
public class Segment
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// The user behind the account.
/// </summary>
public class DataUser
{
    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }
}

/// <summary>
/// The account that referred this one.
/// </summary>
public class ReferrerAccount
{
    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }
}

/// <summary>
/// An expiry of bonus points; nothing reads its fields.
/// </summary>
public class ExpireBonusScore
{
}
