// Stand-in for the front-office program itself: a small in-memory host that implements the plugin
// API, so that the plugin's code runs on it in tests and in the example.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    /// <summary>
    /// Implements the host's operations, notifications and log in memory. Install points
    /// PluginContext at this host. PrintCheque pushes the order to BeforeDoCheque subscribers. Edit
    /// sessions only queue changes, which SubmitChanges then runs in the order they were recorded.
    /// Notifications, error messages and log lines all go into Messages as text. Orders are matched
    /// by Id through Find, which throws unless exactly one stored order has that Id.
    /// </summary>
    public class InMemoryHost : IOperationService, INotificationService, ILog
    {
        private readonly Subject<(IOrder, IOperationService, IViewManager)> _beforeDoCheque = new Subject<(IOrder, IOperationService, IViewManager)>();

        public List<Order> Orders { get; } = new List<Order>();

        public List<ProductGroup> ProductGroups { get; } = new List<ProductGroup>();

        public List<Product> Products { get; } = new List<Product>();

        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();

        public List<PointOfSale> PointsOfSale { get; } = new List<PointOfSale>();

        public Restaurant Restaurant { get; set; }

        public Terminal Terminal { get; set; } = new Terminal { Id = Guid.NewGuid(), Name = "Terminal" };

        /// <summary>
        /// Users who can sign in, by PIN.
        /// </summary>
        public Dictionary<string, User> UsersByPin { get; } = new Dictionary<string, User>();

        public Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> MenuButtons { get; } = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();

        /// <summary>
        /// Notifications, error messages and log lines, each with its kind in front.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        public IObservable<(IOrder, IOperationService, IViewManager)> BeforeDoCheque => _beforeDoCheque;

        /// <summary>
        /// Sets PluginContext to this host, as the host does before it creates the plugin.
        /// </summary>
        public InMemoryHost Install()
        {
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            return this;
        }

        /// <summary>
        /// What the host does before it prints the order's cheque.
        /// </summary>
        public void PrintCheque(Order order, IViewManager viewManager) => _beforeDoCheque.OnNext((order, this, viewManager));

        public void PressMenuButton(string caption, IViewManager viewManager) => MenuButtons[caption]((viewManager, null));

        public IOrder GetOrderById(Guid orderId) => Orders.Single(o => o.Id == orderId);

        public void AddNotificationMessage(string message, string source, TimeSpan timeout = default) => Messages.Add($"Notification [{source}]: {message}");

        public void AddErrorMessage(string message, string source, TimeSpan timeout = default) => Messages.Add($"Error message [{source}]: {message}");

        public void Info(string message) => Messages.Add("Info: " + message);

        public void Warn(string message) => Messages.Add("Warn: " + message);

        public void Error(string message) => Messages.Add("Error: " + message);

        public ICredentials AuthenticateByPin(string pin)
        {
            if (pin == null || !UsersByPin.TryGetValue(pin, out var user))
                throw new AuthenticationException("Unknown PIN.");
            return new Credentials { User = user };
        }

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession session)
        {
            foreach (var change in ((EditSession)session).Changes)
                change(this);
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes() => DiscountTypes;

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
            => Find(order).PaymentItems.RemoveAll(p => p.Id == paymentItem.Id);

        public IReadOnlyList<IPointOfSale> GetHostTerminalPointsOfSale() => PointsOfSale;

        public IRestaurant GetHostRestaurant() => Restaurant;

        public ITerminal GetHostTerminal() => Terminal;

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            var stored = Find(order);
            if (stored.Locked)
                throw new EntityAlreadyInUseException($"Order {order.Id} is in use.");
            lock (stored.ExternalData)
                stored.ExternalData[key] = value;
        }

        /// <summary>
        /// Locks the data as AddOrderExternalData does, since the plugin writes it from a worker thread.
        /// </summary>
        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            var data = Find(order).ExternalData;
            lock (data)
                return data.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// This host holds no licence for any plugin module, so every registration is refused.
        /// </summary>
        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool isExternal)
            => throw new LicenseRestrictionException($"Payment system '{paymentProcessor.PaymentSystemKey}' is not licensed.");

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> action)
        {
            MenuButtons.Add(caption, action);
            return Disposable.Create(() => MenuButtons.Remove(caption));
        }

        public IReadOnlyList<IProductGroup> GetProductGroups() => ProductGroups;

        public IProductGroup TryGetParentByProductGroup(IProductGroup productGroup) => ((ProductGroup)productGroup).Parent;

        public IReadOnlyList<IProduct> GetActiveProducts() => Products;

        public IProductGroup TryGetParentByProduct(IProduct product) => ((Product)product).Parent;

        internal Order Find(IOrder order) => (Order)GetOrderById(order.Id);

        private sealed class Credentials : ICredentials
        {
            public User User;
        }
    }

    /// <summary>
    /// Records the changes in order; SubmitChanges applies them to the host's orders.
    /// </summary>
    internal sealed class EditSession : IEditSession
    {
        public List<Action<InMemoryHost>> Changes { get; } = new List<Action<InMemoryHost>>();

        public void DeleteDiscount(IDiscountItem discountItem, IOrder order)
            => Changes.Add(host => host.Find(order).DiscountItems.Remove((DiscountItem)discountItem));

        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order)
            => Changes.Add(host => host.Find(order).DiscountItems.Add(new DiscountItem { DiscountType = discountType, Sum = sum }));

        public void ChangePaymentItemSum(decimal sum, decimal featuredSum, decimal maxSum, IPaymentItem paymentItem, IOrder order)
            => Changes.Add(host => Payment(host, paymentItem, order).Sum = sum);

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order)
            => Changes.Add(host => host.Find(order).ExternalData[key] = value);

        public void ChangePaymentItemCustomData(string customData, IPaymentItem paymentItem, IOrder order)
            => Changes.Add(host => Payment(host, paymentItem, order).CustomData = customData);

        private static PaymentItem Payment(InMemoryHost host, IPaymentItem paymentItem, IOrder order)
            => host.Find(order).PaymentItems.Single(p => p.Id == paymentItem.Id);
    }
}
