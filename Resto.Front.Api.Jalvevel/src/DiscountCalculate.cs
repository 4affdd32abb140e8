/*
 * Carries the decimal figures of one bonus calculation: order amount, customer balance, maximum
 * points, discount and points accrual.
 */
using System;

namespace Resto.Front.Api.Jalvevel
{
    [Serializable]
    public record  DiscountCalculate
    {
        public decimal MaxPoints { get; set; }

        public decimal OrderAmount { get; set; }

        public decimal Balance { get; set; }

        public decimal Discount { get; set; }

        public decimal PointsAccrual { get; set; }
    }
}
