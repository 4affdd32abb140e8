/*
 * Gets front API credentials by authenticating the plugin user with the PIN constant. When
 * authentication fails, it logs a warning and then rethrows.
 */
using System;

namespace Resto.Front.Api.Jalvevel
{
    internal static class OperationServiceExtensions
    {
        public const string PIN = "<plugin-user-pin>";

        public static Resto.Front.Api.Data.Security.ICredentials GetCredentials(this Resto.Front.Api.IOperationService operationService)
        {
            if (operationService == null) throw new ArgumentNullException(nameof(operationService));

            try
            {
                return operationService.AuthenticateByPin(PIN);
            }
            catch (Resto.Front.Api.Exceptions.AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                // A bare throw keeps the original exception and its stack trace, so the caller
                // still sees the failure after the log entry.
                throw;
            }
        }
    }
}
