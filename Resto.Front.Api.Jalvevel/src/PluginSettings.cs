/*
 * Holds the plugin's settings: service host, API key and whether the bonus value may be edited.
 */
namespace Resto.Front.Api.Jalvevel
{
    internal class PluginSettings : IPluginSettings
    {
        public string Host { get; set; }

        public string ApiKey { get; set; }

        public bool EditBonusValue { get; set; }
    }
}
