/*
 * Adds a plugin that, on construction, builds the service container, registers a payment processor
 * taken from it, and adds a menu button that uploads product groups and then products to the
 * Jalvevel client in batches. Each subscription it creates goes into one CompositeDisposable, so
 * Dispose releases the processor, the registration and the button together. The static service
 * provider is set first in the constructor and is read both by the registration step and by the
 * button handler.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reactive.Disposables;
using Jalvevel.Api.Client;
using Resto.Front.Api.Attributes;
using Jalvevel.Api.Client.Models.Nomenclature;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Jalvevel.Properties;

namespace Resto.Front.Api.Jalvevel
{
    [PluginLicenseModuleId(21016318)]
    public class JalvevelPlugin : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Collects the processor, the payment system registration and the menu button, so one
        /// Dispose call releases whichever of them were added.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        public static string JalvevelPaymentSystemKey => "IIKO";

        /// <summary>
        /// Static, so every instance shares it and the last constructor to run replaces it.
        /// </summary>
        private static IServiceProvider _serviceProvider { get; set; }

        public JalvevelPlugin()
        {
            // The provider must exist before PaymentSystemRegistration, which resolves the
            // processor from it.
            _serviceProvider = ServiceConfiguration.ConfigureServices();
            _subscriptions = new CompositeDisposable();
            PaymentSystemRegistration();
            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu("JalveVel: Синхронизация", UploadProducts));
        }

        private void PaymentSystemRegistration()
        {
            PluginContext.Log.Info("Payment system registration...");
            var paymentProcessor = _serviceProvider.GetRequiredService<JalvevelPaymentProcessor>();
            // The processor is added before registration, so it is still disposed when
            // registration fails and the method returns early.
            _subscriptions.Add(paymentProcessor);

            // Both failure kinds are logged as warnings and not rethrown, so the plugin still
            // loads and adds its menu button, only without a payment system.
            try
            {
                _subscriptions.Add(
                PluginContext.Operations.RegisterPaymentSystem(paymentProcessor, false));
            }
            catch (LicenseRestrictionException ex)
            {
                PluginContext.Log.Warn(ex.Message);
                return;
            }
            catch (PaymentSystemRegistrationException e)
            {
                PluginContext.Log.Warn($"Payment system '{paymentProcessor.PaymentSystemKey}': '{paymentProcessor.PaymentSystemName}' wasn't registered. Reason: {e.Message}");
                return;
            }

            PluginContext.Log.Info($"Payment system '{paymentProcessor.PaymentSystemKey}': '{paymentProcessor.PaymentSystemName}' was successfully registered on server.");
        }

        public void Dispose()
        {
            this._subscriptions?.Dispose();
        }

        /// <summary>
        /// Runs when the menu button is pressed. Each async client call is waited on synchronously,
        /// so batches go one at a time and in order, and the first error stops the upload; batches
        /// already sent stay sent, and the message is shown in an error popup.
        /// </summary>
        private void UploadProducts((Resto.Front.Api.UI.IViewManager viewManager, IReceiptPrinter printer) action)
        {
            try
            {
                
                const int batchSize = 100;
                var jalvevelClient = _serviceProvider.GetRequiredService<IJalvevelClient>();
                action.viewManager.ChangeProgressBarMessage("Выгрузка групп товаров...");
                var productGroups = PluginContext.Operations.GetProductGroups();
                // Chunk makes arrays of at most 100 items: 250 groups give batches of 100, 100 and
                // 50, reported as batch 1 of 3, 2 of 3 and 3 of 3.
                var productGroupBatches = productGroups.Chunk(batchSize);
                int i = 1;
                foreach (var productGroupBatch in productGroupBatches)
                {
                    action.viewManager.ChangeProgressBarMessage($"Выгрузка категорий товаров. Пакет: {i} из {productGroupBatches.Count()}...");

                    // A group with no parent gets a null ParentCategoryUuid.
                    var nomenclatureCategoryRequest = new NomenclatureCategoryImportRequest
                    {
                        Categories = productGroupBatch.Select(s => new Category
                        {
                            Name = s.Name,
                            ParentCategoryUuid = PluginContext.Operations.TryGetParentByProductGroup(s)?.Id,
                            Uuid = s.Id
                        }).ToArray()
                    };

                    jalvevelClient.NomenclatureCategoryImportAsync(nomenclatureCategoryRequest).GetAwaiter().GetResult();
                    i++;
                }

                action.viewManager.ChangeProgressBarMessage("Выгрузка товаров...");
                var products = PluginContext.Operations.GetActiveProducts();
                var productBatches = products.Chunk(batchSize);
                action.viewManager.ChangeProgressBarMessage($"Будет отправлено пакетов: {productBatches.Count()}\r\nЗаписей в пакете: {batchSize}");
                i = 1;
                foreach (var productBatch in productBatches)
                {
                    action.viewManager.ChangeProgressBarMessage($"Выгрузка товаров. Пакет: {i} из {productBatches.Count()}...");

                    // Products are sent only after all categories, and each product's CategoryUuid
                    // is the id of its parent group, which went out above as a category Uuid.
                    // SalePrice is the price times 100, so 12.50 is sent as 1250.
                    var nomenclatureRequest = new NomenclatureImportRequest
                    {
                        Nomenclatures = productBatch.Select(s => new Nomenclature
                        {
                            CategoryUuid = PluginContext.Operations.TryGetParentByProduct(s)?.Id,
                            Name = s.Name,
                            SalePrice = s.Price * 100,
                            Uuid = s.Id,
                            Description = s.Description
                        }).ToArray()
                    };

                    jalvevelClient.NomenclatureImportAsync(nomenclatureRequest).GetAwaiter().GetResult();
                    i++;
                }

                // Reached only when every batch succeeded; the totals count all groups and all
                // active products read at the start.
                action.viewManager.ShowOkPopup("JalveVel", $"Синхронизировано категорий: {productGroups.Count()}\r\nСинхронизировано товаров: {products.Count()}");
            }
            catch (Exception ex)
            {
                action.viewManager.ShowErrorPopup(ex.Message);
            }
        }
    }
}
