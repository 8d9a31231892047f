/*
 * Embedded-browser sign-in window; each BeforeNavigate of its web control goes to the view model,
 * if that is a LoginFormViewModel.
 */
using System.Windows;
using ZentaNor.Login.Presentation.ViewModels;

namespace ZentaNor.Login.Presentation.Views
{
    public partial class LoginForm : Window
    {
        public LoginForm()
        {
            InitializeComponent();
            LoginWebControl.BeforeNavigate += (sender, e) => (DataContext as LoginFormViewModel)?.OnBeforeNavigate(e);
        }
    }
}
