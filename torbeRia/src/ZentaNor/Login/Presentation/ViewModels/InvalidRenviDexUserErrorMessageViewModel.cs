/*
 * View model for an error dialog about an invalid user that offers proceed and logout buttons.
 * Neither command does anything itself. Their executions are merged into one stream of flags:
 * logout maps to true, pushes a LogoutMessage onto the event stream and then closes the dialog,
 * while proceed maps to false and only closes it.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Media.Imaging;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models.Messages;
using ZentaNor.Login.Presentation.Tools;
using ReactiveUI;

namespace ZentaNor.Login.Presentation.ViewModels
{
    public class InvalidRenviDexUserErrorMessageViewModel : DialogReactiveObject
    {
        private readonly IEventStream eventStream;

        public InvalidRenviDexUserErrorMessageViewModel(
            IEventStream eventStream,
            IExceptionLogger exceptionLogger)
        {
            this.eventStream = eventStream;

            // ReSharper disable once PossibleUriBaseException
            MessageImageSource = new BitmapImage(new Uri(
                "pack://application:,,,/TorbeRia;component/Images/MessageBoxImages/Error48.png"));

            // Freezing makes the bitmap immutable so that WPF can share it across threads.
            MessageImageSource.Freeze();

            ButtonProceedCommand = ReactiveCommand.Create(CommandStub);
            ButtonLogoutCommand = ReactiveCommand.Create(CommandStub);

            Observable.Merge(
                    ButtonProceedCommand.Select(_ => 
                    {
                        return false;
                    }),
                    ButtonLogoutCommand.Select(_ => true))
                .SubscribeUISafe(isOkPressed =>
                {
                    if(isOkPressed)
                        eventStream.Push(new LogoutMessage(null));
                    
                    // This runs for both buttons, and the null check skips closing when no close
                    // command has been set.
                    CloseDialogCommand?.Execute(null);
                }, exceptionLogger);
        }

        private void CommandStub()
        {
            // do nothing
        }

        public BitmapSource MessageImageSource { get; set; }
        public ReactiveCommandBase<System.Reactive.Unit, System.Reactive.Unit> ButtonProceedCommand { get; set; }
        public ReactiveCommandBase<System.Reactive.Unit, System.Reactive.Unit> ButtonLogoutCommand { get; set; }
    }
}
