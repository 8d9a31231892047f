using System;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IWaiter
    {
        /// <summary>Keeps the calling thread's windows working until the condition holds or the wait is released.</summary>
        void ForOpenedWindowResult(Func<bool> condition);
    }
}
