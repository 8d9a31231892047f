/*
 * Code-behind for the settings window; it only loads its XAML-defined content.
 */
using System.Windows;

namespace torbeRia.Views
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
