/*
 * Tests the Jalvevel payment plugin end to end through a PluginHarness that supplies the host,
 * order, payment, dialog screen and a recording service. They cover finding the guest in
 * CollectData, spending and accruing points, the Pay, ReturnPayment and EmergencyCancelPayment
 * actions, cheque printing, the product upload button and the validation helpers. Each test builds
 * its own harness in a using declaration, so the harness is disposed when the test ends. The
 * dialog answers are queued with Screen.Answer before the action runs, and the results are read
 * back from Screen.Shown, Host.Messages, the stored transaction and the server's recorded
 * operations.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.Jalvevel;
using Resto.Front.Api.Jalvevel.Helpers;
using Resto.Front.Api.Jalvevel.Properties;
using Resto.Front.Api.UI;
using Xunit;

namespace Jalvevel.Tests
{
    /// <summary>
    /// PluginContext is static, so the plugin's tests run one at a time.
    /// </summary>
    [Collection("Plugin")]
    public class PluginTests
    {
        /// <summary>
        /// Used as the prefix in expected dialog and notification texts, such as "Ok: {Name}: ...".
        /// </summary>
        private const string Name = "Jalvevel Payment System";

        [Fact]
        public void CollectDataIdentifiesTheGuestByPhoneCardNumberBarcodeAndSwipe()
        {
            using var harness = new PluginHarness();
            var guest = harness.Guest("+79990000101", 0m);

            // Four ways of naming the same guest: a phone dialog, the card number typed as text,
            // the barcode typed as text, and a card swipe that carries the barcode. Each one must
            // resolve to the same id and phone.
            foreach (var input in new InputDialogResult[]
            {
                new PhoneInputDialogResult("+79990000101"), new StringInputDialogResult(guest.Number),
                new StringInputDialogResult(guest.Barcode), new CardInputDialogResult(guest.Barcode)
            })
            {
                // Clearing the data stored by the previous pass means the assertions below can
                // only pass on what this pass stored.
                harness.Payment.CustomData = null;
                harness.Screen.Answer(input);
                harness.CollectData();

                var customer = harness.Payment.GetCustomData<Transaction>().Customer;
                Assert.Equal(guest.Id, customer.Id);
                Assert.Equal("+79990000101", customer.Phone);
            }
        }

        [Fact]
        public void CollectDataAsksAgainAfterAWrongFormatOrANoAndCancelsWhenClosed()
        {
            using var harness = new PluginHarness();
            // The answers are taken in order: a phone that fails the format check, a card number
            // that fails it, a valid phone with no account, false to decline the next question,
            // and null, which closes the last input prompt and cancels.
            harness.Screen.Answer(new PhoneInputDialogResult("12345"), new StringInputDialogResult("12a"), new PhoneInputDialogResult("+79990000102"), false, null);

            Assert.Throws<PaymentActionCancelledException>(harness.CollectData);

            Assert.Contains($"Ok: {Name}: Номер телефона не соответствует формату!", harness.Screen.Shown);
            Assert.Contains($"Ok: {Name}: Номер карты не соответствует формату!", harness.Screen.Shown);
            Assert.Contains("Error: Account not found.", harness.Screen.Shown);
            // Four prompts: the three typed answers and the one that was closed.
            Assert.Equal(4, harness.Screen.Shown.Count(s => s.StartsWith("Input: ")));
            // A cancelled collection leaves no transaction on the payment.
            Assert.Null(harness.Payment.CustomData);
        }

        [Fact]
        public void CollectDataTakesTheRegisteredGuestAfterYes()
        {
            using var harness = new PluginHarness();
            // Registered is the customer that registration returns, and the true answer accepts
            // the offer to register the unknown phone.
            harness.Forms.Registered = new Customer { Id = 77, Name = "New guest" };
            harness.Screen.Answer(new PhoneInputDialogResult("+79990000103"), true);

            harness.CollectData();

            // Registration is given the phone the cashier typed.
            Assert.Equal("+79990000103", harness.Forms.RegistrationPhone);
            Assert.Equal(77, harness.Payment.GetCustomData<Transaction>().Customer.Id);
            Assert.Contains($"Notification [{Name}]: Клиент успешно зарегистрирован!", harness.Host.Messages);
        }

        [Fact]
        public void SpendingReplacesTheBonusDiscountAndSetsThePaymentToThePoints()
        {
            using var harness = new PluginHarness();
            harness.Guest("+79990000104", 40m);
            // An existing bonus discount of 1 must be replaced, not added to, so only one bonus
            // discount item may remain.
            harness.Order.DiscountItems.Add(new DiscountItem { DiscountType = harness.BonusDiscount, Sum = 1m });

            harness.AddPayment("+79990000104", TransactionType.Substract);

            var discount = Assert.Single(harness.Order.DiscountItems);
            Assert.Same(harness.BonusDiscount, discount.DiscountType);
            Assert.Equal(7.5m, discount.Sum);
            Assert.Equal(40m, harness.Payment.Sum);
            Assert.Contains(harness.Payment, harness.Order.PaymentItems);
            var stored = harness.StoredTransaction();
            Assert.Equal(TransactionType.Substract, stored.TransactionType);
            Assert.Equal(40m, stored.Points);
            Assert.Equal(12.5m, stored.PointsAccrual);
            Assert.Equal(harness.Order.Id, stored.OrderId);
            Assert.Equal(harness.Payment.Id, stored.PaymentItemId);
            // The with expression copies Customer from the stored record, so the value-based
            // record equality compares only the other properties with the payment's custom data.
            Assert.Equal(stored, harness.Payment.GetCustomData<Transaction>() with { Customer = stored.Customer });
        }

        [Fact]
        public void PaymentFailsAndIsRemovedWithoutABonusDiscountType()
        {
            // Without a bonus discount type the spend can't set its discount: the payment fails,
            // and neither a payment nor a discount is left on the order.
            using var harness = new PluginHarness(withBonusDiscountType: false);
            harness.Guest("+79990000105", 40m);

            Assert.Throws<PaymentActionFailedException>(() => harness.AddPayment("+79990000105", TransactionType.Substract));

            Assert.Empty(harness.Order.PaymentItems);
            Assert.Empty(harness.Order.DiscountItems);
        }

        [Fact]
        public void PayRecordsTheDebitAndReturnPaymentGivesTheBalanceBack()
        {
            using var harness = new PluginHarness();
            var guest = harness.Guest("+79990000106", 40m);
            harness.AddPayment("+79990000106", TransactionType.Substract);
            // The queue can't write to an order that is removed while it is locked; the orders
            // queued behind it are still written.
            var gone = new Order { Locked = true };
            // The copy carries the same transaction with OrderId pointed at the removed order, so
            // it is queued against that order.
            var gonePayment = new PaymentItem { Type = harness.Payment.Type };
            gonePayment.SetCustomData(harness.Payment.GetCustomData<Transaction>() with { OrderId = gone.Id });
            harness.Host.Orders.Add(gone);
            harness.Processor.Pay(0m, gone, gonePayment, Guid.NewGuid(), null, harness.Cashier, harness.Host, null, harness.Screen, gonePayment);
            // The order is removed only after Pay has queued it, so it disappears while the queue
            // still holds it.
            harness.Host.Orders.Remove(gone);

            // This Pay uses the first point of sale, whose name "Hall" and the cashier's name are
            // expected in the recorded operation.
            harness.Processor.Pay(harness.Payment.Sum, harness.Order, harness.Payment, Guid.NewGuid(), harness.Host.PointsOfSale[0], harness.Cashier, harness.Host, null, harness.Screen, harness.Payment);

            Assert.Equal(0m, harness.Balance(guest.Id));
            // Operations are looked up by the plugin key and the order id as a string.
            var operation = harness.Server.RecordedOperation(JalvevelPlugin.JalvevelPaymentSystemKey, harness.Order.Id.ToString());
            Assert.Equal("DEBIT", (string)operation["bonus_program"]["operation_type"]);
            Assert.Equal(40m, (decimal)operation["bonus_program"]["bonus_value"]);
            Assert.Equal("Hall", (string)operation["store"]["name"]);
            Assert.Equal("Cashier", (string)operation["operator"]["name"]);
            // The stored transaction is marked processed by the queue, so the test waits for that
            // state instead of reading it at once.
            Assert.True(harness.WaitForStored(t => t.Processed).Processed);

            // Returning the payment credits the 40 points back and deletes the recorded operation
            // for the order.
            harness.Processor.ReturnPayment(40m, harness.Order.Id, harness.Payment.Type.Id, Guid.NewGuid(), null, harness.Cashier, null, harness.Screen, harness.Payment);

            Assert.Equal(40m, harness.Balance(guest.Id));
            Assert.Null(harness.Server.RecordedOperation(JalvevelPlugin.JalvevelPaymentSystemKey, harness.Order.Id.ToString()));
            // A second return finds no bonus to delete on the service, and fails.
            Assert.Throws<PaymentActionFailedException>(() => harness.Processor.ReturnPayment(40m, harness.Order.Id, harness.Payment.Type.Id, Guid.NewGuid(), null, harness.Cashier, null, harness.Screen, harness.Payment));
        }

        [Fact]
        public void PaymentActionsFailOnServiceErrorsAndMissingTransactions()
        {
            using var harness = new PluginHarness();
            var guest = harness.Guest("+79990000107", 40m);
            harness.AddPayment("+79990000107", TransactionType.Substract);
            // A bonus created elsewhere debits 30 of the 40 points, leaving 10, so the plugin's
            // 40-point debit is rejected by the service.
            harness.Client.BonusCreateAsync(Jalvevel.Api.Client.Models.Bonus.BonusCreateRequest.Create("elsewhere", guest.Id, "TEST").SetDebitBonusProgram(30m)).Wait();

            Assert.Throws<PaymentActionCancelledException>(() => harness.Processor.Pay(harness.Payment.Sum, harness.Order, harness.Payment, Guid.NewGuid(), null, harness.Cashier, harness.Host, null, harness.Screen, harness.Payment));
            // The service's error on bonus_value is shown, Pay is cancelled, and the balance stays
            // at 10.
            Assert.StartsWith("Error: [bonus_value] ", harness.Screen.Shown.Last());
            Assert.Equal(10m, harness.Balance(guest.Id));

            // A payment item with no custom data gives the emergency cancel no transaction to
            // undo, so it fails.
            var empty = new PaymentItem { Type = harness.Payment.Type };
            Assert.Throws<PaymentActionFailedException>(() => harness.Processor.EmergencyCancelPayment(40m, harness.Order.Id, empty.Type.Id, Guid.NewGuid(), null, harness.Cashier, null, harness.Screen, empty));
        }

        [Fact]
        public void ChequeRecordsAnAccrualOnceAndRefundsItWhenTheOrderIsClosed()
        {
            using var harness = new PluginHarness();
            var guest = harness.Guest("+79990000108", 0m);
            // An order item of a kind the plugin has no handling for, added to check that printing
            // the cheque still goes through.
            harness.Order.OtherItems.Add(new CompoundItem());
            var other = new Order();
            harness.Host.Orders.Add(other);
            // A cheque for an order with no plugin transaction writes no external data and shows
            // no notification.
            harness.Host.PrintCheque(other, harness.Screen);
            Assert.Empty(other.ExternalData);
            Assert.DoesNotContain(harness.Host.Messages, m => m.StartsWith("Notification"));

            // An accrual adds no payment item, and its transaction stays unprocessed until the
            // cheque is printed.
            harness.AddPayment("+79990000108", TransactionType.Accrual);
            Assert.Empty(harness.Order.PaymentItems);
            Assert.False(harness.StoredTransaction().Processed);

            // Printing the cheque credits 12.5 points and records a CREDIT operation.
            harness.Host.PrintCheque(harness.Order, harness.Screen);
            Assert.Equal(12.5m, harness.Balance(guest.Id));
            Assert.Equal("CREDIT", (string)harness.Server.RecordedOperation(JalvevelPlugin.JalvevelPaymentSystemKey, harness.Order.Id.ToString())["bonus_program"]["operation_type"]);
            Assert.True(harness.WaitForStored(t => t.Processed).Processed);

            // Printing again for a closed order refunds the accrual: the balance goes from 12.5
            // back to 0 and the transaction is marked refunded.
            harness.Order.Status = OrderStatus.Closed;
            harness.Host.PrintCheque(harness.Order, harness.Screen);
            Assert.Equal(0m, harness.Balance(guest.Id));
            Assert.True(harness.WaitForStored(t => t.IsRefunded).IsRefunded);
        }

        [Fact]
        public void SyncButtonUploadsCategoriesThenProductsInBatches()
        {
            using var harness = new PluginHarness();
            // Soups is a child of Kitchen but is added before it, and the expected parent uuid is
            // still Kitchen's id.
            var root = new ProductGroup { Name = "Kitchen" };
            var soups = new ProductGroup { Name = "Soups", Parent = root };
            harness.Host.ProductGroups.AddRange(new[] { soups, root });
            for (var i = 0; i < 150; i++)
                harness.Host.Products.Add(new Product { Name = "Dish " + i, Price = 1.5m, Parent = i % 2 == 0 ? soups : null });
            // These settings point the plugin at the harness server with the harness key.
            Settings.Default["Host"] = harness.Server.BaseAddress;
            Settings.Default["ApiKey"] = PluginHarness.Key;

            // The plugin's constructor resolves the WPF view service, which can't load under Mono, so
            // the menu button's private action runs here on the provider that the constructor builds.
            var plugin = FormatterServices.GetUninitializedObject(typeof(JalvevelPlugin));
            // UploadProducts is a private instance method, called with a tuple of the view manager
            // and a null receipt printer.
            var upload = typeof(JalvevelPlugin).GetMethod("UploadProducts", BindingFlags.NonPublic | BindingFlags.Instance);
            void Press()
            {
                // The provider is rebuilt on every press, so the second press builds it after the
                // key has been changed.
                typeof(JalvevelPlugin).GetProperty("_serviceProvider", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, ServiceConfiguration.ConfigureServices());
                upload.Invoke(plugin, new object[] { ((IViewManager)harness.Screen, (IReceiptPrinter)null) });
            }

            Press();

            // All 150 products are sent in two batches, and the summary counts both categories and
            // all products.
            Assert.Contains("Ok: JalveVel: Синхронизировано категорий: 2\r\nСинхронизировано товаров: 150", harness.Screen.Shown);
            Assert.Contains("Progress: Выгрузка товаров. Пакет: 2 из 2...", harness.Screen.Shown);
            Assert.Equal(root.Id.ToString(), (string)harness.Server.Categories[soups.Id]["parent_category_uuid"]);
            Assert.Equal(150, harness.Server.Nomenclatures.Count);
            // A product priced at 1.5 is expected on the server with a sale_price of 150.
            Assert.Equal(150m, (decimal)harness.Server.Nomenclatures[harness.Host.Products[0].Id]["sale_price"]);
            Assert.Equal(soups.Id.ToString(), (string)harness.Server.Nomenclatures[harness.Host.Products[0].Id]["category_uuid"]);

            // With a wrong key, the service's "Unauthenticated." error is the last thing shown.
            Settings.Default["ApiKey"] = "wrong";
            Press();

            Assert.Equal("Error: Unauthenticated.", harness.Screen.Shown.Last());
        }

        /// <summary>
        /// An order item type with no members of its own, used only by the cheque test.
        /// </summary>
        private sealed class CompoundItem : IOrderItem
        {
        }

        [Fact]
        public void ValidationRules()
        {
            // Phones need +7 or 8 and eleven digits in total: ten digits after +7 fail, and so
            // does a +1 prefix.
            Assert.True("+79991234567".ValidatePhone());
            Assert.True("89991234567".ValidatePhone());
            Assert.False("+7999123456".ValidatePhone());
            Assert.False("+19991234567".ValidatePhone());
            // A one-digit card number passes, while twenty-one digits or any letter fail.
            Assert.True("1".ValidateCardNumber());
            Assert.False("123456789012345678901".ValidateCardNumber());
            Assert.False("12a".ValidateCardNumber());
            // A barcode of 16 digits passes and one of 15 fails; a ref code of 8 digits passes and
            // one of 7 fails.
            Assert.True("1234567890123456".ValidateBarcode());
            Assert.False("123456789012345".ValidateBarcode());
            Assert.True(ValidationUtils.ValidateRefCode("12345678"));
            Assert.False(ValidationUtils.ValidateRefCode("1234567"));
            // An email needs more than a bare name, and a blank string fails.
            Assert.True(ValidationUtils.ValidateEmail("guest@mail.test"));
            Assert.False(ValidationUtils.ValidateEmail("guest"));
            Assert.False(ValidationUtils.ValidateEmail(" "));
        }
    }
}
