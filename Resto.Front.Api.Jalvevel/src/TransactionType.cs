using System;

namespace Resto.Front.Api.Jalvevel
{
    /// <summary>
    /// Тип транзакции
    /// </summary>
    [Serializable]
    public enum TransactionType
    {
        /// <summary>
        /// Тип транзакции не установлен
        /// </summary>
        NotSet,

        /// <summary>
        /// Начисление
        /// </summary>
        Accrual,

        /// <summary>
        /// Списание
        /// </summary>
        Substract
    }
}
