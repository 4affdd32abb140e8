namespace Jalvevel.Api.Client.Enums
{
    /// <summary>
    /// Тип операции
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Списание
        /// </summary>
        Credit,

        /// <summary>
        /// Начисление
        /// </summary>
        Debit
    }
}
