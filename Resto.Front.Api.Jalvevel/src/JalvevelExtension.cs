/*
 * Fills bonus calculation and bonus creation requests with the product lines of an order. The
 * order is looked up by id through PluginContext.Operations, and each product item adds its
 * product id, price and amount through AddOrderPosition. Both methods hand back the same request,
 * so calls can be chained.
 */
using System;
using Jalvevel.Api.Client.Models.Bonus;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Jalvevel
{
    internal static class JalvevelExtension
    {
        public static BonusCalculationRequest AddOrderPositions(this BonusCalculationRequest request, Guid orderId)
        {
            // Only the product items of the order are sent; an item of any other kind is skipped.
            foreach (var item in PluginContext.Operations.GetOrderById(orderId).Items)
            {
                if (!(item is IOrderProductItem productItem))
                    continue;
                request.AddOrderPosition(productItem.Product.Id, productItem.Price, productItem.Amount);
            }

            return request;
        }

        public static BonusCreateRequest AddOrderPositions(this BonusCreateRequest request, Guid orderId)
        {
            // The filter matches the calculation overload, so both kinds of request carry the same
            // positions for one order.
            foreach (var item in PluginContext.Operations.GetOrderById(orderId).Items)
            {
                if (!(item is IOrderProductItem productItem))
                    continue;
                request.AddOrderPosition(productItem.Product.Id, productItem.Price, productItem.Amount);
            }

            return request;
        }
    }
}
