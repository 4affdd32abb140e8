using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Bonus;

/// <summary>
/// The store where the sale takes place.
/// </summary>
public class StoreRequest
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// The cashier or waiter who makes the sale.
/// </summary>
public class OperatorRequest
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}
