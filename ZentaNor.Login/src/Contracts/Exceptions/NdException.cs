/*
 * Exception that carries only a message and no inner exception.
 */
using System;

namespace ZentaNor.Login.Contracts.Exceptions
{
    public class NdException : Exception
    {
        public NdException(string message) : base(message)
        {
        }
    }
}
