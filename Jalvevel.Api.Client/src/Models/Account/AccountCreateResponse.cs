using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Account;

/// <summary>
/// The account created by the service, under "data" of the create response.
/// </summary>
public class AccountCreateResponse
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }

    [JsonPropertyName("number")]
    public string? Number { get; set; }

    [JsonPropertyName("barcode")]
    public string? Barcode { get; set; }

    [JsonPropertyName("refer_code")]
    public string? ReferCode { get; set; }
}
