using System.Windows;

namespace Resto.Front.Api.Jalvevel.UI
{
    /// <summary>
    /// Form for registering a guest or editing one; its DataContext is a RegistrationFormViewModel.
    /// </summary>
    public partial class RegistrationForm : Window
    {
        public RegistrationForm()
        {
            InitializeComponent();
        }
    }
}
