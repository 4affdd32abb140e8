/*
 * Code-behind for the transaction info window; it only loads its XAML, and InitWindowThread finds
 * it by type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Resto.Front.Api.Jalvevel.UI
{
    /// <summary>
    /// Логика взаимодействия для TransactionInfoForm.xaml
    /// </summary>
    public partial class TransactionInfoForm : Window
    {
        public TransactionInfoForm()
        {
            InitializeComponent();
        }
    }
}
