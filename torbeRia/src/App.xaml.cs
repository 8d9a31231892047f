/*
 * Starts and stops the tray program. Startup first checks for a single instance and quits if
 * another copy owns it. Otherwise it makes the storage folder under the user profile, starts
 * logging into it and registers the services in a SimpleInjector container. It then fills the
 * static Delegates with closures over container services before starting the local Nancy service
 * and the tray icon's view model. Exit stops the service, disposes the tray view model and the
 * instance guard, and flushes the log.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using callaTix;
using Microsoft.Win32;
using Nancy.Hosting.Self;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using SimpleInjector;
using torbeRia.BusinessLogic;
using torbeRia.BusinessLogic.Infrastructure;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using torbeRia.BusinessLogic.Services;
using torbeRia.Models.ViewsModels;
using torbeRia.Views;
using ZentaNor.Login.BusinessLogic;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.Request;
using ZentaNor.Login.Infrastructure;
using ZentaNor.Login.Infrastructure.ContentFormatters;
using ZentaNor.Login.Infrastructure.Crypto;
using ZentaNor.Login.Infrastructure.Request;
using ZentaNor.Login.Presentation.Infrastructure;
using ZentaNor.Login.Presentation.ViewModels;

namespace torbeRia
{
    /// <summary>
    /// The tray program's start: one instance; the log in the file storage folder; the container; the
    /// Delegates of the local document service, which is then started; the tray icon and the
    /// notification view model that answers its menu.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>Where the web app finds the local document service.</summary>
        private const string LOCAL_SERVICE_URI = "http://localhost:9010/";
        private const string MILEVIO_REGISTRY_PATH = @"Software\ZentaNor\mileVio";
        private const string RENVIDEX_REGISTRY_PATH = @"Software\VelveDex\ZentaNor";

        private SingleApplicationInstance singleApplicationInstance;
        private NancyHost localService;
        private NotifyIconViewModel notifyIconViewModel;
        /// <summary>
        /// Holds 1 while a single error message is shown and 0 otherwise; ShowSingleErrorMessage
        /// changes it through Interlocked.
        /// </summary>
        private int singleErrorMessageShown;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The instance check comes before anything else, so a second copy opens no log,
            // database or port.
            singleApplicationInstance = new SingleApplicationInstance();
            if (!singleApplicationInstance.IsSingleInstance)
            {
                Shutdown();
                return;
            }

            // CreateDirectory returns the folder when it already exists, so this works on every
            // start.
            var storageFolder = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ND Office Echo")).FullName;
            StartLogging(storageFolder);
            var container = CreateContainer(storageFolder);
            // The Delegates are filled before the local service starts, so they are set by the
            // time it can take a request.
            HandInDelegates(container, storageFolder);

            localService = new NancyHost(new Bootstrapper(), new Uri(LOCAL_SERVICE_URI));
            localService.Start();

            container.GetInstance<NotificationWindowViewModel>();
            notifyIconViewModel = container.GetInstance<NotifyIconViewModel>();
            notifyIconViewModel.Initialize();
            Log.Information("mileVio started");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null checks cover a second copy, which shuts down from OnStartup before these
            // are made.
            localService?.Stop();
            notifyIconViewModel?.Dispose();
            singleApplicationInstance?.Dispose();
            // Writes out any buffered log events before the process ends.
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        /// <summary>mileVioLog{date}.log in the storage folder, at Debug while support logging is on, else Error.</summary>
        private static void StartLogging(string storageFolder)
        {
            // A missing key or value gives null, which is not 1.
            var supportLogging = Registry.CurrentUser.OpenSubKey(MILEVIO_REGISTRY_PATH)?.GetValue("SupportLogging");
            // Equals compares boxed values: a DWORD 1 is an int and picks Debug, while a string
            // "1", a 0 or no value picks Error. The logger is controlled by this switch in
            // Delegates, so changing its level applies to later events.
            Delegates.LoggingLevel = new LoggingLevelSwitch(Equals(supportLogging, 1) ? LogEventLevel.Debug : LogEventLevel.Error);
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(Delegates.LoggingLevel)
                .WriteTo.File(Path.Combine(storageFolder, "mileVioLog.log"), rollingInterval: RollingInterval.Day, shared: true)
                .CreateLogger();
        }

        private static Container CreateContainer(string storageFolder)
        {
            var container = new Container();
            var settings = torbeRia.Properties.Settings.Default;
            // The one Settings object serves all three settings interfaces, so a change made
            // through one is seen through the others.
            container.RegisterInstance<IHostSettings>(settings);
            container.RegisterInstance<ILoginSettings>(settings);
            container.RegisterInstance<IProxySettings>(settings);
            // The host lists are taken from settings once, when this provider is made.
            container.RegisterInstance<IHostSettingsProvider>(new HostSettingsProvider(settings, settings, settings.Hosts, settings.RenviDexHosts));
            container.RegisterInstance<IContainer>(new AppContainer(container));
            container.RegisterInstance<IMileVioStorageProvider>(new MileVioStorageProvider(storageFolder));

            container.RegisterSingleton<IEventStream, EventStream>();
            container.RegisterSingleton<IExceptionLogger, ExceptionLogger>();
            container.RegisterSingleton<IOAuthLocker, OAuthLocker>();
            container.RegisterSingleton<IUserAgentProvider, UserAgentProvider>();
            container.RegisterSingleton<IOAuthClientProvider, OAuthClientProvider>();
            container.RegisterSingleton<IRequestBuilderFactory, RequestBuilderFactory>();
            container.RegisterSingleton<IContentFormattersFactory, ContentFormattersFactory>();
            container.RegisterSingleton<IOAuth, OAuth>();
            container.RegisterSingleton<IOAuthUtilities, OAuthUtilities>();
            container.RegisterSingleton<BaseCryptographer, RefreshTokenCryptographer>();
            container.RegisterSingleton<IProtectedSaver, ProtectedSaver>();
            // The storage adapter resolves to the IProtectedSaver singleton, so both interfaces
            // share one saver and its in-memory access token.
            container.RegisterSingleton<IAuthenticationStorageAdapter>(() => container.GetInstance<IProtectedSaver>());
            container.RegisterSingleton<IUserAdapter, UserAdapter>();
            container.RegisterSingleton<IAuthenticationAdapter, AuthenticationAdapter>();
            container.RegisterSingleton<IAppDisplayVersionProvider, AppDisplayVersionProvider>();
            container.RegisterSingleton<IMessageBoxHelper, MessageBoxHelper>();
            container.RegisterSingleton<IDialogFactory, DialogFactory>();
            container.RegisterSingleton<ITrayIcon, TrayIcon>();
            container.RegisterSingleton<IWebBrowserHelper, WebBrowserHelper>();
            var waiter = new Waiter();
            // One Waiter serves both interfaces, so they reach the same object.
            container.RegisterInstance<IWaiter>(waiter);
            container.RegisterInstance<IReleaseWaiterHelper>(waiter);

            // These window view models are transient, so each resolve gives a new one; the two
            // registered after them are singletons.
            container.Register<SettingsViewModel>();
            container.Register<AboutViewModel>();
            container.Register<LoginFormViewModel>();
            container.Register<DefaultBrowserLoginFormViewModel>();
            container.Register<InvalidRenviDexUserErrorMessageViewModel>();
            container.RegisterSingleton<NotificationWindowViewModel>();
            container.RegisterSingleton<NotifyIconViewModel>();
            return container;
        }

        private void HandInDelegates(Container container, string storageFolder)
        {
            // These services are resolved once, and the closures below keep these instances.
            var oAuthUtilities = container.GetInstance<IOAuthUtilities>();
            var hostSettingsProvider = container.GetInstance<IHostSettingsProvider>();
            var dialogFactory = container.GetInstance<IDialogFactory>();

            Delegates.GetFileStorageLocation = () => storageFolder;
            // The tokens are read on every call, not captured once.
            Delegates.GetStoredAccessToken = () => oAuthUtilities.GetActualTokens().AccessToken;
            Delegates.GetCurrentHost = () => hostSettingsProvider.GetCurrentSettings().Name;
            Delegates.MileVioVersionInfo = () => typeof(App).Assembly.GetName().Version.ToString();
            // The local service's re-login is not forced: while the user's "don't ask" window runs, it only
            // reports who is signed in.
            Delegates.ShowLoginForm = tryObtainToken =>
                container.GetInstance<NotificationWindowViewModel>().LoginSync(false) ? oAuthUtilities.GetActualTokens().AccessToken : null;
            Delegates.ShowErrorMessage = message =>
                dialogFactory.ShowMessageBox(message, torbeRia.Properties.Resources.ErrorMessageBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            Delegates.ShowSingleErrorMessage = message =>
            {
                // While one such message is open, the others are dropped.
                if (Interlocked.Exchange(ref singleErrorMessageShown, 1) == 0)
                {
                    try
                    {
                        Delegates.ShowErrorMessage(message);
                    }
                    finally
                    {
                        // This is cleared in finally so that an exception from the dialog does not
                        // block every later message.
                        singleErrorMessageShown = 0;
                    }
                }
            };
            Delegates.IsOpen = IsOpen;
            // Creation time in UTC.
            Delegates.GetCreatedTime = File.GetCreationTimeUtc;
            // The add-in counts as available when its key exists under the current user.
            Delegates.renviDexAvailable = () => Registry.CurrentUser.OpenSubKey(RENVIDEX_REGISTRY_PATH) != null;
            // The add-in's signed-in user, where it records one, must be the program's.
            Delegates.CheckLogin = userGuid =>
            {
                // The as cast gives null for a missing value or one that isn't a string.
                var renviDexUser = Registry.CurrentUser.OpenSubKey(RENVIDEX_REGISTRY_PATH)?.GetValue("UserId") as string;
                // A missing or empty UserId lets any user pass; otherwise case is ignored, so
                // ABC-1 matches abc-1.
                return string.IsNullOrEmpty(renviDexUser) || string.Equals(renviDexUser, userGuid, StringComparison.OrdinalIgnoreCase);
            };
            Delegates.ShowInvalidRenviDexUserErrorMessage = () =>
                dialogFactory.ShowDialog<InvalidRenviDexUserErrorMessageWindow>(container.GetInstance<InvalidRenviDexUserErrorMessageViewModel>(), true);
        }

        /// <summary>A file that can't be opened for exclusive use is open in its application.</summary>
        private static bool IsOpen(string path)
        {
            try
            {
                // FileShare.None fails while any other handle to the file is open.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                // FileNotFoundException and DirectoryNotFoundException are IOExceptions as well,
                // so a missing file also reports true; access denials are not caught and
                // propagate.
                return true;
            }
        }

        private class AppContainer : IContainer
        {
            private readonly Container container;

            public AppContainer(Container container)
            {
                this.container = container;
            }

            public Container Get() => container;
        }
    }
}
