/*
 * Result of GetAccountAsync; the account payload sits under JSON data.
 */
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client;

public class AccountResponse
{
    [JsonPropertyName("data")]
    public Models.Account.AccountResponseData? Data { get; set; }
}
