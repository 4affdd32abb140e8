using System;
using System.Diagnostics;
using System.Threading;
using Jalvevel.Api.Client;
using Jalvevel.Api.Client.Models.Account;
using Jalvevel.Api.Client.Models.Bonus;
using LoyaltyService;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.Jalvevel;
using Resto.Front.Api.Jalvevel.UI;
using Resto.Front.Api.UI;

namespace Jalvevel.Tests
{
    /// <summary>
    /// The plugin's payment processor on the in-memory host and the loyalty service stand-in, built
    /// as ServiceConfiguration hands its parts on: the host's licence check refuses
    /// RegisterPaymentSystem, so the processor is made here.
    /// </summary>
    internal sealed class PluginHarness : IDisposable
    {
        public const string Key = "plugin-test-key";

        public PluginHarness(bool withBonusDiscountType = true)
        {
            Host.UsersByPin[OperationServiceExtensions.PIN] = new User { Name = "Plugin" };
            Host.PointsOfSale.Add(new PointOfSale { Name = "Hall" });
            if (withBonusDiscountType)
                Host.DiscountTypes.Add(BonusDiscount);
            Order.ProductItems.Add(new OrderProductItem { Product = new Product { Name = "Soup" }, Price = 100m, Amount = 2m });
            Order.ProductItems.Add(new OrderProductItem { Product = new Product { Name = "Tea" }, Price = 50m, Amount = 1m });
            Order.PaymentItems.Add(Payment);
            Host.Orders.Add(Order);
            Host.Install();
            Client = ClientTests.CreateClient(Server.BaseAddress, Key);
            Processor = new JalvevelPaymentProcessor(Client, Forms, new PluginSettings { EditBonusValue = true });
        }

        public LoyaltyServer Server { get; } = LoyaltyServer.StartOnFreePort(Key);

        public InMemoryHost Host { get; } = new InMemoryHost();

        public IJalvevelClient Client { get; }

        public CashierForms Forms { get; } = new CashierForms();

        public ViewManager Screen { get; } = new ViewManager();

        public JalvevelPaymentProcessor Processor { get; }

        public DiscountType BonusDiscount { get; } = new DiscountType { Name = "Бонусы Jalvevel" };

        public User Cashier { get; } = new User { Name = "Cashier" };

        public Order Order { get; } = new Order();

        public PaymentItem Payment { get; } = new PaymentItem { Type = new PaymentType() };

        public void Dispose()
        {
            Processor.Dispose();
            Server.Dispose();
        }

        /// <summary>
        /// Registers a guest with the given balance on the service.
        /// </summary>
        public AccountCreateResponse Guest(string phone, decimal balance)
        {
            var account = Client.CreateAccountAsync(new AccountCreateRequest { Phone = phone, Name = "Guest " + phone }).Result.Data;
            if (balance > 0)
                Client.BonusCreateAsync(BonusCreateRequest.Create("seed-" + phone, account.Id, "TEST").SetCreditBonusProgram(balance)).Wait();
            return account;
        }

        public decimal Balance(long accountId)
            => Client.GetAccountAsync(null, clientId: accountId).Result.Data.BonusUnitBalances[0].Balance;

        /// <summary>
        /// The guest identification step of the payment, answered with the input queued on Screen.
        /// </summary>
        public void CollectData() => Processor.CollectData(Order.Id, Payment.Type.Id, Cashier, null, Screen, Payment);

        /// <summary>
        /// The cashier identifies the guest by phone, then picks on the bonus form.
        /// </summary>
        public void AddPayment(string phone, TransactionType pick)
        {
            Screen.Answer(new PhoneInputDialogResult(phone));
            CollectData();
            Forms.Pick = pick;
            Processor.OnPaymentAdded(Order, Payment, Cashier, Host, null, Screen, Payment);
        }

        public Transaction StoredTransaction()
            => Host.TryGetOrderExternalDataByKey(Order, Processor.PaymentSystemKey)?.Deserialize<Transaction>();

        /// <summary>
        /// Waits for the processor's background queue to write the condition into the order.
        /// </summary>
        public Transaction WaitForStored(Func<Transaction, bool> condition)
        {
            var watch = Stopwatch.StartNew();
            Transaction transaction;
            while (!condition(transaction = StoredTransaction()) && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(20);
            return transaction;
        }
    }

    /// <summary>
    /// The plugin's forms as the cashier fills them: WPF can't load here, so this hands back the
    /// Transaction that TransactionInfoFormViewModel's SubstractCommand or AccrualCommand builds from
    /// the DiscountCalculate, or the Customer that the registration form returns.
    /// </summary>
    internal sealed class CashierForms : IJalvevelViewService
    {
        public TransactionType Pick { get; set; }

        public Customer Registered { get; set; }

        public string RegistrationPhone { get; private set; }

        public Customer ShowRegistrationForm(IViewManager viewManager, string phone = null)
        {
            RegistrationPhone = phone;
            return Registered;
        }

        public Transaction ShowTransactionForm(IViewManager viewManager, Customer customer, DiscountCalculate discountCalculate)
        {
            var spend = Pick == TransactionType.Substract;
            return Pick == TransactionType.NotSet ? null : new Transaction
            {
                PointsAccrual = discountCalculate.PointsAccrual,
                Customer = customer,
                Date = DateTime.Now,
                Discount = discountCalculate.Discount,
                MaxPoints = spend ? discountCalculate.MaxPoints : 0,
                Points = spend ? discountCalculate.MaxPoints : 0,
                TransactionType = Pick,
            };
        }

        public Customer ShowUpdateCustomerForm(IViewManager viewManager, Customer customer) => throw new NotSupportedException();
    }
}
