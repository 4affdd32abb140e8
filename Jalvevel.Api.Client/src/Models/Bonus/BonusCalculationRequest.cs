/*
 * Builds the body for BonusCalculateAsync through a small fluent API. Create sets the account id
 * and external system; Store, BonusProgram and Positions have private setters, so callers fill
 * them only through the Set methods and AddOrderPosition. Each Set method replaces the previous
 * value and returns the same instance for chaining, while AddOrderPosition returns nothing and
 * appends one line per call.
 */
using Jalvevel.Api.Client.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Bonus;

public class BonusCalculationRequest
{
    [JsonPropertyName("external_system")]
    public string? ExternalSystem { get; set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; set; }

    [JsonPropertyName("store")]
    public StoreRequest? Store { get; private set; }

    [JsonPropertyName("bonus_program")]
    public BonusProgramRequest? BonusProgram { get; private set; }

    /// <summary>
    /// Starts empty; each AddOrderPosition call appends a line, and a repeated uuid is appended
    /// as-is.
    /// </summary>
    [JsonPropertyName("positions")]
    public ICollection<PositionRequest> Positions { get; private set; } = new List<PositionRequest>();

    public static BonusCalculationRequest Create(long accountId, string externalSystem)
        => new BonusCalculationRequest { AccountId = accountId, ExternalSystem = externalSystem };

    public BonusCalculationRequest SetCreditBonusProgram()
    {
        BonusProgram = new BonusProgramRequest { OperationType = OperationType.Credit, WithoutDiscount = false };
        return this;
    }

    public BonusCalculationRequest SetDebitBonusProgram()
    {
        BonusProgram = new BonusProgramRequest { OperationType = OperationType.Debit, WithoutDiscount = false };
        return this;
    }

    /// <summary>
    /// Unlike the Credit and Debit shortcuts, which send without_discount false, this overload
    /// defaults withoutDiscount to true.
    /// </summary>
    public BonusCalculationRequest SetBonusProgram(OperationType operationType, bool withoutDiscount = true)
    {
        BonusProgram = new BonusProgramRequest { OperationType = operationType, WithoutDiscount = withoutDiscount };
        return this;
    }

    public BonusCalculationRequest SetStore(string id, string name)
    {
        Store = new StoreRequest { Id = id, Name = name };
        return this;
    }

    public void AddOrderPosition(Guid uuid, decimal price, decimal quantity)
    {
        Positions.Add(new PositionRequest { Price = price, Quantity = quantity, Uuid = uuid });
    }
}

public class BonusProgramRequest
{
    [JsonPropertyName("operation_type")]
    public OperationType OperationType { get; set; }

    [JsonPropertyName("without_discount")]
    public bool WithoutDiscount { get; set; }
}
