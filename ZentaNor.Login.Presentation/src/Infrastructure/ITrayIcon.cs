/*
 * Declares a disposable notification-area icon: its menu, tooltip and image, click and
 * double-click events, and a call that shows a notification with header, body and icon.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    public interface ITrayIcon : IDisposable
    {
        ContextMenuStrip ContextMenuStrip { get; set; }

        string ToolTip { get; set; }

        Icon Icon { get; set; }

        event EventHandler MouseClick;

        event EventHandler MouseDoubleClick;

        void ShowNotification(string header, string body, ToolTipIcon notificationIcon);
    }
}
