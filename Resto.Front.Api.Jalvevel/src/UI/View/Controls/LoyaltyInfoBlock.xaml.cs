/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Resto.Front.Api.Jalvevel.UI.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для LoyaltyInfoBlock.xaml
    /// </summary>
    public partial class LoyaltyInfoBlock : UserControl
    {
        public LoyaltyInfoBlock()
        {
            InitializeComponent();
        }
    }
}
