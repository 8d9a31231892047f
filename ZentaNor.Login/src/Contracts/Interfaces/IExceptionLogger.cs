using System;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IExceptionLogger
    {
        void Log(Exception exception);
        /// <summary>Runs the action, logging what it throws.</summary>
        void Process(Action action);
    }
}
