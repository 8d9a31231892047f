using System;

namespace ZentaNor.Login.Contracts.Interfaces
{
    /// <summary>The program's messages: what is pushed reaches every subscriber of its type.</summary>
    public interface IEventStream
    {
        void Push<T>(T message);
        IObservable<T> Of<T>();
    }
}
