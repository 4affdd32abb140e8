namespace Jalvevel.Api.Client.Enums
{
    /// <summary>
    /// Пол
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Мужской
        /// </summary>
        M,

        /// <summary>
        /// Женский
        /// </summary>
        F,
    }
}
