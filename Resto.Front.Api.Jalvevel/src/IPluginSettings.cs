namespace Resto.Front.Api.Jalvevel
{
    /// <summary>
    /// Настройки плагина.
    /// </summary>
    internal interface IPluginSettings
    {
        /// <summary>
        /// Ключ API.
        /// </summary>
        string ApiKey { get; set; }

        /// <summary>
        /// Разрешено ли редактировать количество бонусов.
        /// </summary>
        bool EditBonusValue { get; set; }

        /// <summary>
        /// Хост.
        /// </summary>
        string Host { get; set; }
    }
}
