/*
 * Response models for BonusCalculateAsync: the receipt-level discount, per-line prices after
 * discount, and the bonus program outcome with its balance and balance after.
 */
using Jalvevel.Api.Client.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Bonus;

public class BonusCalculationResponse
{
    [JsonPropertyName("receipt_discount")]
    public decimal ReceiptDiscount { get; set; }

    /// <summary>
    /// Stays null when the JSON has no positions field, as does BonusProgram, so check before
    /// iterating.
    /// </summary>
    [JsonPropertyName("positions")]
    public List<PositionResponse>? Positions { get; set; }

    [JsonPropertyName("bonus_program")]
    public BonusProgramResponse? BonusProgram { get; set; }
}

public class PositionResponse
{
    /// <summary>
    /// Uses the same uuid JSON field as PositionRequest, the key under which request lines are
    /// sent.
    /// </summary>
    [JsonPropertyName("uuid")]
    public Guid Uuid { get; set; }

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    [JsonPropertyName("quantity")]
    public decimal Quantity { get; set; }

    [JsonPropertyName("discounted_price")]
    public decimal DiscountedPrice { get; set; }

    [JsonPropertyName("discount_percent")]
    public decimal DiscountPercent { get; set; }
}

public class BonusProgramResponse
{
    [JsonPropertyName("operation_type")]
    public OperationType OperationType { get; set; }

    [JsonPropertyName("balance")]
    public decimal Balance { get; set; }

    [JsonPropertyName("balance_after")]
    public decimal BalanceAfter { get; set; }

    [JsonPropertyName("bonus_value")]
    public decimal BonusValue { get; set; }
}
