using System;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Nomenclature;

/// <summary>
/// A product category; a null parent puts it at the top.
/// </summary>
public class Category
{
    [JsonPropertyName("uuid")]
    public Guid Uuid { get; set; }

    [JsonPropertyName("parent_category_uuid")]
    public Guid? ParentCategoryUuid { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// A product with its sale price.
/// </summary>
public class Nomenclature
{
    [JsonPropertyName("uuid")]
    public Guid Uuid { get; set; }

    [JsonPropertyName("category_uuid")]
    public Guid? CategoryUuid { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("sale_price")]
    public decimal SalePrice { get; set; }
}
