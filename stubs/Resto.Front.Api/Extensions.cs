// Stand-in for the front-office program's plugin API: the edit session, the notifications and the
// log that the plugin uses.
using System;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Extensions
{
    /// <summary>
    /// Records changes to orders; IOperationService.SubmitChanges applies them.
    /// </summary>
    public interface IEditSession
    {
        void DeleteDiscount(IDiscountItem discountItem, IOrder order);

        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order);

        void ChangePaymentItemSum(decimal sum, decimal featuredSum, decimal maxSum, IPaymentItem paymentItem, IOrder order);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);

        void ChangePaymentItemCustomData(string customData, IPaymentItem paymentItem, IOrder order);
    }

    public interface INotificationService
    {
        /// <summary>
        /// Fires before the host prints a cheque for an order.
        /// </summary>
        IObservable<(IOrder, IOperationService, IViewManager)> BeforeDoCheque { get; }
    }

    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }
}
