using System;
using ZentaNor.Login.Contracts.Exceptions;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Subscribes to the observable with provided actions.
        /// If there will be an <see cref="Exception"/>, it is logged and the action <paramref name="onError"/> will be called.
        /// </summary>
        /// <param name="onNext">Action that will be called on next value arrived</param>
        /// <param name="onError">Action that will be called on exception arrived</param>
        /// <param name="exceptionLogger">Logger that processes the actions and logs the exceptions</param>
        public static void SubscribeAsyncWithErrorHandling<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, IExceptionLogger exceptionLogger)
        {
            // Each wrapper routes its handler through the logger, so exceptions from onNext or
            // onError are handled by the logger instead of breaking the subscription.
            void WrappedOnNext(T obj)
                => exceptionLogger.Process(() => onNext.Invoke(obj));

            void WrappedOnError(Exception ex)
            {
                // The source error is logged before onError runs, so it is recorded even if
                // onError itself throws.
                exceptionLogger.Log(ex);
                exceptionLogger.Process(() => onError.Invoke(ex));
            }

            source.Subscribe(WrappedOnNext, WrappedOnError);
        }

        /// <summary>
        /// Subscribes with an action whose exceptions are logged, so that they don't end the
        /// subscription; an error of the source is logged.
        /// </summary>
        public static IDisposable SubscribeSafe<T>(this IObservable<T> source, Action<T> onNext, IExceptionLogger exceptionLogger)
        {
            return source.Subscribe(value => exceptionLogger.Process(() => onNext(value)), exceptionLogger.Log);
        }
    }
}
