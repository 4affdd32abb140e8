/*
 * Maps one bonus unit's balance from API JSON, carrying the numeric balance together with the
 * server-formatted balance_str and balance_str_full strings.
 */
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client;

public class BonusUnitBalance
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("max_value")]
    public decimal? MaxValue { get; set; }

    [JsonPropertyName("is_main")]
    public bool IsMain { get; set; }

    [JsonPropertyName("with_goal")]
    public bool WithGoal { get; set; }

    [JsonPropertyName("icon_set_id")]
    public long? IconSetId { get; set; }

    [JsonPropertyName("money_ratio")]
    public int MoneyRatio { get; set; }

    [JsonPropertyName("balance")]
    public decimal Balance { get; set; }

    [JsonPropertyName("balance_str")]
    public string? BalanceStr { get; set; }

    [JsonPropertyName("balance_str_full")]
    public string? BalanceStrFull { get; set; }
}
