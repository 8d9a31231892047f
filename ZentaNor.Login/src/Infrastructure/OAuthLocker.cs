using System;
using System.Collections.Concurrent;
using ZentaNor.Login.Contracts.Interfaces;

namespace ZentaNor.Login.Infrastructure
{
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
}
