/*
 * Shared base for the sign-in view models: each subclass gets tokens its own way and then calls
 * CompleteSignIn.
 */
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Rest;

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
            // Tokens are saved before the user lookup, which uses the new access token; if
            // GetUserInfo or a save throws, saved tokens stay and the window doesn't close.
            authenticationStorageAdapter.SaveTokens(tokens);
            userAdapter.SaveCurrentUserData(oAuthUtilities.GetUserInfo(tokens.AccessToken));
            // Null when the view model wasn't shown through the dialog factory, and then nothing
            // closes.
            CloseDialogCommand?.Execute(true);
        }
    }
}
