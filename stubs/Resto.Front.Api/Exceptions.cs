// Stand-in for the front-office program's plugin API: the exceptions that the plugin throws or
// catches.
using System;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>
    /// Thrown by a payment processor to cancel the payment action without an error.
    /// </summary>
    public class PaymentActionCancelledException : Exception
    {
    }

    /// <summary>
    /// Thrown by a payment processor when the payment action fails; the host shows the message.
    /// </summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }

    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message)
        {
        }
    }

    public class PaymentSystemRegistrationException : Exception
    {
        public PaymentSystemRegistrationException(string message) : base(message)
        {
        }
    }

    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message) : base(message)
        {
        }
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
