/*
 * Shows message boxes through a custom WPF window bound to a view model, and uses a Windows Forms
 * message box for the IWin32Window overload. Each WPF overload sets up a fresh window's topmost
 * flag and owner, then passes it to the private Show. That method wires the view model's close
 * command to the window, blocks on ShowDialog and returns the result the view model recorded.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ReactiveUI;
using torbeRia.Models.ViewsModels;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Presentation.Infrastructure;
using DialogResult = System.Windows.Forms.DialogResult;
using IWin32Window = System.Windows.Forms.IWin32Window;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace torbeRia.Views
{
    /// <summary>The program's message box (MileVioMessageBoxWindow); the Windows Forms variant is the system's.</summary>
    public class MessageBoxHelper : IMessageBoxHelper
    {
        private readonly IExceptionLogger exceptionLogger;

        public MessageBoxHelper(IExceptionLogger exceptionLogger)
        {
            this.exceptionLogger = exceptionLogger;
        }

        public MessageBoxResult Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defautResult = MessageBoxResult.None, bool isTopMost = false) =>
            Show(new MileVioMessageBoxWindow { Topmost = isTopMost }, messageBoxText, caption, button, icon);

        public MessageBoxResult Show(Window owner, string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defautResult = MessageBoxResult.None, bool isTopMost = false,
            bool useOwnerWindow = false) =>
            Show(new MileVioMessageBoxWindow { Topmost = isTopMost, Owner = useOwnerWindow ? owner : null }, messageBoxText, caption, button, icon);

        /// <summary>
        /// This overload skips the custom window and returns the Windows Forms result type.
        /// </summary>
        public DialogResult Show(IWin32Window owner, string message, string caption, MessageBoxButtons button, MessageBoxIcon messageBoxImage,
            MessageBoxResult defautResult = MessageBoxResult.None) =>
            System.Windows.Forms.MessageBox.Show(owner, message, caption, button, messageBoxImage);

        public MessageBoxResult Show(IntPtr? parentHandler, string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None, MessageBoxResult defautResult = MessageBoxResult.None, bool isTopMost = false)
        {
            var window = new MileVioMessageBoxWindow { Topmost = isTopMost };
            if (parentHandler.HasValue)
            {
                // WindowInteropHelper sets a native window handle as the owner, so the dialog can
                // be owned by a window that is not a WPF window.
                new WindowInteropHelper(window).Owner = parentHandler.Value;
            }

            return Show(window, messageBoxText, caption, button, icon);
        }

        private MessageBoxResult Show(MileVioMessageBoxWindow window, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var viewModel = new MileVioMessageBoxViewModel(messageBoxText, caption, button, icon, exceptionLogger)
            {
                CloseDialogCommand = ReactiveCommand.Create(window.Close)
            };
            window.DataContext = viewModel;
            // ShowDialog blocks until the window closes, so Result is read only after the user has
            // answered.
            window.ShowDialog();
            return viewModel.Result;
        }
    }
}
