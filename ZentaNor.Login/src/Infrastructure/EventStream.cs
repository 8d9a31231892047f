/*
 * One subject carries every message, and Of filters it by type, so a message reaches subscribers
 * of its own type and of its base types.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
    public class EventStream : IEventStream
    {
        /// <summary>
        /// A plain Subject, so subscribers get only messages pushed after they subscribe.
        /// </summary>
        private readonly Subject<object> messages = new Subject<object>();

        public void Push<T>(T message) => messages.OnNext(message);

        public IObservable<T> Of<T>() => messages.OfType<T>();
    }
}
