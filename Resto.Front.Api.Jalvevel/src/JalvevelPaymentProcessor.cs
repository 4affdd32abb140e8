/*
 * Runs a bonus-card payment type inside the Front host. CollectData finds or registers a customer
 * and stores a Transaction in the payment context. OnPaymentAdded asks the bonus service for two
 * calculations, shows the result form and writes the discount, payment sum and serialized
 * transaction into the order. Pay or the before-cheque hook then posts the bonus operation, while
 * returns and emergency cancels delete it on the service by order id. After each posted or
 * refunded operation the transaction is pushed onto a blocking queue, which a background worker
 * started in the constructor drains by rewriting the order's external data under the payment
 * system key.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Jalvevel.Api.Client;
using Jalvevel.Api.Client.Models.Bonus;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Jalvevel.Helpers;
using Resto.Front.Api.Jalvevel.UI;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Jalvevel
{
    /// <summary>
    /// Implements the host's payment processor contract; every call to the bonus service blocks on
    /// the client's task with GetAwaiter().GetResult(), so each host callback waits for the network
    /// round trip.
    /// </summary>
    internal class JalvevelPaymentProcessor : IPaymentProcessor, IDisposable
    {
        #region Fields

        private readonly IJalvevelClient _jalvevelClient;
        private readonly IPluginSettings _pluginSettings;
        private readonly IJalvevelViewService _jalvevelViewService;
        /// <summary>
        /// Carries transactions whose state must be written back into order external data;
        /// AddOrderTransactionToQueue is the only producer and OrderQueueProcessor the only
        /// consumer.
        /// </summary>
        private readonly BlockingCollection<Transaction> _orderQueues;
        private readonly CompositeDisposable _subscriptions;

        #endregion

        /// <summary>
        /// The cheque subscription and the queue worker both start here, so the processor reacts to
        /// cheques as soon as it is constructed.
        /// </summary>
        public JalvevelPaymentProcessor(IJalvevelClient jalvevelClient,
            IJalvevelViewService jalvevelViewService,
            IPluginSettings pluginSettings)
        {
            _jalvevelClient = jalvevelClient;
            _jalvevelViewService = jalvevelViewService;
            _pluginSettings = pluginSettings;
            _orderQueues = new BlockingCollection<Transaction>();
            _subscriptions = new CompositeDisposable();
            // The cheque hook is disposed with the processor, and Dispose ends the queue worker
            // once it has written what is queued.
            _subscriptions.Add(PluginContext.Notifications.BeforeDoCheque.Subscribe(OnBeforeDoCheque));
            // The worker task is not awaited or stored; it runs until the queue is completed and
            // empty.
            Task.Run(() => OrderQueueProcessor());
        }


        public void Dispose()
        {
            // The subscription goes first so no further cheque events can queue work;
            // CompleteAdding then lets the worker finish, and any later Add throws, which
            // AddOrderTransactionToQueue catches and logs.
            _subscriptions?.Dispose();
            _orderQueues.CompleteAdding();
        }

        #region IPaymentProcessor

        /// <summary>
        /// Besides identifying the payment system, this key names the order external data entry
        /// that OnPaymentAdded and the worker write and OnBeforeDoCheque reads.
        /// </summary>
        public string PaymentSystemKey => "Jalvevel";

        public string PaymentSystemName => "Jalvevel Payment System";

        /// <summary>
        /// Answers false for every sum and order.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
            => false;

        /// <summary>
        /// Ввод данных в процессе оплаты
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="paymentTypeId">Тип оплаты</param>
        /// <param name="cashier">Пользователь, который оплачивает заказ</param>
        /// <param name="printer">Принтер</param>
        /// <param name="viewManager">Объект, используемый для отображения элементов пользовательского интерфейса (диалоги, правый экран и т. п.)</param>
        public void CollectData(Guid orderId,
            Guid paymentTypeId,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Repeats the card dialog until a customer is stored in the context; it leaves only by
            // the break at the end or by an exception, and restarts on a validation failure or
            // when the cashier chooses to keep searching.
            while (true)
            {
                var showOptions = new ExtendedInputDialogSettings
                {
                    EnableCardSlider = true,
                    EnableNumericString = true,
                    EnablePhone = true,
                    TabTitlePhone = "Введите номер телефона",
                    TabTitleNumericString = "Введите номер карты или код"
                };

                var result = viewManager.ShowExtendedInputDialog("Дисконтная карта клиента",
                    "Воспользуйтесь сканером ШК или введите номер карты вручную",
                    showOptions);

                // A null result means the dialog was closed, which cancels the whole payment
                // rather than retrying.
                if (result == null)
                {
                    throw new PaymentActionCancelledException();
                }

                viewManager.ChangeProgressBarMessage("Поиск клиента...");

                try
                {
                    Customer customer;
                    switch (result)
                    {
                        case PhoneInputDialogResult phone:
                            {
                                customer = GetCustomerAccount(viewManager, phone: phone.PhoneNumber);
                                break;
                            }
                        case StringInputDialogResult code:
                            {
                                // A string that passes barcode validation is looked up as a
                                // barcode; anything else is sent as a card number, whose format
                                // GetCustomerAccount then checks.
                                customer = code.Result.ValidateBarcode()
                                    ? GetCustomerAccount(viewManager, barcode: code.Result)
                                    : GetCustomerAccount(viewManager, cardNumber: code.Result);
                                break;
                            }
                        case CardInputDialogResult card:
                            {
                                // Data read by the card slider is sent as a barcode, so Track2
                                // must pass barcode validation in GetCustomerAccount or the dialog
                                // is shown again.
                                customer = GetCustomerAccount(viewManager, barcode: card.Track2);
                                break;
                            }
                        default:
                            throw new PaymentActionFailedException("Неизвестный тип поля ввода данных!");
                    }

                    // GetCustomerAccount returns null only when the service reports the account as
                    // not found; other service errors have already cancelled the payment.
                    if (customer == null)
                    {
                        if (!viewManager.ShowYesNoPopup("Выберите действие",
                            "Клиент не найден.\r\nНажмите “Да” для регистрации клиента.\r\nНажмите “Нет” для продолжения поиска."))
                        {
                            continue;
                        }

                        // Only a phone entry is passed on to prefill the registration form; a card
                        // number or barcode starts the form empty.
                        var number = result is PhoneInputDialogResult r ? r.PhoneNumber : "";
                        viewManager.ChangeProgressBarMessage("Регистрация нового клиента...");
                        customer = ShowRegisterForm(viewManager, number);
                        if (customer == null)
                        {
                            throw new PaymentActionCancelledException();
                        }

                        PluginContext.Operations.AddNotificationMessage("Клиент успешно зарегистрирован!",
                            PaymentSystemName,
                            TimeSpan.FromSeconds(20));
                    }
                    var transaction = new Transaction
                    {
                        Customer = customer,
                        Date = DateTime.Now
                    };

                    // OnPaymentAdded, Pay, ReturnPayment and EmergencyCancelPayment all read this
                    // object back through GetCustomData<Transaction>.
                    context.SetCustomData(transaction);
                }
                catch (JalvevelValidationException)
                {
                    // GetCustomerAccount has already shown the format popup, so the loop just
                    // reopens the input dialog.
                    continue;
                }

                break;
            }
        }

        public void EmergencyCancelPayment(decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Same path as ReturnPayment; Refund fails if no transaction was stored in this
            // context.
            var transaction = context.GetCustomData<Transaction>();
            Refund(orderId, transaction, printer);
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Taken before the try so both catch blocks can use it to remove the payment item.
            var credentials = operationService.GetCredentials();
            try
            {
                viewManager.ChangeProgressBarMessage("Расчет скидки...");

                var transaction = context.GetCustomData<Transaction>();
                var customer = transaction.Customer;
                var (storeId, storeName) = GetCurrentRestaurantValue();

                // The first calculation uses the credit program and supplies the balance, the
                // receipt discount and the points to accrue.
                var checkRequest = BonusCalculationRequest.Create(customer.Id, JalvevelPlugin.JalvevelPaymentSystemKey)
                    .SetStore(storeId, storeName)
                    .SetCreditBonusProgram()
                    .AddOrderPositions(order.Id);

                var checkResponse = _jalvevelClient.BonusCalculateAsync(checkRequest).GetAwaiter().GetResult();

                // The same request object is switched to the debit program and sent again; the
                // BonusValue it returns is used as MaxPoints, the points available to spend on
                // this order.
                checkRequest.SetDebitBonusProgram();
                var checkResponseMaxPoints = _jalvevelClient.BonusCalculateAsync(checkRequest).GetAwaiter().GetResult();

                // For example, with a ResultSum of 1000, a credit response of BonusValue 50 and a
                // debit response of BonusValue 300, the form gets OrderAmount 1000, PointsAccrual
                // 50 and MaxPoints 300.
                var data = new DiscountCalculate
                {
                    Balance = checkResponse.BonusProgram.Balance,
                    Discount = checkResponse.ReceiptDiscount,
                    MaxPoints = checkResponseMaxPoints.BonusProgram.BonusValue,
                    OrderAmount = order.ResultSum,
                    PointsAccrual = checkResponse.BonusProgram.BonusValue
                };

                // Показать окно с деталями по бонусам
                transaction = _jalvevelViewService.ShowTransactionForm(viewManager, customer, data);
                // A null from the form is treated as the cashier cancelling, which the catch below
                // turns into deleting the payment item.
                if (transaction == null)
                {
                    throw new PaymentActionCancelledException();
                }

                // OrderId is what Refund later sends as the external id, so it must match the
                // order id used when the bonus is created.
                transaction.OrderId = order.Id;
                transaction.PaymentTypeId = paymentItem.Type.Id;
                transaction.PaymentItemId = paymentItem.Id;
                // Every edit below goes into this one session and is committed together by
                // SubmitChanges.
                var session = operationService.CreateEditSession();
                if (transaction.Discount > decimal.Zero)
                {
                    // Заполнение скидки
                    PluginContext.Log.Info($"Добавление в заказ дополнительной скидки {PaymentSystemKey} {transaction.Discount}...");
                    // The discount type is the first active, not deleted one whose name contains
                    // "JALVEVEL", compared without regard to case. If there is none, the payment
                    // fails after the guest has already confirmed the form.
                    var discountType = operationService.GetDiscountTypes()
                        .FirstOrDefault(x => x.Name.ToUpper().Contains("JALVEVEL") && !x.Deleted && x.IsActive);
                    if (discountType == null)
                    {
                        PluginContext.Log.Error($"Не настроены скидки для {PaymentSystemKey}!");
                        throw new PaymentActionFailedException($"Не настроены скидки для {PaymentSystemKey}!");
                    }

                    // An earlier discount of the same type is removed first, so adding the payment
                    // again replaces the discount instead of stacking a second one.
                    var discount = order.Discounts.FirstOrDefault(x => x.DiscountType.Id == discountType.Id);
                    if (discount != null)
                    {
                        session.DeleteDiscount(discount, order);
                    }

                    session.AddFlexibleSumDiscount(transaction.Discount, discountType, order);
                }

                // With EditBonusValue set, the second sum argument is zero instead of MaxPoints;
                // the other two values come from the transaction the form returned.
                var maxFeaturedPoints = _pluginSettings.EditBonusValue ? decimal.Zero : transaction.MaxPoints;
                // Заполнение сумм для оплаты
                session.ChangePaymentItemSum(transaction.Points, maxFeaturedPoints, transaction.MaxPoints, paymentItem, order);
                // Запись в доп инфу заказа
                session.AddOrderExternalData(PaymentSystemKey, transaction.Serialize(), false, order);
                // Запись в доп инфу оплаты
                session.ChangePaymentItemCustomData(transaction.Serialize(), paymentItem, order);
                operationService.SubmitChanges(credentials, session);

                // Re-read after the submit so Payments reflects the committed edit before the
                // payment item is checked.
                order = PluginContext.Operations.GetOrderById(order.Id);
                // Если остаток для списания равен 0, то удалим тип оплаты из заказа
                if (transaction.MaxPoints <= decimal.Zero && order.Payments.Any(x => x.Type.Id == paymentItem.Type.Id))
                {
                    operationService.DeletePaymentItem(paymentItem, order, credentials);
                }

                // For example, a discount of 100 with MaxPoints 0 gives the lines "Добавлена
                // скидка: 100" and "Будет произведено начисление!".
                var discountMessage = transaction.Discount > decimal.Zero ? $"Добавлена скидка: {transaction.Discount}\r\n" : "";
                var pointsMessage = transaction.MaxPoints <= decimal.Zero ? "Будет произведено начисление!" : $"Доступное количество баллов - {transaction.MaxPoints}";
                PluginContext.Operations.AddNotificationMessage($"{discountMessage}{pointsMessage}", PaymentSystemName, TimeSpan.FromSeconds(20));
            }
            catch (PaymentActionCancelledException)
            {
                // Удаление из текущего платежа
                operationService.DeletePaymentItem(paymentItem, order, credentials);
            }
            catch (Exception e)
            {
                // Any other failure removes the payment item as well and is rethrown as a payment
                // failure carrying the original message.
                PluginContext.Log.Error(e.Message);
                operationService.DeletePaymentItem(paymentItem, order, credentials);
                throw new PaymentActionFailedException(e.Message);
            }
        }

        public void Pay(decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                // Store identity comes from GetCurrentRestaurantValue, the same source
                // OnPaymentAdded uses for its calculation.
                var (storeId, storeName) = GetCurrentRestaurantValue();

                var transaction = context.GetCustomData<Transaction>();
                // The order id string is the external id of the bonus operation, matching the
                // ExternalId that Refund deletes.
                var request = BonusCreateRequest.Create(order.Id.ToString(), transaction.Customer.Id, JalvevelPlugin.JalvevelPaymentSystemKey)
                    .SetStore(storeId, storeName)
                    .AddOrderPositions(order.Id);

                // The operator is set only when the host supplies a cashier.
                if (cashier != null)
                {
                    request.SetOperator(cashier.Id.ToString(), cashier.Name);
                }

                // The type comes from the transaction returned by the form: Accrual credits the
                // paid sum as points, Substract debits it.
                switch (transaction.TransactionType)
                {
                    case TransactionType.Accrual:
                        request = request.SetCreditBonusProgram(sum);
                        break;

                    case TransactionType.Substract:
                        request = request.SetDebitBonusProgram(sum);
                        break;

                    default:
                        throw new PaymentActionFailedException("Не известный тип транзакции! Обратитесь к администратору.");
                }

                _jalvevelClient.BonusCreateAsync(request).GetAwaiter().GetResult();
                // Marking it Processed before queueing keeps OnBeforeDoCheque from posting the
                // accrual a second time once the order data is rewritten.
                transaction.Processed = true;
                AddOrderTransactionToQueue(order.Id, transaction);
                PluginContext.Operations.AddNotificationMessage("Транзакция проведена успешно!", PaymentSystemName, TimeSpan.FromSeconds(20));
            }
            catch (Exception e)
            {
                // Every failure, including an unknown transaction type or a service error, is
                // shown to the cashier and turned into a cancellation.
                PluginContext.Log.Error(e.Message);
                viewManager.ShowErrorPopup(e.Message);
                throw new PaymentActionCancelledException();
            }
        }

        /// <summary>
        /// Has an empty body; CanPaySilently answers false for every call.
        /// </summary>
        public void PaySilently(decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        public void ReturnPayment(decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Refund throws if the context holds no transaction or the service call fails.
            var transaction = context.GetCustomData<Transaction>();
            Refund(orderId, transaction, printer);
        }

        /// <summary>
        /// Fails when no transaction was stored with the payment or the service doesn't delete the
        /// bonus. The printer argument is not used here.
        /// </summary>
        private void Refund(Guid? orderId, Transaction transaction, IReceiptPrinter printer = null)
        {
            if (transaction == null)
            {
                PluginContext.Log.Error($"Не удалось получить транзакцию для возврата для заказа {orderId}");
                throw new PaymentActionFailedException("Не удалось получить транзакцию для возврата!");
            }

            try
            {
                // The transaction's OrderId, set in OnPaymentAdded, is the external id under which
                // Pay and OnBeforeDoCheque created the bonus operation.
                var request = new DeleteRequest
                {
                    ExternalId = transaction.OrderId.ToString(),
                    ExternalSystem = JalvevelPlugin.JalvevelPaymentSystemKey
                };

                _jalvevelClient.BonusDeleteAsync(request).GetAwaiter().GetResult();
                // Only the object passed in is flagged; a caller that needs the flag in the order
                // has to queue the transaction, as OnBeforeDoCheque does.
                transaction.IsRefunded = true;
                var msg = "Возврат транзакции на сумму проведен успешно!";
                PluginContext.Log.Info(msg);
                PluginContext.Operations.AddNotificationMessage(msg, PaymentSystemName, TimeSpan.FromSeconds(20));
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(e.Message, PaymentSystemName, TimeSpan.FromSeconds(20));
                PluginContext.Log.Error(e.Message);
                // The caller must not go on as if the bonus were gone from the server.
                throw new PaymentActionFailedException(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Builds a receipt document of a separator, the centered payment system name, another
        /// separator and the centered text.
        /// </summary>
        private ReceiptSlip CreateSlip(string text)
        {
            var slip = new ReceiptSlip();
            slip.Doc = new System.Xml.Linq.XElement("doc",
                new System.Xml.Linq.XElement("line"),
                new System.Xml.Linq.XElement("center", PaymentSystemName),
                new System.Xml.Linq.XElement("line"),
                new System.Xml.Linq.XElement("center", text));

            return slip;
        }

        /// <summary>
        /// A null result means the registration form was not completed, which CollectData treats as
        /// a cancellation.
        /// </summary>
        private Customer ShowRegisterForm(IViewManager viewManager, string phone = "")
        {
            return _jalvevelViewService.ShowRegistrationForm(viewManager, phone);
        }

        /// <summary>
        /// Each value that is supplied is checked for format first, and a bad one shows a popup and
        /// throws JalvevelValidationException, which CollectData catches to reopen the dialog; a
        /// not-found account returns null, and every other error shows a popup and cancels the
        /// payment.
        /// </summary>
        private Customer GetCustomerAccount(IViewManager viewManager,
            string phone = null,
            string barcode = null,
            string cardNumber = null)
        {
            if (!string.IsNullOrWhiteSpace(phone) && !phone.ValidatePhone())
            {
                viewManager.ShowOkPopup(PaymentSystemName, "Номер телефона не соответствует формату!");
                throw new JalvevelValidationException();
            }

            if (!string.IsNullOrWhiteSpace(cardNumber) && !cardNumber.ValidateCardNumber())
            {
                viewManager.ShowOkPopup(PaymentSystemName, "Номер карты не соответствует формату!");
                throw new JalvevelValidationException();
            }

            if (!string.IsNullOrWhiteSpace(barcode) && !barcode.ValidateBarcode())
            {
                viewManager.ShowOkPopup(PaymentSystemName, "ШК карты не соответствует формату!");
                throw new JalvevelValidationException();
            }

            try
            {
                // Arguments that were not supplied are passed on as null; CollectData always
                // supplies exactly one.
                var response = _jalvevelClient
                    .GetAccountAsync(phone: phone, barcode: barcode, cardNumber: cardNumber).GetAwaiter().GetResult();

                // ReferrerAccount and Segments are read with null-conditional access, so a missing
                // one leaves that field null.
                return new Customer
                {
                    Id = response.Data.Id,
                    Birthday = response.Data.Birthday,
                    CardBarcode = response.Data.Barcode,
                    CardNumber = response.Data.Number,
                    Name = response.Data.ClientName,
                    Comment = response.Data.Comment,
                    Gender = response.Data.Gender,
                    Phone = response.Data.User.Phone,
                    RefererName = response.Data.ReferrerAccount?.ClientName,
                    ReferalCode = response.Data.ReferCode,
                    Segments = response.Data.Segments?.Select(s => s.Name).ToArray(),
                    IsConsentAdvertising = response.Data.ConsentAdvertising,
                    IsConsentSms = response.Data.ConsentSms,
                    Email = response.Data.User.Email
                };
            }
            catch (JalvevelNotFoundException e)
            {
                // Not found is not an error for the payment: the message is shown and null lets
                // CollectData offer registration.
                PluginContext.Log.Error($"barcode:{barcode}, number:{cardNumber}." + e.Message);
                viewManager.ShowErrorPopup(e.Message);
                return null;
            }
            catch (JalvevelResponseException e)
            {
                PluginContext.Log.Error(e.Message);
                viewManager.ShowErrorPopup(e.Message);
                throw new PaymentActionCancelledException();
            }
            catch (System.Net.Http.HttpRequestException e)
            {
                // The inner exception's message is appended, since it usually carries the network
                // cause; with no inner exception the second line is empty.
                var msg = e.Message + "\r\n" + e.InnerException?.Message;
                PluginContext.Log.Error(msg);
                viewManager.ShowErrorPopup(msg);
                throw new PaymentActionCancelledException();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                viewManager.ShowErrorPopup("Ошибка запроса данных с сервера! Обратитесь к вашему администратору.");
                throw new PaymentActionCancelledException();
            }
        }

        /// <summary>
        /// Picks the store identity in order of preference: the first point of sale of the host
        /// terminal, otherwise the restaurant's department, otherwise the terminal itself. For
        /// example, with no points of sale and a restaurant present, the department id and
        /// restaurant name are returned.
        /// </summary>
        private (string StoreId, string StoreName) GetCurrentRestaurantValue()
        {
            var posList = PluginContext.Operations.GetHostTerminalPointsOfSale();
            if (posList.Count > 0)
            {
                return (posList[0].Id.ToString(), posList[0].Name);
            }

            var restaurant = PluginContext.Operations.GetHostRestaurant();
            if (restaurant != null)
            {
                return (restaurant.DepartmentId.ToString(), restaurant.Name);
            }

            var terminal = PluginContext.Operations.GetHostTerminal();
            return (terminal.Id.ToString(), terminal.Name);
        }

        #region OrderQueueProcessor

        private void OrderQueueProcessor()
        {
            // Credentials are taken once when the worker starts and reused for every write.
            var credentials = PluginContext.Operations.GetCredentials();
            // Blocks while the queue is empty and ends once CompleteAdding has been called and
            // every queued item has been taken.
            foreach (var transaction in _orderQueues.GetConsumingEnumerable())
            {
                PluginContext.Log.Info($"[OrderQueues] запись дополнительной информации в заказ {transaction.OrderId}...");
                // Retries forever on EntityAlreadyInUseException, waiting one second between
                // attempts, because the order may still be locked by the edit that queued this
                // transaction. Any other exception is logged and this transaction is given up, so a
                // write that fails for good doesn't block the queued transactions behind it.
                while (true)
                {
                    try
                    {
                        // The order is re-read on each attempt so the write goes to its current
                        // state.
                        var order = PluginContext.Operations.GetOrderById(transaction.OrderId);
                        PluginContext.Operations.AddOrderExternalData(PaymentSystemKey,
                            transaction.Serialize(),
                            false,
                            order,
                            credentials);

                        PluginContext.Log.Info($"[OrderQueues] Заказ {transaction.OrderId} - запись дополнительной информации завершена!");
                        break;
                    }
                    catch (EntityAlreadyInUseException)
                    {
                        // Ожидаем 1 секунду перед следующей попыткой записи бонусной транзакции в заказ
                        // ReSharper disable once MethodSupportsCancellation
                        Task.Delay(TimeSpan.FromSeconds(1)).GetAwaiter().GetResult();
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error($"[OrderQueues] {e.Message}");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs before each cheque of any order and acts only on orders that carry this plugin's
        /// external data.
        /// </summary>
        private void OnBeforeDoCheque((IOrder, IOperationService, IViewManager) args)
        {

            var (order, operationService, viewManager) = args;

            // No data under the key means no bonus payment was added to this order, so nothing is
            // done.
            var data = operationService.TryGetOrderExternalDataByKey(order, PaymentSystemKey);
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }

            // The first branch deletes an accrual already posted for an order whose status is
            // Closed and queues the transaction with IsRefunded set, so the next cheque skips that
            // branch.
            var transaction = data.Deserialize<Transaction>();
            // Возврат начисления
            if (transaction.Processed && !transaction.IsRefunded && transaction.TransactionType == TransactionType.Accrual && order.Status == OrderStatus.Closed)
            {
                // Refund throws if the service call fails, so in that case the transaction is not
                // queued and the flag is not saved.
                Refund(order.Id, transaction);
                transaction.IsRefunded = true;
                AddOrderTransactionToQueue(order.Id, transaction);
                return;
            }

            // Обработка начисления
            if (!transaction.Processed && transaction.TransactionType == TransactionType.Accrual)
            {
                // Posts an accrual stored in the order but not yet marked Processed, using
                // PointsAccrual as the amount, then queues the transaction so the Processed flag
                // reaches the order.
                var (storeId, storeName) = GetCurrentRestaurantValue();
                // The operator is the order's cashier, or the waiter when there is no cashier;
                // both parts are null when neither is set.
                var (cashierId, cashierName) = order.Cashier != null ? (order.Cashier.Id.ToString(), order.Cashier.Name) : (order.Waiter?.Id.ToString(), order.Waiter?.Name);

                var request = BonusCreateRequest.Create(order.Id.ToString(), transaction.Customer.Id, JalvevelPlugin.JalvevelPaymentSystemKey)
                    .SetStore(storeId, storeName)
                    .SetCreditBonusProgram(transaction.PointsAccrual)
                    .SetOperator(cashierId, cashierName)
                    .AddOrderPositions(order.Id);

                _jalvevelClient.BonusCreateAsync(request).GetAwaiter().GetResult();
                transaction.Processed = true;
                AddOrderTransactionToQueue(order.Id, transaction);
                PluginContext.Operations.AddNotificationMessage("Транзакция проведена успешно!", PaymentSystemName, TimeSpan.FromSeconds(20));

            }
        }

        /// <summary>
        /// Errors from Add, such as those after Dispose has completed the queue, are logged and
        /// swallowed, so a payment that has already been posted does not fail because of the queue.
        /// </summary>
        private void AddOrderTransactionToQueue(Guid orderId, Transaction transaction)
        {
            try
            {
                _orderQueues.Add(transaction);
                PluginContext.Log.Info($"Заказ {orderId} добавлен в очередь на обработку доп. информации...");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[OrderQueues][Add] {e.Message}");
            }
        }
        #endregion
    }
}
