/*
 * JSON body for CreateAccountAsync, carrying a new account's contact details, consents, gender,
 * birthday and optional referral code.
 */
using Jalvevel.Api.Client.Enums;
using System;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Account;

public class AccountCreateRequest
{
    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("refer_code")]
    public string? ReferCode { get; set; }

    /// <summary>
    /// Birthday and Gender are nullable so they can be left unset, while the two consent flags are
    /// plain bools that default to false.
    /// </summary>
    [JsonPropertyName("birthday")]
    public DateTime? Birthday { get; set; }

    [JsonPropertyName("consent_sms")]
    public bool ConsentSms { get; set; }

    [JsonPropertyName("consent_advertising")]
    public bool ConsentAdvertising { get; set; }

    [JsonPropertyName("gender")]
    public Gender? Gender { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
