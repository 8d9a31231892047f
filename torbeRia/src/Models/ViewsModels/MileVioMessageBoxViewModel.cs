/*
 * Holds the state of a custom message box dialog built from text, caption, a button set and an
 * icon. The constructor turns the icon into a frozen image and the button set into button
 * visibilities, throwing ArgumentException for unsupported values. It then merges the OK and
 * Cancel commands into one stream whose subscriber sets Result, runs the optional do-not-show
 * callback, and calls CloseDialogCommand. LinkCommand runs an optional handler and can also close
 * the dialog, but it never sets Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Infrastructure.Extensions;
using ZentaNor.Login.Presentation.Tools;
using ZentaNor.Login.Presentation.ViewModels;
using ReactiveUI;

namespace torbeRia.Models.ViewsModels
{
    public class MileVioMessageBoxViewModel : DialogReactiveObject
    {
        /// <summary>
        /// Only these four icons are supported. Error and Stop share Hand's value, Information
        /// shares Asterisk's, and Warning shares Exclamation's, so those aliases also resolve here,
        /// while None makes GetImage throw.
        /// </summary>
        private static readonly Dictionary<MessageBoxImage, string> ImageUris = new Dictionary<MessageBoxImage, string>
        {
            {
                MessageBoxImage.Hand,
                "pack://application:,,,/TorbeRia;component/Images/MessageBoxImages/Error48.png"
            },
            {
                MessageBoxImage.Asterisk,
                "pack://application:,,,/TorbeRia;component/Images/MessageBoxImages/Information48.png"
            },
            {
                MessageBoxImage.Question,
                "pack://application:,,,/TorbeRia;component/Images/MessageBoxImages/Question48.png"
            },
            {
                MessageBoxImage.Exclamation,
                "pack://application:,,,/TorbeRia;component/Images/MessageBoxImages/Warning48.png"
            }
        };

        public MileVioMessageBoxViewModel(
            string messageBoxText,
            string caption,
            MessageBoxButton button,
            MessageBoxImage icon,
            IExceptionLogger exceptionLogger,
            Action doNotShowThisMessageAgainCheckedAction = null,
            Action linkCommandHandler = null,
            bool closeOnLinkRedirect = false
        )
        {
            MessageText = messageBoxText;
            MessageCaption = caption;
            // Both helpers throw ArgumentException on unsupported input, so construction fails
            // before any command is created.
            MessageImageSource = GetImage(icon);
            SetButtonsVisibility(button);

            // The check box is visible only when a callback is supplied; the subscriber below runs
            // that callback only after OK is pressed.
            DoNotShowThisMessageAnymoreCheckBoxVisibility = doNotShowThisMessageAgainCheckedAction == null
                                                            ? Visibility.Collapsed
                                                            : Visibility.Visible;

            // Both commands do nothing themselves; their executions serve only as signals for the
            // merged stream below.
            OkCommand = ReactiveCommand.Create(() => CommandStub());
            CancelCommand = ReactiveCommand.Create(() => CommandStub());

            // Each execution is tagged, with OK giving true and Cancel giving false, so one
            // subscriber handles both buttons.
            var command = OkCommand.Select(_ => true)
                .Merge(CancelCommand.Select(_ => false));

            command
                .SubscribeUISafe(
                    isOkPressed =>
                    {
                        // Until a button is pressed, Result keeps its default value,
                        // MessageBoxResult.None.
                        Result = isOkPressed
                                 ? MessageBoxResult.OK
                                 : MessageBoxResult.Cancel;

                        // The callback runs only when OK is pressed with the box checked; pressing
                        // Cancel ignores the check.
                        if (isOkPressed && DoNotShowThisMessageAnymoreChecked) doNotShowThisMessageAgainCheckedAction.NullCheck(action => action());
                        // If CloseDialogCommand is unset, Result is still set but nothing closes
                        // the dialog.
                        CloseDialogCommand?.Execute(null);
                    }, exceptionLogger);

            // A link click leaves Result unchanged and closes the dialog only when
            // closeOnLinkRedirect is true.
            LinkCommand = ReactiveCommand.Create(() => LinkCommandCreate(linkCommandHandler, closeOnLinkRedirect));
        }

        private void CommandStub()
        {
            return;
        }

        /// <summary>
        /// Runs the handler before closing, so the handler still executes while the dialog is open.
        /// With no handler and the flag false, the call does nothing.
        /// </summary>
        private void LinkCommandCreate(Action linkCommandHandler = null, bool closeOnLinkRedirect = false)
        {
            linkCommandHandler?.Invoke();

            if (closeOnLinkRedirect) CloseDialogCommand?.Execute(null);
        }

        public string MessageCaption { get; set; }
        public string MessageText { get; set; }
        public BitmapSource MessageImageSource { get; set; }
        public Visibility OkButtonVisibility { get; set; }
        public Visibility CancelButtonVisibility { get; set; }
        public Visibility DoNotShowThisMessageAnymoreCheckBoxVisibility { get; set; }
        public ReactiveCommandBase<Unit, Unit> OkCommand { get; set; }
        public ReactiveCommandBase<Unit, Unit> CancelCommand { get; set; }
        public ReactiveCommandBase<Unit, Unit> LinkCommand { get; }

        /// <summary>
        /// Only the OK/Cancel subscription in the constructor writes this value.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// Read at the moment OK is pressed, so its value at that moment decides whether the
        /// callback runs.
        /// </summary>
        public bool DoNotShowThisMessageAnymoreChecked { get; set; }

        /// <summary>
        /// Freezing makes the bitmap immutable, which lets WPF use it from threads other than the
        /// one that created it.
        /// </summary>
        private BitmapImage GetImage(MessageBoxImage key)
        {
            if (ImageUris.TryGetValue(key, out var path))
            {
                var src = new BitmapImage(new Uri(path));
                src.Freeze();

                return src;
            }

            throw new ArgumentException("mileVioMessageBox does not support this icon type!");
        }

        /// <summary>
        /// Only OK and OKCancel are supported; YesNo and YesNoCancel reach the default branch and
        /// throw.
        /// </summary>
        private void SetButtonsVisibility(MessageBoxButton button)
        {
            switch (button)
            {
                case MessageBoxButton.OK:
                    OkButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.OKCancel:
                    OkButtonVisibility = Visibility.Visible;
                    CancelButtonVisibility = Visibility.Visible;
                    break;
                default:
                    throw new ArgumentException("mileVioMessageBox does not support this button type!");
            }
        }
    }
}
