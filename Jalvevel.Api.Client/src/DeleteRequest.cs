/*
 * Body that BonusDeleteAsync sends with an HTTP DELETE, keyed by external system and id.
 */
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client;

public class DeleteRequest
{
    [JsonPropertyName("external_system")]
    public string? ExternalSystem { get; set; }

    [JsonPropertyName("external_id")]
    public string? ExternalId { get; set; }
}
