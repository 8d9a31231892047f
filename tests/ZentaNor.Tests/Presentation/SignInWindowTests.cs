/*
 * Checks the sign-in view models against the local service without opening their windows. Shown
 * swaps each view model's close command for a Recorder, so the values the dialog would close with
 * land in closedWith. This class plays the user adapter, so the user a view model saves can be
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EO.WebBrowser;
using Xunit;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Presentation.Infrastructure;
using ZentaNor.Login.Presentation.ViewModels;
using ZentaNor.Tests.Login;

namespace ZentaNor.Tests.Presentation
{
    /// <summary>
    /// The sign-in windows' view models, as the dialog factory shows them (their windows need WPF).
    /// HostWindowViewModel's host change touches WPF's Application, which Mono can't load: it is read, not run.
    /// </summary>
    public class SignInWindowTests : IUserAdapter
    {
        private readonly LoginParts login = new LoginParts();
        /// <summary>
        /// Holds the arguments the close command received, in order.
        /// </summary>
        private readonly List<object> closedWith = new List<object>();
        private NdUserInfo user;

        /// <summary>
        /// Succeeds only once a user has been saved, and returns that user's id.
        /// </summary>
        public OperationResult<string> GetCurrentUserId() =>
            new OperationResult<string> { Status = user == null ? OperationStatus.Failure : OperationStatus.Success, Result = user?.Id };
        public OperationResult<NdUserInfo> GetCurrentUserInfo() => null;
        public void SaveCurrentUserData(NdUserInfo userInfo) => user = userInfo;

        private T Shown<T>(T viewModel) where T : DialogReactiveObject
        {
            viewModel.CloseDialogCommand = new Recorder(closedWith);
            return viewModel;
        }

        [Fact]
        public void LoginForm_TakesTheTokensOfTheRedirect_StoresThemAndTheUser_AndClosesWithTrue()
        {
            var viewModel = Shown(new LoginFormViewModel(login.Utilities, login, this, login.Logger));
            // Two navigations are replayed: the sign-in page itself, then the redirect the service
            // sends back for it.
            var page = new BeforeNavigateEventArgsWrapper(new BeforeNavigateEventArgs()) { NewUrl = viewModel.OAuthUrl };
            var redirect = new BeforeNavigateEventArgsWrapper(new BeforeNavigateEventArgs())
            {
                NewUrl = LoginParts.SignIn(new Uri(viewModel.OAuthUrl)).ToString()
            };

            viewModel.OnBeforeNavigate(page);
            viewModel.OnBeforeNavigate(redirect);

            // The page load goes on, while the redirect is cancelled and handled: the tokens are
            // stored, the user is saved and the dialog closes with true.
            Assert.False(page.Cancel);
            Assert.True(redirect.Cancel);
            Assert.Equal("u1", login.Utilities.GetUserInfo(login.Stored.AccessToken).Id);
            Assert.Equal("Ada Lovelace", user.DisplayName);
            Assert.Equal(new object[] { true }, closedWith);
        }

        [Fact]
        public void LoginForm_RefusesARedirectOfAnotherSignIn()
        {
            var viewModel = Shown(new LoginFormViewModel(login.Utilities, login, this, login.Logger));
            // The redirect comes from a separate configuration with a different state, so the view
            // model refuses it, stores nothing and closes with false.
            var other = LoginParts.SignIn(login.Utilities.GetAuthenticationConfiguration().OAuthUri);

            viewModel.OnBeforeNavigate(new BeforeNavigateEventArgsWrapper(new BeforeNavigateEventArgs()) { NewUrl = other.ToString() });

            Assert.Null(login.Stored);
            Assert.Equal(new object[] { false }, closedWith);
        }

        [Fact]
        public void DefaultBrowserLoginForm_SignsInWithPkce_AndOffersHoursNotToAsk()
        {
            var viewModel = Shown(new DefaultBrowserLoginFormViewModel(login.Utilities, login, this, login.Logger));

            // SignIn runs the PKCE flow asynchronously, and Wait blocks until it ends.
            viewModel.SignIn().Wait();

            Assert.Equal("u1", user.Id);
            Assert.Equal("u1", login.Utilities.GetUserInfo(login.Stored.AccessToken).Id);
            Assert.Equal(new object[] { true }, closedWith);
            // One hour is preselected among the offered times not to ask again.
            Assert.Equal(1, viewModel.SelectedTimeItem.Value);
            Assert.Equal(new[] { "1 hour", "4 hours", "8 hours", "24 hours" }, viewModel.TimeItems.Select(t => t.Name));
        }

        /// <summary>
        /// Records each Execute argument; CanExecute is always true and CanExecuteChanged is never
        /// raised.
        /// </summary>
        private class Recorder : ICommand
        {
            private readonly List<object> executed;

            public Recorder(List<object> executed)
            {
                this.executed = executed;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => executed.Add(parameter);
        }
    }
}
