using System;
using Jalvevel.Api.Client.Models.Bonus;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Jalvevel
{
    internal static class JalvevelExtension
    {
        public static BonusCalculationRequest AddOrderPositions(this BonusCalculationRequest request, Guid orderId)
        {
            // Every item of the order is cast to IOrderProductItem; an item of any other kind
            // makes the cast throw InvalidCastException.
            foreach (var x in PluginContext.Operations.GetOrderById(orderId).Items)
            {
                var s = (Resto.Front.Api.Data.Orders.IOrderProductItem)x;
                // Each order line adds one position with its product id, price and amount, in
                // order-item order.
                request.AddOrderPosition(s.Product.Id, s.Price, s.Amount);
            }

            // Returns the same request so calls can be chained.
            return request;
        }

        /// <summary>
        /// Same line-by-line mapping as the calculation overload, applied to a bonus creation
        /// request.
        /// </summary>
        public static BonusCreateRequest AddOrderPositions(this BonusCreateRequest request, Guid orderId)
        {
            foreach (var x in PluginContext.Operations.GetOrderById(orderId).Items)
            {
                var s = (Resto.Front.Api.Data.Orders.IOrderProductItem)x;
                request.AddOrderPosition(s.Product.Id, s.Price, s.Amount);
            }

            return request;
        }
    }
}
