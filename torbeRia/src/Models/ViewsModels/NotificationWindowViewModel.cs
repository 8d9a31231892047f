/*
 * Tray-side view model that reacts to settings, about, login and logout messages on the global
 * event stream and also exposes settings, exit and close commands. Login requests end in
 * LoginSync, which holds a static lock, runs Login on a separate task and hands the waiter a
 * completion check. While a login form is open, LoginFormLocker is reset, and it is set again once
 * the form closes. After a login attempt, a present user id is checked through callaTix.Delegates,
 * with an error shown on mismatch. Logout revokes tokens and clears the stored tokens, user data
 * and user name.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using callaTix;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using torbeRia.Helpers;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Presentation.Views;
using ZentaNor.Login.Presentation.Infrastructure;
using ZentaNor.Login.Presentation.Infrastructure.TimeOut.Extentions;
using ZentaNor.Login.Presentation.ViewModels;
using ReactiveUI;
using ZentaNor.Login.Infrastructure.Extensions;
using torbeRia.Properties;
using torbeRia.Views;

namespace torbeRia.Models.ViewsModels
{
	public class NotificationWindowViewModel : DialogReactiveObject
	{
		/// <summary>
		/// Static, so every instance shares it; LoginSync holds it for the whole login, and
		/// GetLoginLockObject hands it out so other code can line up with logins.
		/// </summary>
		private static readonly object loginLockObject = new object();

		public Action CloseAction { get; set; }

		private readonly IUserAdapter userAdapter;

		private readonly IDialogFactory dialogFactory;

		private readonly IExceptionLogger exceptionLogger;

		private readonly IEventStream globalEvents;

		private readonly IAuthenticationStorageAdapter authenticationStorageAdapter;

		private readonly IContainer container;

		private bool isBusy;

		private bool isUserLoggedOut;

		private readonly IAuthenticationAdapter customAuthenticationAdapter;

		private readonly IHostSettingsProvider hostSettingsProvider;
		private readonly IWebBrowserHelper webBrowserHelper;
		private readonly ILoginSettings loginSettings;
		private readonly IWaiter waiter;

		/// <summary>
		/// Set only on the default-browser path when the user asks not to be asked again; until it
		/// passes, unforced Login calls skip the dialog and just report the current login state.
		/// </summary>
		private DateTime? suppressLoginDueTime;

		public ReactiveCommandBase<Unit, Unit> ShowSettingsCommand { get; private set; }

		public ReactiveCommandBase<Unit, Unit> LogoutCommand { get; }

		// Closes App
		public ReactiveCommandBase<Unit, Unit> ExitCommand { get; private set; }

		/// <summary>
		/// RaiseAndSetIfChanged notifies bindings only when the value actually changes.
		/// </summary>
		public bool IsBusy
		{
			get
			{
				return isBusy;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref isBusy, value);
			}
		}

		public bool IsUserLoggedOut
		{
			get
			{
				return isUserLoggedOut;
			}
			private set
			{
				this.RaiseAndSetIfChanged(ref isUserLoggedOut, value);
			}
		}

		/// <summary>
		/// Starts signaled; Login resets it before showing a form and sets it in its finally block,
		/// so it is unsignaled only while a login form is up.
		/// </summary>
		public ManualResetEventSlim LoginFormLocker;

		public NotificationWindowViewModel(IContainer container,
			IExceptionLogger exceptionLogger,
			IUserAdapter userAdapter,
			IEventStream globalEvents,
			IDialogFactory dialogFactory,
			IAuthenticationStorageAdapter authenticationStorageAdapter,
			IAuthenticationAdapter customAuthenticationAdapter,
			IHostSettingsProvider hostSettingsProvider,
			IWebBrowserHelper webBrowserHelper,
			ILoginSettings loginSettings,
			IWaiter waiter)
		{
			this.userAdapter = userAdapter;
			this.dialogFactory = dialogFactory;
			this.exceptionLogger = exceptionLogger;
			this.globalEvents = globalEvents;
			this.authenticationStorageAdapter = authenticationStorageAdapter;
			this.customAuthenticationAdapter = customAuthenticationAdapter;
			this.hostSettingsProvider = hostSettingsProvider;
			this.container = container;
			this.webBrowserHelper = webBrowserHelper;
			this.loginSettings = loginSettings;
			this.waiter = waiter;

			var isUserLoggedInObservable = this.WhenAnyValue(vm => vm.IsUserLoggedOut)
				.Select(isUserLoggedOut => !isUserLoggedOut);

			// Settings window
			ShowSettingsCommand = ReactiveCommand.Create(() =>
			{
				this.ShowSettingsDialog();
			});

			this.globalEvents.Of<SettingMessage>()
				.SubscribeSafe(_ => this.ShowSettingsDialog(), exceptionLogger);

			this.globalEvents.Of<AboutMessage>()
				.SubscribeSafe(_ => this.ShowAboutDialog(), exceptionLogger);

			// Observable.Start runs the login off the event thread so this handler returns at
			// once; passing true ignores any suppression window.
			this.globalEvents.Of<ShowLoginMessage>()
				.Subscribe(_ =>
				{
					Observable.Start(() => this.LoginSync(true));
				});

			this.globalEvents.Of<LogoutMessage>()
				.SubscribeSafe(_ => OnLogout(), exceptionLogger);

			this.globalEvents.Of<LogoutConfirmMessage>()
				.SubscribeSafe(_ => OnLogoutWithConfirmMessage(), exceptionLogger);

			ExitCommand = ReactiveCommand.Create(() =>
			{
				Exit();
			});

			this.CloseDialogCommand = ReactiveCommand.Create(() =>
			{
				// CloseAction is assigned from outside; the constructor never sets it.
				this.CloseAction.NullCheck(close => close());
			});

			LoginFormLocker = new ManualResetEventSlim(true);
		}

		private bool IsUserLoggedIn()
		{
			// A missing user id becomes an empty string through ToResult, so it counts as logged
			// out, just like a blank id.
			return !string.IsNullOrWhiteSpace(GetLoggedInUserId());
		}

		private string GetLoggedInUserId()
		{
			return userAdapter.GetCurrentUserId().ToResult(string.Empty);
		}

		private void ShowSettingsDialog()
		{
			var viewModel = container.Get().GetInstance<SettingsViewModel>();
			
			// The settings dialog calls back here to apply its logging toggle; the callback always
			// reports true.
			viewModel.SaveLoggingEnabled = (loggingEnable) => {
                return Logging_Enabled(loggingEnable);
            };

            // The checkbox is pre-ticked only when the live minimum level is Debug; otherwise it
            // keeps the view model's own value.
            if (Delegates.LoggingLevel.MinimumLevel == Serilog.Events.LogEventLevel.Debug)
            {
                viewModel.LoggingEnabled = true;
            }

            dialogFactory.ShowDialog<SettingsWindow>(viewModel);
		}
        /// <summary>
        /// Enabling raises the level to Debug first so the "enabled" line is written; disabling
        /// writes its line before dropping to Error so it is still recorded. The flag is stored as
        /// a DWord only if the current-user key already exists, and any error is swallowed.
        /// </summary>
        private bool Logging_Enabled(bool enableLogging)
        {
            try
            {
                if (enableLogging)
                {
                    Delegates.LoggingLevel.MinimumLevel = Serilog.Events.LogEventLevel.Debug;
                    Serilog.Log.Debug("Support Logging enabled");
                    using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\ZentaNor\\mileVio", true))
                    {
                        if (subKey != null)
                            subKey.SetValue("SupportLogging", true, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
                else
                {
                    Serilog.Log.Debug("Support Logging disabled");
                    using (Microsoft.Win32.RegistryKey subKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\ZentaNor\\mileVio", true))
                    {
                        if (subKey != null)
                            subKey.SetValue("SupportLogging", false, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    Delegates.LoggingLevel.MinimumLevel = Serilog.Events.LogEventLevel.Error;
                }
            }
            catch
            {
                // Don't care
            }

            return true;
        }

        private void ShowAboutDialog()
		{
			var viewModel = container.Get().GetInstance<AboutViewModel>();
			dialogFactory.ShowDialog<AboutWindow>(viewModel);
		}

		private bool Login(bool forceShowLoginDialog)
		{
			// Example: unforced call with a due time one hour ahead returns IsUserLoggedIn()
			// without touching the locker or showing a form.
			if (!forceShowLoginDialog && suppressLoginDueTime.HasValue && suppressLoginDueTime > DateTime.UtcNow)
			{
				return IsUserLoggedIn();
			}

			LoginFormLocker.ResetIfSet();
			webBrowserHelper.Restart();

			ProxyHelper.SetProxyForProcess(container.Get());
			try
			{
				bool? result;

				if (loginSettings.AuthorizationMethod == AuthorizationMethod.DefaultBrowser)
				{
					DefaultBrowserLoginFormViewModel viewModel = container.Get().GetInstance<DefaultBrowserLoginFormViewModel>();
					result = dialogFactory.ShowDialog<DefaultBrowserLoginForm>(viewModel);
					// Example: ticked with SelectedTimeItem.Value of 2 suppresses unforced logins
					// for two hours from now; unticked clears the suppression.
					this.suppressLoginDueTime = viewModel.IsDontAskChecked ? DateTime.UtcNow.AddHours(viewModel.SelectedTimeItem.Value) : (DateTime?)null;
				}
				else
				{
					LoginFormViewModel viewModel = container.Get().GetInstance<LoginFormViewModel>();
					result = dialogFactory.ShowDialog<LoginForm>(viewModel);
				}

				// A null or false dialog result gives false; a true result also needs a non-blank
				// user id.
				return result.GetValueOrDefault() && IsUserLoggedIn();
			}
			finally
			{
				// Runs on success and on exception alike.
				webBrowserHelper.ShutdownEoEngineIfNeeded();
				// No matter what unblock the login form locker.
				LoginFormLocker.Set();
			}
		}

		private void OnLogout()
		{
			var hostSettings = this.hostSettingsProvider.GetCurrentSettings();

			// Revokes with the current host's client credentials, then clears local state by
			// saving null tokens and user data and an empty user name.
			customAuthenticationAdapter.TryRevokeAccessAndRefreshToken(hostSettings.ClientId, hostSettings.ClientSecret, hostSettings.Name);

			authenticationStorageAdapter.SaveTokens(null);

			userAdapter.SaveCurrentUserData(null);
            HelperFunctions.StoreUserName(string.Empty);
        }

		private void OnLogoutWithConfirmMessage()
		{
			// Only OK logs out; Cancel leaves the session as it is.
			var result = dialogFactory.ShowMessageBox(Resources.LogOutConfirmMessage, Resources.MileVioMessageBoxCaption, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);

			if (result == MessageBoxResult.OK)
			{
				OnLogout();
			}
		}

		private void Exit()
		{
			Application.Current.Shutdown();
		}

		public bool LoginSync(bool forceShowLoginDialog)
		{
			var result = false;
			// Held across the whole login, so concurrent callers run their logins one after
			// another.
			lock (loginLockObject)
			{
				try
				{
					var loginTask = new Task<bool>(() =>
					{
						return Login(forceShowLoginDialog);
					});

					loginTask.Start();

					// If the waiter returns before the task finishes, the result is false while
					// the task keeps running.
					waiter.ForOpenedWindowResult(() => loginTask.IsCompleted);

					if (loginTask.IsCompleted)
					{
						result = loginTask.Result;
					}
					else
					{
						result = false;
					}
				}
				catch
				{
					// An exception inside Login comes out through Result and ends here as false.
					result = false;
				}
			}

			// Runs outside the lock and regardless of result, so a session left from earlier is
			// checked even when the dialog was cancelled.
			if (IsUserLoggedIn())
			{
				try
				{
					var userId = GetLoggedInUserId();
					// The check runs only when the other side is available; an exception during it
					// is treated the same as a mismatch.
					if (callaTix.Delegates.renviDexAvailable())
					{
                        if (!callaTix.Delegates.CheckLogin(userId))
                        {
                            Serilog.Log.Error("LoginSync, mileVio`s user is not equals to renviDex`s user.");
                            callaTix.Delegates.ShowInvalidRenviDexUserErrorMessage();
                        }
                    }
                }
				catch (Exception)
				{
                    Serilog.Log.Error("LoginSync, mileVio`s user is not equals to renviDex`s user.");
                    callaTix.Delegates.ShowInvalidRenviDexUserErrorMessage();
				}
			}
			return result;
		}

		public object GetLoginLockObject()
		{
			return loginLockObject;
		}
	}
}
