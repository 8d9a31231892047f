/*
 * Code-behind for InvalidRenviDexUserErrorMessageWindow; it only loads its XAML-defined content.
 */
using System.Windows;

namespace torbeRia.Views
{
    public partial class InvalidRenviDexUserErrorMessageWindow : Window
    {
        public InvalidRenviDexUserErrorMessageWindow()
        {
            InitializeComponent();
        }
    }
}
