/*
 * Thrown for HTTP 404; carries only the message, no status code.
 */
using System;

namespace Jalvevel.Api.Client;


[Serializable]
public class JalvevelNotFoundException : Exception
{
    public JalvevelNotFoundException(string message) : base(message) { }
}
