/*
 * Declares a service that shows WPF windows as modal dialogs by window type, with a view model and
 * an optional parent handle, and that shows message boxes in WPF or WinForms form. An isSingleton
 * flag and HasActiveDialog concern open dialogs, and their meaning is left to the implementation.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    public interface IDialogFactory
    {
        bool? ShowDialog<T>(object viewModel, bool isSingleton = false)
            where T : Window;

        bool? ShowDialog<T>(IntPtr? parentWindowHandle, object viewModel, bool isSingleton = false)
            where T : Window;

        MessageBoxResult ShowMessageBox(
            string messageBoxText,
            string caption,
            MessageBoxButton button,
            MessageBoxImage icon,
            MessageBoxResult defautResult = MessageBoxResult.None,
            bool isTopMost = false);

        /// <summary>
        /// DialogResult here is the WinForms type through the alias, since both UI namespaces are
        /// imported.
        /// </summary>
        DialogResult ShowMessageBoxWithOwner(
            IWin32Window owner,
            string message,
            string caption,
            MessageBoxButtons button,
            MessageBoxIcon messageBoxImage,
            MessageBoxResult defautResult = MessageBoxResult.None);

        bool HasActiveDialog();
    }
}
