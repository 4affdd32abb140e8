using System;

namespace Jalvevel.Api.Client;

/// <summary>
/// The client never throws this type; the plugin throws it for input that fails its checks.
/// </summary>
[Serializable]
public class JalvevelValidationException : Exception
{
    public JalvevelValidationException()
    {
    }

    public JalvevelValidationException(string message) : base(message)
    {
    }
}
