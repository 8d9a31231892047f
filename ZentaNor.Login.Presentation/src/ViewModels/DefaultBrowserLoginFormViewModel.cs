/*
 * Signs in through the system browser with a PKCE client built from the configured client options,
 * then stores the tokens and the user through the base class. The view offers 1, 4, 8 and 24
 * hours, with 1 selected, next to the "don't ask" check box; this class only holds those choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using ReactiveUI;
using ZentaNor.Authorization.PKCE;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Rest;

namespace ZentaNor.Login.Presentation.ViewModels
{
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
            // Exceptions from SignIn are logged instead of going unobserved; CompleteSignIn is
            // then not reached, so the window stays open.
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
            // The PKCE tokens are copied into the REST response type that CompleteSignIn and the
            // storage take.
            CompleteSignIn(new NdRefreshTokenResponse { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, ExpiresIn = tokens.ExpiresIn });
        }
    }
}
