/*
 * Body for NomenclatureImportAsync, wrapping the item list under JSON nomenclatures.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Jalvevel.Api.Client.Models.Nomenclature;

public class NomenclatureImportRequest
{
    [JsonPropertyName("nomenclatures")]
    public IEnumerable<Nomenclature>? Nomenclatures { get; set; }
}
