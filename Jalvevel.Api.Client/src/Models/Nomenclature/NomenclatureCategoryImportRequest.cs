/*
 * Body for NomenclatureCategoryImportAsync, wrapping the category list under JSON categories.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Nomenclature;

public class NomenclatureCategoryImportRequest
{
    [JsonPropertyName("categories")]
    public IEnumerable<Category>? Categories { get; set; }
}
