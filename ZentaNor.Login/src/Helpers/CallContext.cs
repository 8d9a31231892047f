using System.Collections.Concurrent;
using System.Threading;

namespace ZentaNor.Login.Helpers
{
    /// <summary>Values that follow the logical flow of a call, across awaits and tasks.</summary>
    public static class CallContext
    {
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> values = new ConcurrentDictionary<string, AsyncLocal<object>>();

        public static void SetData(string name, object data) => values.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;

        public static object GetData(string name) => values.TryGetValue(name, out var data) ? data.Value : null;
    }
}
