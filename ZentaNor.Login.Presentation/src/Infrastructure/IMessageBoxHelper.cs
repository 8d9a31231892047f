/*
 * Declares message box overloads that differ by owner: none, a WPF Window, a WinForms
 * IWin32Window, or a window handle that may be null. In the WPF-style forms every argument after
 * the owner except the text has a default. The WinForms-style form needs caption, buttons and icon
 * and returns DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    public interface IMessageBoxHelper
    {
        MessageBoxResult Show(
            string messageBoxText,
            string caption = "",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defautResult = MessageBoxResult.None,
            bool isTopMost = false);

        /// <summary>
        /// useOwnerWindow is an extra switch found only on this Window overload.
        /// </summary>
        MessageBoxResult Show(
            Window owner,
            string messageBoxText,
            string caption = "",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defautResult = MessageBoxResult.None,
            bool isTopMost = false,
            bool useOwnerWindow = false);

        DialogResult Show(
            IWin32Window owner,
            string message,
            string caption,
            MessageBoxButtons button,
            MessageBoxIcon messageBoxImage,
            MessageBoxResult defautResult = MessageBoxResult.None);

        MessageBoxResult Show(
            IntPtr? parentHandler,
            string messageBoxText,
            string caption = "",
            MessageBoxButton button = MessageBoxButton.OK,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defautResult = MessageBoxResult.None,
            bool isTopMost = false);
    }
}
