/*
 * Thrown for every non-404 failure status, keeping the numeric HTTP code in ResponseCode.
 */
using System;

namespace Jalvevel.Api.Client;

[Serializable]
public class JalvevelResponseException : Exception
{
    public int ResponseCode { get; private set; }

    public JalvevelResponseException(string message, int responseCode) 
        : base(message)
    {
        this.ResponseCode = responseCode;
    }
}
