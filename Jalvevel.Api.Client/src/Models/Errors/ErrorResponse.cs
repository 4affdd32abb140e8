/*
 * Error body shape parsed when a call returns a failure status.
 */
using System.Collections.Generic;

namespace Jalvevel.Api.Client.Models.Errors;

internal class ErrorResponse
{
    public Dictionary<string, string[]>? Validation { get; set; }

    public string? Message { get; set; }
}
