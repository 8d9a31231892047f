/*
 * Window for sign-in in the default browser; its content is in XAML.
 */
using System.Windows;

namespace ZentaNor.Login.Presentation.Views
{
    public partial class DefaultBrowserLoginForm : Window
    {
        public DefaultBrowserLoginForm()
        {
            InitializeComponent();
        }
    }
}
