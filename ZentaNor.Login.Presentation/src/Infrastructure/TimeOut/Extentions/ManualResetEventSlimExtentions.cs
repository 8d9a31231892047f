/*
 * Adds a Reset that is skipped when the event is already unset.
 */
using System.Threading;

namespace ZentaNor.Login.Presentation.Infrastructure.TimeOut.Extentions
{
    public static class ManualResetEventSlimExtentions
    {
        public static void ResetIfSet(this ManualResetEventSlim resetEvent)
        {
            if (resetEvent.IsSet)
            {
                resetEvent.Reset();
            }
        }
    }
}
