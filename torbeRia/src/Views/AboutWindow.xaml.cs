/*
 * Code-behind for the about window; it only loads its XAML-defined content.
 */
using System.Windows;

namespace torbeRia.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
