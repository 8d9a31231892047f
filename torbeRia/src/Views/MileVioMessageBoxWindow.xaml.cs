/*
 * Code-behind for the dialog window that MessageBoxHelper shows; it only loads its XAML-defined
 * content.
 */
using System.Windows;

namespace torbeRia.Views
{
    public partial class MileVioMessageBoxWindow : Window
    {
        public MileVioMessageBoxWindow()
        {
            InitializeComponent();
        }
    }
}
