/*
 * Holds an account update as a JSON body, each property written under the key its JsonPropertyName
 * gives.
 */
using Jalvevel.Api.Client.Enums;
using System;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Account;

/// <summary>
/// Body for updating the account of Id.
/// </summary>
public class AccountUpdateRequest
{
    /// <summary>
    /// A long, so it reads 0, not null, when never set.
    /// </summary>
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }

    [JsonPropertyName("birthday")]
    public DateTime? Birthday { get; set; }

    [JsonPropertyName("gender")]
    public Gender? Gender { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// Both consent flags lack an unset state: left unassigned, each is false.
    /// </summary>
    [JsonPropertyName("consent_sms")]
    public bool ConsentSms { get; set; }

    [JsonPropertyName("consent_advertising")]
    public bool ConsentAdvertising { get; set; }
}
