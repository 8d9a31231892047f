/*
 * Opens WPF windows modally, and message boxes, for callers on any thread by running the work on
 * the application dispatcher. ShowDialog builds the window through its parameterless constructor,
 * sets the view model as its data context, and can give it a native owner handle. When the view
 * model is a DialogReactiveObject, it also gets a CloseCommand bound to that window, so it can end
 * the dialog itself. A counter of windows still inside ShowDialog backs HasActiveDialog.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using ZentaNor.Login.Presentation.ViewModels;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    /// <summary>
    /// Shows each window on the application's UI thread, with the view model as its data context; a
    /// DialogReactiveObject closes it through its CloseDialogCommand, whose parameter is the result.
    /// </summary>
    public class DialogFactory : IDialogFactory
    {
        private readonly IMessageBoxHelper messageBoxHelper;
        /// <summary>
        /// Number of windows shown by ShowDialog and not yet closed; nested dialogs can raise it
        /// above 1.
        /// </summary>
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
                // With isSingleton, an open window of type T is brought to the front and null is
                // returned instead of opening a second one; without it, an open window is ignored.
                var open = Application.Current.Windows.OfType<T>().FirstOrDefault();
                if (isSingleton && open != null)
                {
                    open.Activate();
                    return null;
                }

                // Needs T to have a public parameterless constructor.
                var window = (T)Activator.CreateInstance(typeof(T));
                window.DataContext = viewModel;
                if (parentWindowHandle.HasValue)
                {
                    // The owner is a Win32 handle, so the dialog can belong to a window that isn't
                    // WPF.
                    new WindowInteropHelper(window).Owner = parentWindowHandle.Value;
                }

                if (viewModel is DialogReactiveObject dialog)
                {
                    // Replaces any earlier command, so the view model closes the window it was
                    // most recently shown in.
                    dialog.CloseDialogCommand = new CloseCommand(window);
                }

                // ShowDialog blocks until the window closes, so Invoke holds the calling thread
                // until then too; the finally keeps the count right if ShowDialog throws.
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

        /// <summary>
        /// Unlike ShowMessageBox, this runs on the caller's thread, not through the dispatcher.
        /// </summary>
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

            /// <summary>
            /// CanExecute is always true, so there is never a change to raise.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => window.Dispatcher.Invoke(() =>
            {
                // Setting DialogResult on a modally shown window closes it and makes ShowDialog
                // return that value.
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
}
