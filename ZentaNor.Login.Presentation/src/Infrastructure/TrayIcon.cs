/*
 * Wraps a WinForms NotifyIcon that becomes visible as soon as the object is built, with an empty
 * context menu, and raises its mouse clicks again as plain events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    /// <summary>The program's icon in the notification area.</summary>
    public class TrayIcon : ITrayIcon
    {
        private readonly NotifyIcon notifyIcon = new NotifyIcon { ContextMenuStrip = new ContextMenuStrip(), Visible = true };

        public TrayIcon()
        {
            // Passes the original sender and mouse arguments on, so subscribers can cast e to
            // MouseEventArgs.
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

        /// <summary>
        /// Asks for the balloon to stay 5000 ms.
        /// </summary>
        public void ShowNotification(string header, string body, ToolTipIcon notificationIcon) =>
            notifyIcon.ShowBalloonTip(5000, header, body, notificationIcon);

        public void Dispose()
        {
            // The icon is hidden before disposal so it leaves the notification area.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
