/*
 * Drives the system tray icon and its context menu. Initialize sets the icon and tooltip, attaches
 * click handlers, builds the menu and subscribes to LogoutMessage so every window closes on
 * logout. Menu items push messages onto the global event stream rather than acting themselves, so
 * settings, about, login and logout are handled by their subscribers, such as
 * NotificationWindowViewModel. The menu is rebuilt on every tray click so the login item matches
 * the current user. Dispose detaches the handlers and disposes the icon and the subscription.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Forms;
using callaTix;
using torbeRia.BusinessLogic.Services;
using torbeRia.Properties;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Contracts.Models.Rest;
using ZentaNor.Login.Presentation.Infrastructure;
using ZentaNor.Login.Presentation.Tools;
using Process = System.Diagnostics.Process;
using Application = System.Windows.Application;
using ReactiveUI;
using System.Reflection;
using System.Diagnostics;

namespace torbeRia.Models.ViewsModels
{
	public class NotifyIconViewModel : ReactiveObject, IDisposable
	{
		private const string GO_TO_HELP_LINK = "https://help.example/neWeb2/helpRedirect.aspx?topic=milevio";

		#region Fields

		private readonly IEventStream globalEvents;

		private readonly IExceptionLogger exceptionLogger;

		private readonly ITrayIcon trayIcon;
		
		private readonly IUserAdapter userAdapter;
        
		private readonly IWebBrowserHelper webBrowserHelper;

		/// <summary>
		/// Created in Initialize; the null-conditional in Dispose covers Dispose without
		/// Initialize.
		/// </summary>
		private IDisposable logoutSubscription;

		#endregion

		#region Init

		public NotifyIconViewModel(
			IEventStream globalEvents,
			ITrayIcon trayIcon,
			IExceptionLogger exceptionLogger,
			IUserAdapter userAdapter,
			IWebBrowserHelper webBrowserHelper)
		{
			this.globalEvents = globalEvents;
			this.exceptionLogger = exceptionLogger;
			this.trayIcon = trayIcon;
			this.userAdapter = userAdapter;
			this.webBrowserHelper = webBrowserHelper;
		}

		// Initialize ContextMenuStrip
		private void BuildContextMenu(ContextMenuStrip menu)
		{
			// Items are cleared from trayIcon.ContextMenuStrip and added to menu; every caller
			// passes that same strip, so a rebuild replaces the items instead of appending.
			menu.Name = "OptionsContextMenuId";

			// Clear items from previous context menu, if it exists, for update actions
			trayIcon.ContextMenuStrip.Items.Clear();

			// Logged in means user info has a result; then the item reads "Log out" plus the
			// display name and asks for confirmation, otherwise it reads "Log in".
			var isLoggedIn = userAdapter.GetCurrentUserInfo().HasResult;
			ToolStripMenuItem exitItem = new ToolStripMenuItem("Exit");
			exitItem.Click += Exit_Clicked;
			exitItem.Name = "ExitMenuItemId";

			ToolStripMenuItem helpItem = new ToolStripMenuItem("Help");
			helpItem.Click += Help_Clicked;
			helpItem.Name = "HelpMenuItemId";

			ToolStripMenuItem aboutItem = new ToolStripMenuItem("About");
			aboutItem.Click += About_Clicked;
			aboutItem.Name = "AboutMenuItemId";

			ToolStripMenuItem openSettings = new ToolStripMenuItem("Settings");
			openSettings.Click += Settings_Clicked;
			openSettings.Name = "OpenSettingsMenuItemId";

			ToolStripMenuItem loginLogoutItem = new ToolStripMenuItem();

			if (isLoggedIn)
			{
				loginLogoutItem.Text = "Log out " + userAdapter.GetCurrentUserInfo().Result.DisplayName;
				loginLogoutItem.Click += Logout_Clicked;
				loginLogoutItem.Name = "LogoutMenuItemId";
			}
			else
			{
				loginLogoutItem.Text = "Log in";
				loginLogoutItem.Click += Login_Clicked;
				loginLogoutItem.Name = "LoginMenuItemId";
			}

			// Add our custom items
			menu.Items.Add(openSettings);
			menu.Items.Add(helpItem);
			menu.Items.Add(aboutItem);
			menu.Items.Add(loginLogoutItem);
			// A "-" entry becomes a separator line above Exit.
			menu.Items.Add("-");
			menu.Items.Add(exitItem);
		}

		private void Help_Clicked(object sender, EventArgs e)
		{
			// Opens the help page through the shell's default handler.
			Process.Start(GO_TO_HELP_LINK);
		}

		private void Settings_Clicked(object sender, EventArgs e)
		{
			globalEvents.Push(new SettingMessage());
		}

		private void Login_Clicked(object sender, EventArgs e)
		{
			this.globalEvents.Push(new ShowLoginMessage());
		}

		private void Logout_Clicked(object sender, EventArgs e)
		{
			// Goes through the confirmation message rather than logging out directly.
			this.globalEvents.Push(new LogoutConfirmMessage());
		}

		private void About_Clicked(object sender, EventArgs e)
		{
			this.globalEvents.Push(new AboutMessage());
		}

		private void Exit_Clicked(object sender, EventArgs e)
		{
			// Hides the menu before the application shuts down.
			this.trayIcon.ContextMenuStrip.Visible = false;

			// This should close
			Application.Current.Shutdown();
		}

		public void Initialize()
		{
			var assemblyPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			// The icon file must sit next to the entry assembly; a missing file throws here.
			trayIcon.Icon = new System.Drawing.Icon(assemblyPath + @"\appicon.ico");
			trayIcon.ToolTip = Resources.MileVioMessageBoxCaption;

			trayIcon.MouseClick += TrayIconMouseClick;
			trayIcon.MouseDoubleClick += TrayIconMouseDoubleClick;

			this.BuildContextMenu(trayIcon.ContextMenuStrip);
			
			this.logoutSubscription = this.globalEvents.Of<LogoutMessage>().SubscribeUISafe(_ => this.OnLogout(), exceptionLogger);

			this.webBrowserHelper.PreInitializeEoEngineIfNeeded();
		}
		#endregion

		public void Dispose()
		{
			this.trayIcon.MouseClick -= TrayIconMouseClick;
			this.trayIcon.MouseDoubleClick -= TrayIconMouseDoubleClick;

			this.trayIcon.Dispose();
			this.logoutSubscription?.Dispose();
		}

		#region Event handlers

		/// <summary>
		/// Rebuilt on each click so the menu shows the login state at that moment.
		/// </summary>
		private void TrayIconMouseClick(object sender, EventArgs e)
		{
			this.BuildContextMenu(trayIcon.ContextMenuStrip);
		}

		private void TrayIconMouseDoubleClick(object sender, EventArgs e)
		{
			this.BuildContextMenu(trayIcon.ContextMenuStrip);
		}

		#endregion

		#region Logical Methods

		private void OnLogout()
		{
			CloseAllWindows();
		}

		private static void CloseAllWindows()
		{
			// Windows are copied to an array first because closing them changes
			// Application.Current.Windows; ordering by Owner == null puts false first, so owned
			// windows close before top-level ones.
			var windows = new Window[Application.Current.Windows.Count];
			Application.Current.Windows.CopyTo(windows, 0);
			foreach (var win in windows.OrderBy(w => w.Owner == null))
			{
				win.Close();
			}
		}

		private static Icon CreateIcon(Uri iconUri)
		{
			// The resource stream is disposed once the Icon has been built from it.
			using (var stream = Application.GetResourceStream(iconUri).Stream)
			{
				return new Icon(stream);
			}
		}

		#endregion
	}
}
