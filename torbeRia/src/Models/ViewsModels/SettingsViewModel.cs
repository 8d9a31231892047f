/*
 * Holds the logging choice for a settings dialog. Its save command hands the choice to a callback
 * supplied by the caller and closes the dialog only when that callback returns true.
 */
using System;
using System.Reactive;
using ReactiveUI;
using ZentaNor.Login.Presentation.ViewModels;

namespace torbeRia.Models.ViewsModels
{
    /// <summary>The settings dialog: support logging, saved through SaveLoggingEnabled.</summary>
    public class SettingsViewModel : DialogReactiveObject
    {
        public SettingsViewModel()
        {
            SaveCommand = ReactiveCommand.Create(Save);
        }

        public Func<bool, bool> SaveLoggingEnabled { get; set; }

        public bool LoggingEnabled { get; set; }

        public ReactiveCommandBase<Unit, Unit> SaveCommand { get; }

        private void Save()
        {
            // With no callback set, the null-coalescing default of true lets the dialog close
            // without saving anything.
            if (SaveLoggingEnabled?.Invoke(LoggingEnabled) ?? true)
            {
                CloseDialogCommand?.Execute(true);
            }
        }
    }
}
