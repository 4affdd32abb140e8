/*
 * One receipt line in bonus requests, holding uuid, price and quantity as AddOrderPosition fills
 * them.
 */
using System;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Bonus;

public class PositionRequest
{
    [JsonPropertyName("uuid")]
    public Guid Uuid { get; set; }

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    [JsonPropertyName("quantity")]
    public decimal Quantity { get; set; }
}
