/*
 * Starts, restarts and stops the embedded browser engine when needed.
 */
namespace ZentaNor.Login.Presentation.Infrastructure
{
    public interface IWebBrowserHelper
    {
        void PreInitializeEoEngineIfNeeded();
        void Restart();
        void ShutdownEoEngineIfNeeded();
    }
}
