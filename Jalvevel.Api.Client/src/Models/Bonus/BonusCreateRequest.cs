/*
 * Builds the body for BonusCreateAsync with the same fluent pattern as BonusCalculationRequest.
 * Create fixes the external id, account id and external system; Id and AccountId have private
 * setters, so Create is the only place they are set. Store, Operator and BonusProgram are set by
 * their Set methods, each replacing the prior value and returning this, and AddOrderPosition
 * appends one line per call.
 */
using Jalvevel.Api.Client.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Bonus;

public class BonusCreateRequest
{
    [JsonPropertyName("external_system")]
    public string? ExternalSystem { get; set; }

    [JsonPropertyName("id")]
    public string? Id { get; private set; }

    [JsonPropertyName("account_id")]
    public long AccountId { get; private set; }

    [JsonPropertyName("store")]
    public StoreRequest? Store { get; private set; }

    [JsonPropertyName("operator")]
    public OperatorRequest? Operator { get; private set; }

    [JsonPropertyName("bonus_program")]
    public BonusProgramCreateRequest? BonusProgram { get; private set; }

    [JsonPropertyName("positions")]
    public List<PositionRequest> Positions { get; private set; } = new List<PositionRequest>();

    /// <summary>
    /// externalId is written to the JSON id field; DeleteRequest carries the same external_system
    /// plus an external_id field.
    /// </summary>
    public static BonusCreateRequest Create(string externalId, long accountId, string externalSystem)
        => new BonusCreateRequest { AccountId = accountId, ExternalSystem = externalSystem, Id = externalId };

    public BonusCreateRequest SetStore(string id, string name)
    {
        Store = new StoreRequest { Id = id, Name = name };
        return this;
    }

    public void AddOrderPosition(Guid uuid, decimal price, decimal quantity)
    {
        Positions.Add(new PositionRequest { Price = price, Quantity = quantity, Uuid = uuid });
    }

    public BonusCreateRequest SetOperator(string id, string name)
    {
        Operator = new OperatorRequest { Id = id, Name = name };
        return this;
    }

    /// <summary>
    /// Both shortcuts pass withoutDiscount false and copy bonusValue unchanged with no sign or
    /// range check, e.g. SetDebitBonusProgram(150) sends operation Debit with bonus_value 150.
    /// </summary>
    public BonusCreateRequest SetCreditBonusProgram(decimal bonusValue)
    {
        return SetBonusProgram(OperationType.Credit, bonusValue, false);
    }

    public BonusCreateRequest SetDebitBonusProgram(decimal bonusValue)
    {
        return SetBonusProgram(OperationType.Debit, bonusValue, false);
    }

    public BonusCreateRequest SetBonusProgram(OperationType operationType, decimal bonusValue, bool withoutDiscount)
    {
        BonusProgram = new BonusProgramCreateRequest
        {
            OperationType = operationType,
            WithoutDiscount = withoutDiscount,
            BonusValue = bonusValue
        };
        return this;
    }
}

public class BonusProgramCreateRequest
{
    [JsonPropertyName("operation_type")]
    public OperationType OperationType { get; set; }

    [JsonPropertyName("bonus_value")]
    public decimal BonusValue { get; set; }

    [JsonPropertyName("without_discount")]
    public bool WithoutDiscount { get; set; }
}
