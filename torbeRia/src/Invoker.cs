/*
 * Shows a common dialog on its own STA thread and blocks the caller until it closes. The
 * constructor prepares the thread, Invoke starts and joins it, and InvokeMethod stores the
 * dialog's result in a field that Invoke returns once the thread has ended.
 */
using System.Windows.Forms;

namespace torbeRia
{
    public class Invoker
    {
        private readonly System.Threading.Thread InvokeThread;
        private DialogResult InvokeResult;
        public CommonDialog InvokeDialog;

        // Constructor invokes the thread
        public Invoker(CommonDialog dialog)
        {
            InvokeDialog = dialog;
            InvokeThread = new System.Threading.Thread(InvokeMethod);
            // This must be set before Start, because common dialogs need a single-threaded
            // apartment.
            InvokeThread.SetApartmentState(System.Threading.ApartmentState.STA);
            InvokeResult = DialogResult.None;
        }

        // A worker method to raise the dialog
        // window and to get the result
        public DialogResult Invoke()
        {
            InvokeThread.Start();
            InvokeThread.Join();
            return InvokeResult;
        }

        private void InvokeMethod()
        {
            //ref: https://stackoverflow.com/questions/7894057/alwaystop-in-a-modal-form

            var topLevelForm = new Form {ShowInTaskbar = false, WindowState = FormWindowState.Minimized};
            topLevelForm.Show();
            topLevelForm.TopMost = true;
            // Setting TopMost and then clearing it brings the hidden owner form to the front
            // without keeping it pinned above other windows.
            topLevelForm.TopMost = false;
            InvokeResult = InvokeDialog.ShowDialog(topLevelForm);
            topLevelForm.Dispose();
        }
    }
}
