/*
 * Builds the plugin's service provider: the payment processor and settings as scoped services, the
 * view service as a singleton, and the Jalvevel client through AddJalvevelClient.
 */
using Microsoft.Extensions.DependencyInjection;
using Jalvevel.Api.Client;
using Resto.Front.Api.Jalvevel.Properties;
using Resto.Front.Api.Jalvevel.UI;
using System;

namespace Resto.Front.Api.Jalvevel
{
    internal static class ServiceConfiguration
    {
        public static IServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            _ = services
                .AddScoped<JalvevelPaymentProcessor>()
                .AddScoped<IPluginSettings, PluginSettings>(cfg =>
                {
                    // This factory reads the settings when the service is resolved, not when it is
                    // registered.
                    return new PluginSettings
                    {
                        ApiKey = Settings.Default.ApiKey,
                        Host = Settings.Default.Host,
                        EditBonusValue = Settings.Default.EditBonusValue
                    };
                })
                .AddSingleton<IJalvevelViewService, JalvevelViewService>()
                .AddJalvevel();

            return services.BuildServiceProvider();
        }
        private static IServiceCollection AddJalvevel(this IServiceCollection services)
        {
            // Host and key are read once, while ConfigureServices runs, so the client registration
            // gets the values as they were at that moment.
            var host = Settings.Default.Host;
            var key = Settings.Default.ApiKey;
            return services.AddJalvevelClient(host, key);
        }
    }
}
