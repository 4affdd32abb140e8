using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Account;

/// <summary>
/// The updated account, under "data" of the update response.
/// </summary>
public class AccountUpdateResponse
{
    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }
}
