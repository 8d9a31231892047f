using System;
using System.Web;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Presentation.Infrastructure;

namespace ZentaNor.Login.Presentation.ViewModels
{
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
}
