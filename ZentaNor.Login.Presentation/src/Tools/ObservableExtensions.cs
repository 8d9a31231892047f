/*
 * Moves each value of an observable onto the WPF application's dispatcher, then hands it to
 * SubscribeSafe, so the action runs on the UI thread and its exceptions are logged.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Infrastructure.Extensions;

namespace ZentaNor.Login.Presentation.Tools
{
    public static class ObservableExtensions
    {
        /// <summary>SubscribeSafe, with the action run on the application's UI thread.</summary>
        public static IDisposable SubscribeUISafe<T>(this IObservable<T> source, Action<T> onNext, IExceptionLogger exceptionLogger)
        {
            // Application.Current is read at each call, so a WPF Application must already exist or
            // this throws.
            return source.ObserveOn(new DispatcherScheduler(Application.Current.Dispatcher)).SubscribeSafe(onNext, exceptionLogger);
        }
    }
}
