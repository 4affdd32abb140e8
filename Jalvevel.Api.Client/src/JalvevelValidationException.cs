using System;

namespace Jalvevel.Api.Client;

/// <summary>
/// Nothing in the client shown here throws this type.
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
