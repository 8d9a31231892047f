/*
 * Blocks the caller in a nested dispatcher loop, checking the condition and the release flag every
 * 100 ms.
 */
using System;
using System.Windows.Threading;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Presentation.Infrastructure
{
    /// <summary>Runs the calling thread's dispatcher, so that its windows keep working while it waits.</summary>
    public class Waiter : IWaiter, IReleaseWaiterHelper
    {
        /// <summary>
        /// Volatile because ReleaseWaiter can run on another thread while the timer reads the flag.
        /// </summary>
        private volatile bool released;

        public void ForOpenedWindowResult(Func<bool> condition)
        {
            // Cleared for each wait, so a release that came before this call doesn't end it.
            released = false;
            var frame = new DispatcherFrame();
            // The frame ends at the first tick where released is set or the condition is true, so
            // each wait lasts at least one 100 ms tick.
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
                (sender, e) => frame.Continue = !released && !condition(), Dispatcher.CurrentDispatcher);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        public void ReleaseWaiter() => released = true;
    }
}
