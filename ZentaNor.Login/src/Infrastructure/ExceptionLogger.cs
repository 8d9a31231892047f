/*
 * Writes exceptions to Serilog's static logger at Error level; Process runs an action and logs
 * what it throws instead of rethrowing.
 */
using System;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
    /// <summary>Logs through Serilog.</summary>
    public class ExceptionLogger : IExceptionLogger
    {
        public void Log(Exception exception) => Serilog.Log.Error(exception, "Unhandled exception");

        public void Process(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }
    }
}
