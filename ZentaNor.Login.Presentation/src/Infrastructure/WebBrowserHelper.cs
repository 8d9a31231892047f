using EO.WebEngine;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    /// <summary>Starts the browser engine ahead of the first sign-in window, and stops it after.</summary>
    public class WebBrowserHelper : IWebBrowserHelper
    {
        public void PreInitializeEoEngineIfNeeded()
        {
            if (Engine.Default.State == EngineState.Stopped)
            {
                Engine.Default.Start();
            }
        }

        public void Restart()
        {
            Engine.Default.Stop();
            Engine.Default.Start();
        }

        public void ShutdownEoEngineIfNeeded()
        {
            if (Engine.Default.State != EngineState.Stopped)
            {
                Engine.Default.Stop();
            }
        }
    }
}
