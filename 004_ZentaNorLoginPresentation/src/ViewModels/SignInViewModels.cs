using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Web;
using ReactiveUI;
using ZentaNor.Authorization.PKCE;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Presentation.Infrastructure;

namespace ZentaNor.Login.Presentation.ViewModels
{
    /// <summary>What both sign-in windows do with the tokens: store them and the user, and close with true.</summary>
    public abstract class SignInViewModel : DialogReactiveObject
    {
        protected readonly IOAuthUtilities oAuthUtilities;
        protected readonly IExceptionLogger exceptionLogger;
        private readonly IAuthenticationStorageAdapter authenticationStorageAdapter;
        private readonly IUserAdapter userAdapter;

        protected SignInViewModel(IOAuthUtilities oAuthUtilities, IAuthenticationStorageAdapter authenticationStorageAdapter,
            IUserAdapter userAdapter, IExceptionLogger exceptionLogger)
        {
            this.oAuthUtilities = oAuthUtilities;
            this.authenticationStorageAdapter = authenticationStorageAdapter;
            this.userAdapter = userAdapter;
            this.exceptionLogger = exceptionLogger;
        }

        protected void CompleteSignIn(NdRefreshTokenResponse tokens)
        {
            authenticationStorageAdapter.SaveTokens(tokens);
            userAdapter.SaveCurrentUserData(oAuthUtilities.GetUserInfo(tokens.AccessToken));
            CloseDialogCommand?.Execute(true);
        }
    }

    /// <summary>Sign-in in the embedded browser, at the configuration's OAuthUri.</summary>
    public class LoginFormViewModel : SignInViewModel
    {
        private readonly AuthenticationConfiguration configuration;

        public LoginFormViewModel(IOAuthUtilities oAuthUtilities, IAuthenticationStorageAdapter authenticationStorageAdapter,
            IUserAdapter userAdapter, IExceptionLogger exceptionLogger)
            : base(oAuthUtilities, authenticationStorageAdapter, userAdapter, exceptionLogger)
        {
            configuration = oAuthUtilities.GetAuthenticationConfiguration();
        }

        public string OAuthUrl => configuration.OAuthUri.ToString();

        /// <summary>
        /// The redirect to ValidRedirectUriString is not followed: its code (with this sign-in's
        /// state) is exchanged for tokens, and the sign-in completes; without tokens the window
        /// closes with false.
        /// </summary>
        public void OnBeforeNavigate(BeforeNavigateEventArgsWrapper e)
        {
            if (e.NewUrl == null || !e.NewUrl.StartsWith(configuration.ValidRedirectUriString, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            e.Cancel = true;
            exceptionLogger.Process(() =>
            {
                var redirect = new Uri(e.NewUrl);
                var tokens = HttpUtility.ParseQueryString(redirect.Query)["state"] == configuration.StateValue
                    ? oAuthUtilities.ObtainAccessToken(redirect)
                    : null;
                if (tokens == null)
                {
                    CloseDialogCommand?.Execute(false);
                    return;
                }

                CompleteSignIn(tokens);
            });
        }
    }

    /// <summary>Sign-in in the default browser (PKCE), with "don't ask again" for a chosen number of hours.</summary>
    public class DefaultBrowserLoginFormViewModel : SignInViewModel
    {
        public DefaultBrowserLoginFormViewModel(IOAuthUtilities oAuthUtilities, IAuthenticationStorageAdapter authenticationStorageAdapter,
            IUserAdapter userAdapter, IExceptionLogger exceptionLogger)
            : base(oAuthUtilities, authenticationStorageAdapter, userAdapter, exceptionLogger)
        {
            TimeItems = new[] { 1, 4, 8, 24 }.Select(hours => new TimeItem(hours)).ToList();
            SelectedTimeItem = TimeItems[0];
            SignInCommand = ReactiveCommand.CreateFromTask(SignIn);
            SignInCommand.ThrownExceptions.Subscribe(exceptionLogger.Log);
        }

        public bool IsDontAskChecked { get; set; }
        public IList<TimeItem> TimeItems { get; }
        public TimeItem SelectedTimeItem { get; set; }
        public ReactiveCommand<Unit, Unit> SignInCommand { get; }

        public async Task SignIn()
        {
            var options = oAuthUtilities.GetAuthenticationConfiguration().ClientOptions;
            var tokens = await new PkceClient(options).SignInAsync();
            CompleteSignIn(new NdRefreshTokenResponse { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, ExpiresIn = tokens.ExpiresIn });
        }
    }

    public class TimeItem
    {
        public TimeItem(int hours)
        {
            Value = hours;
        }

        /// <summary>Hours.</summary>
        public int Value { get; }
        public string Name => Value == 1 ? "1 hour" : Value + " hours";
    }
}
