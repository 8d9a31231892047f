/*
 * Backs a host-picker dialog. The constructor turns the configured hosts, sorted by order number,
 * into view models and preselects the one named by the current settings. The change command
 * compares the user's choice with that initial host. On a real change it either signs out a
 * logged-in user through an event or, with nobody logged in, closes any open login windows and
 * releases a waiter. It then saves the new host name. The dialog is closed whether or not anything
 * changed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Presentation.Views;

namespace ZentaNor.Login.Presentation.ViewModels
{
    public class HostWindowViewModel : DialogReactiveObject
    {
        private readonly IHostSettings hostSettings;
        private readonly IEventStream globalEvents;
        private readonly IUserAdapter userAdapter;
        private readonly HostViewModel initialHost;
        private readonly IReleaseWaiterHelper releaseWaiterHelper;

        public HostWindowViewModel(IHostSettingsProvider hostSettingsProvider, IHostSettings hostSettings, IEventStream globalEvents,
            IUserAdapter userAdapter, IExceptionLogger exceptionLogger, IReleaseWaiterHelper releaseWaiterHelper)
        {
            this.hostSettings = hostSettings;
            this.globalEvents = globalEvents;
            this.userAdapter = userAdapter;
            this.releaseWaiterHelper = releaseWaiterHelper;

            // Only each setting's name reaches the view model; hosts with equal OrderNumber keep
            // the provider's order, because OrderBy is a stable sort.
            Hosts = hostSettingsProvider.HostSettings.OrderBy(k => k.OrderNumber)
                .Select(host => new HostViewModel(host.Name)).ToList();

            // Null when the saved name matches no listed host; ChangeHost then treats any chosen
            // host as a change, and no choice as none.
            SelectedHost = initialHost = Hosts.FirstOrDefault(host => host.Name == hostSettingsProvider.GetCurrentSettings().Name);

            ChangeHostCommand = ReactiveCommand.Create(ChangeHost);
        }

        public IEnumerable<HostViewModel> Hosts { get; }

        public HostViewModel SelectedHost { get; set; }

        public ReactiveCommandBase<Unit, Unit> ChangeHostCommand { get; }

        private void ChangeHost()
        {
            // Selecting the already active host, or none, skips sign-out and saving, and only
            // closes the dialog.
            if (SelectedHost != null && initialHost?.Name != SelectedHost.Name)
            {
                // A user id being present means someone is signed in, so a logout message goes out
                // on the shared event stream instead of closing windows directly.
                if (userAdapter.GetCurrentUserId().HasResult)
                {
                    globalEvents.Push(new LogoutMessage(null));
                }
                else
                {
                    // With nobody signed in, open login windows are closed and the waiter
                    // released; any exception here is swallowed, so the new host is still saved.
                    try
                    {
                        foreach (var loginForm in System.Windows.Application.Current.Windows.OfType<LoginForm>())
                        {
                            loginForm.Close();
                        }

                        foreach (var window in System.Windows.Application.Current.Windows.OfType<DefaultBrowserLoginForm>())
                        {
                            window.Close();
                        }

                        releaseWaiterHelper.ReleaseWaiter();
                    }
                    catch { }
                }

                hostSettings.Host = SelectedHost.Name;
                hostSettings.Save();
            }

            CloseDialogCommand.Execute(null);
        }
    }
}
