using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
    public class OAuthClientProvider : IOAuthClientProvider
    {
        private readonly IHostSettingsProvider hostSettingsProvider;
        private readonly IUserAgentProvider userAgentProvider;

        public OAuthClientProvider(IHostSettingsProvider hostSettingsProvider, IUserAgentProvider userAgentProvider)
        {
            this.hostSettingsProvider = hostSettingsProvider;
            this.userAgentProvider = userAgentProvider;
        }

        public HttpClient GetClient(AuthenticationHeaderValue authorization, string host = null)
        {
            var client = new HttpClient { BaseAddress = new Uri($"https://{host ?? hostSettingsProvider.GetCurrentSettings().Name}/") };
            client.DefaultRequestHeaders.Authorization = authorization;
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgentProvider.GetUserAgentString(false));
            return client;
        }
    }

    /// <summary>One lock per key, so that work for the same key runs one at a time.</summary>
    public class OAuthLocker : IOAuthLocker
    {
        private readonly ConcurrentDictionary<string, object> locks = new ConcurrentDictionary<string, object>();

        public T ExecuteLocked<T>(string key, Func<T> function)
        {
            lock (locks.GetOrAdd(key ?? string.Empty, _ => new object()))
            {
                return function();
            }
        }
    }

    public class UserAgentProvider : IUserAgentProvider
    {
        public string GetUserAgentString(bool withPlatform)
        {
            var agent = "ZentaNorLogin/" + typeof(UserAgentProvider).Assembly.GetName().Version;
            return withPlatform ? $"{agent} ({Environment.OSVersion})" : agent;
        }
    }

    public class EventStream : IEventStream
    {
        private readonly Subject<object> messages = new Subject<object>();

        public void Push<T>(T message) => messages.OnNext(message);

        public IObservable<T> Of<T>() => messages.OfType<T>();
    }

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

namespace ZentaNor.Login.Helpers
{
    using System.Threading;

    /// <summary>Values that follow the logical flow of a call, across awaits and tasks.</summary>
    public static class CallContext
    {
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> values = new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static void SetData(string name, object data) => values.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        public static object GetData(string name) => values.TryGetValue(name, out var data) ? data.Value : null;
    }
}
