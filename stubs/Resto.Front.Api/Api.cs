// Stand-in for the front-office program's plugin API: the entry points that the plugin calls,
// declared as the plugin's files use them. InMemory/InMemoryHost.cs implements them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>
    /// Set by the host before it creates the plugin.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; internal set; }

        public static INotificationService Notifications { get; internal set; }

        public static ILog Log { get; internal set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IReceiptPrinter
    {
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);

        void AddNotificationMessage(string message, string source, TimeSpan timeout = default);

        void AddErrorMessage(string message, string source, TimeSpan timeout = default);

        /// <summary>
        /// Throws AuthenticationException for an unknown PIN.
        /// </summary>
        ICredentials AuthenticateByPin(string pin);

        IEditSession CreateEditSession();

        void SubmitChanges(ICredentials credentials, IEditSession session);

        IReadOnlyList<IDiscountType> GetDiscountTypes();

        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);

        IReadOnlyList<IPointOfSale> GetHostTerminalPointsOfSale();

        IRestaurant GetHostRestaurant();

        ITerminal GetHostTerminal();

        /// <summary>
        /// Throws EntityAlreadyInUseException while the order is locked.
        /// </summary>
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);

        string TryGetOrderExternalDataByKey(IOrder order, string key);

        /// <summary>
        /// Checks the licence module of the plugin; throws LicenseRestrictionException when it is
        /// not licensed.
        /// </summary>
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isExternal);

        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> action);

        IReadOnlyList<IProductGroup> GetProductGroups();

        IProductGroup TryGetParentByProductGroup(IProductGroup productGroup);

        IReadOnlyList<IProduct> GetActiveProducts();

        IProductGroup TryGetParentByProduct(IProduct product);
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }

        string PaymentSystemName { get; }

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }
}
