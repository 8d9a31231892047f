using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using EO.WebEngine;
using SimpleInjector;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Presentation.ViewModels;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    public interface IWebBrowserHelper
    {
        void PreInitializeEoEngineIfNeeded();
        void Restart();
        void ShutdownEoEngineIfNeeded();
    }

    /// <summary>Starts the browser engine ahead of the first sign-in window, and stops it after.</summary>
    public class WebBrowserHelper : IWebBrowserHelper
    {
        public void PreInitializeEoEngineIfNeeded()
        {
            if (Engine.Default.State == EngineState.Stopped)
            {
                Engine.Default.Start();
            }
        }

        public void Restart()
        {
            Engine.Default.Stop();
            Engine.Default.Start();
        }

        public void ShutdownEoEngineIfNeeded()
        {
            if (Engine.Default.State != EngineState.Stopped)
            {
                Engine.Default.Stop();
            }
        }
    }

    /// <summary>
    /// Shows each window on the application's UI thread, with the view model as its data context; a
    /// DialogReactiveObject closes it through its CloseDialogCommand, whose parameter is the result.
    /// </summary>
    public class DialogFactory : IDialogFactory
    {
        private readonly IMessageBoxHelper messageBoxHelper;
        private int activeDialogs;

        public DialogFactory(IMessageBoxHelper messageBoxHelper)
        {
            this.messageBoxHelper = messageBoxHelper;
        }

        public bool? ShowDialog<T>(object viewModel, bool isSingleton = false) where T : Window =>
            ShowDialog<T>(null, viewModel, isSingleton);

        public bool? ShowDialog<T>(IntPtr? parentWindowHandle, object viewModel, bool isSingleton = false) where T : Window =>
            Application.Current.Dispatcher.Invoke(() =>
            {
                var open = Application.Current.Windows.OfType<T>().FirstOrDefault();
                if (isSingleton && open != null)
                {
                    open.Activate();
                    return null;
                }

                var window = (T)Activator.CreateInstance(typeof(T));
                window.DataContext = viewModel;
                if (parentWindowHandle.HasValue)
                {
                    new WindowInteropHelper(window).Owner = parentWindowHandle.Value;
                }

                if (viewModel is DialogReactiveObject dialog)
                {
                    dialog.CloseDialogCommand = new CloseCommand(window);
                }

                Interlocked.Increment(ref activeDialogs);
                try
                {
                    return window.ShowDialog();
                }
                finally
                {
                    Interlocked.Decrement(ref activeDialogs);
                }
            });

        public MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defautResult = MessageBoxResult.None, bool isTopMost = false) =>
            Application.Current.Dispatcher.Invoke(() => messageBoxHelper.Show(messageBoxText, caption, button, icon, defautResult, isTopMost));

        public DialogResult ShowMessageBoxWithOwner(IWin32Window owner, string message, string caption, MessageBoxButtons button,
            MessageBoxIcon messageBoxImage, MessageBoxResult defautResult = MessageBoxResult.None) =>
            messageBoxHelper.Show(owner, message, caption, button, messageBoxImage, defautResult);

        public bool HasActiveDialog() => activeDialogs > 0;

        /// <summary>A bool parameter becomes the dialog's result; anything else just closes it.</summary>
        private class CloseCommand : ICommand
        {
            private readonly Window window;

            public CloseCommand(Window window)
            {
                this.window = window;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => window.Dispatcher.Invoke(() =>
            {
                if (parameter is bool result)
                {
                    window.DialogResult = result;
                }
                else
                {
                    window.Close();
                }
            });
        }
    }

    /// <summary>The program's icon in the notification area.</summary>
    public class TrayIcon : ITrayIcon
    {
        private readonly NotifyIcon notifyIcon = new NotifyIcon { ContextMenuStrip = new ContextMenuStrip(), Visible = true };

        public TrayIcon()
        {
            notifyIcon.MouseClick += (sender, e) => MouseClick?.Invoke(sender, e);
            notifyIcon.MouseDoubleClick += (sender, e) => MouseDoubleClick?.Invoke(sender, e);
        }

        public event EventHandler MouseClick;
        public event EventHandler MouseDoubleClick;

        public ContextMenuStrip ContextMenuStrip
        {
            get => notifyIcon.ContextMenuStrip;
            set => notifyIcon.ContextMenuStrip = value;
        }

        public string ToolTip
        {
            get => notifyIcon.Text;
            set => notifyIcon.Text = value;
        }

        public Icon Icon
        {
            get => notifyIcon.Icon;
            set => notifyIcon.Icon = value;
        }

        public void ShowNotification(string header, string body, ToolTipIcon notificationIcon) =>
            notifyIcon.ShowBalloonTip(5000, header, body, notificationIcon);

        public void Dispose()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }

    /// <summary>Runs the calling thread's dispatcher, so that its windows keep working while it waits.</summary>
    public class Waiter : IWaiter, IReleaseWaiterHelper
    {
        private volatile bool released;

        public void ForOpenedWindowResult(Func<bool> condition)
        {
            released = false;
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
                (sender, e) => frame.Continue = !released && !condition(), Dispatcher.CurrentDispatcher);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        public void ReleaseWaiter() => released = true;
    }

    public static class ProxyHelper
    {
        /// <summary>The process's web proxy, from the proxy settings: the system's, none, or the host and port given.</summary>
        public static void SetProxyForProcess(Container container)
        {
            var settings = container.GetInstance<IProxySettings>();
            switch (settings.ProxyOptionSetting)
            {
                case ProxyOptions.None:
                    WebRequest.DefaultWebProxy = null;
                    break;
                case ProxyOptions.Manual:
                    WebRequest.DefaultWebProxy = new WebProxy(settings.ProxyHost, settings.ProxyPort);
                    break;
                default:
                    WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
                    break;
            }
        }
    }
}

namespace ZentaNor.Login.Presentation.Infrastructure.TimeOut.Extentions
{
    public static class ManualResetEventSlimExtentions
    {
        public static void ResetIfSet(this ManualResetEventSlim resetEvent)
        {
            if (resetEvent.IsSet)
            {
                resetEvent.Reset();
            }
        }
    }
}
