using System.Windows.Input;
using ReactiveUI;

namespace ZentaNor.Login.Presentation.ViewModels
{
    /// <summary>A window's view model; the dialog factory sets CloseDialogCommand when it shows the window.</summary>
    public class DialogReactiveObject : ReactiveObject
    {
        public ICommand CloseDialogCommand { get; set; }
    }

    public class HostViewModel
    {
        public HostViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
