/*
 * Records one bonus operation for an order and payment type: its points, discount, accrual and
 * limit, its type and date, its processing and refund flags, and its customer.
 */
using System;

namespace Resto.Front.Api.Jalvevel
{
    [Serializable]
    public record Transaction
    {
        public bool IsRefunded { get; set; }
        public bool Processed { get; set; }
        public decimal PointsAccrual { get; set; }
        public Guid OrderId { get; set; }
        /// <summary>
        /// Nullable, so a transaction can exist without a specific payment item.
        /// </summary>
        public Guid? PaymentItemId { get; set; }
        public Guid PaymentTypeId { get; set; }
        public DateTime Date { get; set; }
        public TransactionType TransactionType { get; set; }
        public decimal Points { get; set; }
        public decimal Discount { get; set; }
        public decimal MaxPoints { get; set; }
        public Customer Customer { get; set; }
    }
}
