using System;
using EO.WebBrowser;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    /// <summary>
    /// The browser's BeforeNavigate arguments, so that subscribers don't depend on the engine's type;
    /// Cancel reaches the engine's navigation.
    /// </summary>
    public class BeforeNavigateEventArgsWrapper : EventArgs
    {
        private readonly BeforeNavigateEventArgs args;

        public BeforeNavigateEventArgsWrapper(BeforeNavigateEventArgs args)
        {
            this.args = args;
        }

        public string OldUrl { get; set; }
        public string NewUrl { get; set; }
        public string FrameName { get; set; }
        public bool IsMainFrame { get; set; }
        public bool IsRedirect { get; set; }
        public string Method { get; set; }
        public NavigationType NavigationType { get; set; }

        public bool Cancel
        {
            get => args.Cancel;
            set => args.Cancel = value;
        }
    }
}
