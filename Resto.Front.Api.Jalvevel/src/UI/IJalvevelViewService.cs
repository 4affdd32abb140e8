/*
 * Opens the plugin's modal forms through the front view manager: registering or editing a customer
 * and choosing a loyalty transaction, each returning what the form produced.
 */
using System.Windows;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Jalvevel.UI
{
    /// <summary>
    /// Сервис для отображения view
    /// </summary>
    internal interface IJalvevelViewService
    {

        Customer ShowRegistrationForm(IViewManager viewManager, string phone = null);


        Transaction ShowTransactionForm(IViewManager viewManager, Customer customer, DiscountCalculate discountCalculate);

        Customer ShowUpdateCustomerForm(IViewManager viewManager, Customer customer);
    }
}
